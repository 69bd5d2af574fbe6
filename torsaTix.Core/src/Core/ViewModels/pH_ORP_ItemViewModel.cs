/*
 * Item view model for pH/ORP devices. It keeps a typed SpXXX Modbus master for the device's
 * address, renames the item from its product id after each parameter update, and opens
 * pH_ORP_ViewModel only for pH/ORP models. Clock sync and the SP91X soft reset discard any
 * exception.
 */
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.ViewModels;
using torsaTix.Core.Resources;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels
{
    [Preserve(AllMembers = true)]
    public class pH_ORP_ItemViewModel : DeviceItemViewModel
    {
        protected SpXXXModbusRtuMaster SpModbusSfcRtuMaster;

        public pH_ORP_ItemViewModel(SystemParam system, ModbusRtuDevice modbusRtuDevice, bool isBootMode) : base(system, modbusRtuDevice, isBootMode)
        {
            // Null when the device is null or its master is not an SpXXXModbusRtuMaster. The catch
            // in SyncDateTime then absorbs the resulting exception.
            SpModbusSfcRtuMaster = modbusRtuDevice?.GetModbusRtuMaster(system.ModbusAddress) as SpXXXModbusRtuMaster;
        }

        public override async Task UpdateParameter(SystemParam system)
        {
            // The name is replaced after the base update, so it overrides any name the base sets.
            await base.UpdateParameter(system);

            // SSP130/131 の場合は、”pH”という文字が不正な形で文字化けしてしまう為、強制的に製品名を差し替える。
            Name = ProductId.ToText();
        }

        public async override Task SyncDateTime()
        {
            try
            {
                await SpModbusSfcRtuMaster.SetSystemDateTime();
            }
            catch (System.Exception)
            {
            }
        }

        protected override System.Type GetViewModelType()
        {
            System.Type viewModelType = null;
            if (ProductId.IspHORPModel())
            {
                viewModelType = typeof(pH_ORP_ViewModel);
            }
            return viewModelType;
        }

        protected override DevicePageParameter GetDevicePageParameter()
        {
            var param = base.GetDevicePageParameter();
            param.FwVersion = FwVersion;
            return param;
        }

        public async override Task ResetBluetooth()
        {
            // SP91Xの場合、Bluetooth接続解除時に再度Bluetoothの再起動が必要
            if (ProductId.IsSp91X())
            {
                try
                {
                    // Writes 10 to the soft-reset command register through the device master for
                    // ModbusAddress, not through the cached SpModbusSfcRtuMaster.
                    await ModbusRtuDevice.GetModbusRtuMaster((byte)ModbusAddress).WritSingleRegister((ushort)SpXXXModbusRtuMaster.CommandRegister.SoftReset, 10);
                }
                catch (System.Exception)
                {
                }
            }
        }
    }
}
