/*
 * Code-behind that fills the LedNum combo box once, on the grid's first Loaded event, with eight
 * entries and selects "CM308 Red".
 */
using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// SP308ParaControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SP308ParaControl : UserControl
    {
        /// <summary>
        /// Guards against adding the items twice when Loaded fires again.
        /// </summary>
        private bool _loaded = false;

        public SP308ParaControl()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                LedNum.Items.Add("CM308 Red");
                LedNum.Items.Add("CM308 Green");
                LedNum.Items.Add("CM308 Blue");
                LedNum.Items.Add("Red");
                LedNum.Items.Add("Green");
                LedNum.Items.Add("Blue");
                LedNum.Items.Add("CM308 UV");
                LedNum.Items.Add("CM308 IR");
                // Index 0 is the first entry added, "CM308 Red".
                LedNum.SelectedIndex = 0;
                _loaded = true;
            }
        }
    }
}
