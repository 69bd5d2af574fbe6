using System.Windows.Controls;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// Setting tab of the PowerPack Pro, MA-BLE-2 and MA-WB boxes: scan for the devices behind the box and connect to them.
    /// </summary>
    public partial class PowerPackProSettingControl : UserControl
    {
        public PowerPackProSettingControl()
        {
            InitializeComponent();
        }
    }
}
