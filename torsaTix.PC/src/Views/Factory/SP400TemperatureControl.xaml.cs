/*
 * Fills the Unit selector with Celsius and Fahrenheit on the grid's first load, and selects
 * Celsius at index 0.
 */
using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP400TemperatureControl.xaml
    /// </summary>
    public partial class SP400TemperatureControl : UserControl
    {
        /// <summary>
        /// Set after the first fill, so that a repeated Loaded event raised on re-entry to the
        /// visual tree adds no duplicate units.
        /// </summary>
        private bool _loaded;

        public SP400TemperatureControl()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                Unit.Items.Add("Celsius");
                Unit.Items.Add("Fahrenheit");
                Unit.SelectedIndex = 0;
                _loaded = true;
            }
        }
    }
}
