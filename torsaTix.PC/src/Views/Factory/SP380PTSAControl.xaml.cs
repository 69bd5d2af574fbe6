/*
 * Fills the PtsaNameFalg selector with "Invalid" and "Valid" the first time its grid loads, and
 * leaves index 0 ("Invalid") selected.
 */
using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP380PTSAControl.xaml
    /// </summary>
    public partial class SP380PTSAControl : UserControl
    {
        /// <summary>
        /// Stops a repeated Loaded event from adding the two items again when the control re-enters
        /// the visual tree.
        /// </summary>
        private bool _loaded;

        public SP380PTSAControl()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                PtsaNameFalg.Items.Add("Invalid");
                PtsaNameFalg.Items.Add("Valid");
                PtsaNameFalg.SelectedIndex = 0;
                _loaded = true;
            }
        }
    }
}
