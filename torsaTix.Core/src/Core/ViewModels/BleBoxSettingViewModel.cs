/*
 * Settings tab view model that keeps the Modbus RTU device and hands that device's master to the
 * base tab, so automatic detection can ask the device for its address over the same master.
 */
using System.Threading.Tasks;
using MvvmCross;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels
{
	[Preserve(AllMembers = true)]
	public class BleBoxSettingViewModel : ModbusDeviceTabViewModel
	{
		public ModbusRtuDevice G_ModbusRtuDevice;

		public ModbusRtuMaster ModbusRtuMaster {
            get { return base.ModbusRtuMaster; }
		}

		public BleBoxSettingViewModel(ModbusRtuDevice ble, DevicePageParameter param) : base(ble.ModbusRtuMaster, param)
		{
            G_ModbusRtuDevice = ble;
			Header = Resources.Resources.ProbeSettingViewModel_Header;
		}

		public async Task AutoDetectProbe()
		{
            await G_ModbusRtuDevice.RequestSalveAddressAsync(ModbusRtuMaster);
		}

        public async Task ScanProbes()
        {
        }
    }
}
