/*
 * Code-behind for a user control that only builds the layout defined in its markup.
 */
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// LevelSensorFuctionControl.xaml 的交互逻辑
    /// </summary>
    public partial class LevelSensorFuctionControl : UserControl
    {
        public LevelSensorFuctionControl()
        {
            InitializeComponent();
        }
    }
}
