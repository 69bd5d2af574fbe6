/*
 * Code-behind that fills the unit selector with three unit pairs the first time its panel loads,
 * and selects the first pair.
 */
using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// LevelSensorParametersControl.xaml 的交互逻辑
    /// </summary>
    public partial class LevelSensorParametersControl : UserControl
    {
        /// <summary>
        /// Set after the first fill, so later Loaded events skip it.
        /// </summary>
        private bool _loaded;

        public LevelSensorParametersControl()
        {
            InitializeComponent();
        }

        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, and without this
            // check the list would gain duplicate entries.
            if (!_loaded)
            {
                UnitFlag.Items.Add("inch-gal");
                UnitFlag.Items.Add("m-L");
                UnitFlag.Items.Add("cm-L");
                UnitFlag.SelectedIndex = 0;

                _loaded = true;
            }
        }
    }
}
