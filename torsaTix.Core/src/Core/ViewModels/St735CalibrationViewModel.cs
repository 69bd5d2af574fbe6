using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels
{
    // Named by ProbePageViewModel for ST500_HART (the ST735); joined to ST500Calibration, which already holds the ST735 slope flows.
    public class St735CalibrationViewModel : ST500Calibration
    {
        public St735CalibrationViewModel(ProbeModbusMaster ble, DevicePageParameter param) : base(ble, param) { }
    }
}
