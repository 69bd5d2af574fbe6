/*
 * Fills the PtsaNameFalg selector with "Invalid" and "Valid" on the grid's first load, and selects
 * index 0 ("Invalid") as the default.
 */
using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP400PtsaControl.xaml
    /// </summary>
    public partial class SP400PtsaControl : UserControl
    {
        /// <summary>
        /// Set after the first fill, so that a later Loaded event does not add the two items a
        /// second time.
        /// </summary>
        private bool _loaded;

        public SP400PtsaControl()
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
