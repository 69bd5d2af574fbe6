using System.Windows.Controls;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// The device list at the side of MainView; MainView sets its DataContext to the DeviceScanViewModel.
    /// </summary>
    public partial class DeviceScanView : UserControl
    {
        public DeviceScanView()
        {
            InitializeComponent();
        }
    }
}
