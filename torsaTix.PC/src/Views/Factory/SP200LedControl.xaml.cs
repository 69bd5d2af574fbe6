/*
 * Code-behind that fills the LedNum combo box once, on the first Loaded event of its grid, with
 * six single LED entries plus a combined "LED 1~6" entry. "LED 1" is selected by default.
 */
using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// SP200LedControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SP200LedControl : UserControl
    {
        /// <summary>
        /// Set by Grid_Loaded and read only there.
        /// </summary>
        private bool _Loaded = false;
        /// <summary>
        /// Stops Grid_Loaded_1 from adding the items again when Loaded fires more than once.
        /// </summary>
        private bool _loaded = false;

        public SP200LedControl()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_Loaded)
            {
                _Loaded = true;
            }
        }

        private void Grid_Loaded_1(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                LedNum.Items.Add("LED 1");
                LedNum.Items.Add("LED 2");
                LedNum.Items.Add("LED 3");
                LedNum.Items.Add("LED 4");
                LedNum.Items.Add("LED 5");
                LedNum.Items.Add("LED 6");
                LedNum.Items.Add("LED 1~6");
                // Index 0 selects "LED 1".
                LedNum.SelectedIndex = 0;
                _loaded = true;
            }
        }
    }
}
