/*
 * WPF control code-behind that fills its Unit list with two temperature scales on first load and
 * selects the first one.
 */
using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    public partial class SP700TemperatureControl : UserControl
    {
        private bool _loaded = false;
        public SP700TemperatureControl()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, and the flag stops
            // the two entries being added twice.
            if (!_loaded)
            {
                Unit.Items.Add("Celsius");
                Unit.Items.Add("Fahrenheit");
                Unit.SelectedIndex = 0;
                _loaded = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
