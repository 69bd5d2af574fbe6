/*
 * Code-behind that fills the name-flag selector with two states the first time its grid loads.
 */
using System.Windows.Controls;
using System.Windows;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// SP395HstControl.xaml 的交互逻辑
    /// </summary>
    public partial class SP395HstControl : UserControl
    {
        private bool _loaded;

        public SP395HstControl()
        {
            InitializeComponent();
        }


        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again whenever the grid re-enters the visual tree, and this guard
            // stops the two items from being added twice.
            if (!_loaded)
            {
                HstNameFalg.Items.Add("Invalid");
                HstNameFalg.Items.Add("Valid");
                // Index 0 is "Invalid", so that state is shown at first.
                HstNameFalg.SelectedIndex = 0;
                _loaded = true;
            }
        }
    }
}
