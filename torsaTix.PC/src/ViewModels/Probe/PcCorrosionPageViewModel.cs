using torsaTix.Core;
using torsaTix.Modbus;
using torsaTix.Shared.ViewModels;

namespace torsaTix.PC.ViewModels.Probe
{
    /// <summary>Corrosion page of the PC program: its system tab is the PC firmware upgrade of the probe family.</summary>
    public class PcCorrosionPageViewModel : CorrosionPageViewModel
    {
        public PcCorrosionPageViewModel() : base(null)
        {
        }

        protected override void CreateSystemViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param) =>
            System = new ST500BootViewModel(rtuDevice, param);
    }
}
