/*
 * Code-behind for a user control that only builds the layout defined in its markup.
 */
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// LevelSensorSysControl.xaml 的交互逻辑
    /// </summary>
    public partial class LevelSensorSysControl : UserControl
    {
        public LevelSensorSysControl()
        {
            InitializeComponent();
        }
    }
}
