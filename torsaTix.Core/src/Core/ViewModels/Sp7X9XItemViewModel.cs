/*
 * Represents one SP-family device in a device list: it names the item from its product, syncs the
 * device clock, resets Bluetooth on SP91X devices, and chooses which page view model type opens
 * for the product and boot state. The special-function master is looked up once, in the
 * constructor, from the device at the system's Modbus address.
 */
using System;
using System.Threading.Tasks;
using torsaTix.Core.Resources;
using torsaTix.Core.ViewModels.SP7X9X4X;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Core.ViewModels.SP910;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class Sp7X9XItemViewModel : DeviceItemViewModel
    {
        protected SpXXXModbusRtuMaster SpModbusSfcRtuMaster;

        public Sp7X9XItemViewModel(SystemParam system, ModbusRtuDevice modbusRtuDevice, bool isBootMode) : base(system, modbusRtuDevice, isBootMode)
        {
            // Null when there is no device or when the master at that address is not an
            // SpXXXModbusRtuMaster. system must be non-null, since its address is read directly.
            this.SpModbusSfcRtuMaster = modbusRtuDevice?.GetModbusRtuMaster(system.ModbusAddress) as SpXXXModbusRtuMaster;
        }

        public override async Task UpdateParameter(SystemParam system)
        {
            await base.UpdateParameter(system);
            Name = ProductId.ToText();
        }

        /// <summary>
        /// Any exception, including one raised when the master is null, is caught and dropped, so
        /// callers see the sync as completed.
        /// </summary>
        public override async Task SyncDateTime()
        {
            try
            {
                await SpModbusSfcRtuMaster.SetSystemDateTime();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Boot mode always opens the boot page. Otherwise SP91X gets SP910ViewModel unless a later
        /// branch also matches, and the three level-product cases all open the same BTA100 page.
        /// Null is returned for products that no branch covers.
        /// </summary>
        protected override Type GetViewModelType()
        {
            Type viewModel = null;
            if (IsBootMode)
            {
                viewModel = typeof(Sp7X9XBootXFViewModel);
            }
            else
            {
                if (ProductId.IsSp91X())
                    viewModel = typeof(SP910ViewModel);
                if (ProductId.IspHORPModel())
                {
                    viewModel = typeof(pH_ORP_ViewModel);
                }
                else if (ProductId.IsSp200() || ProductId.IsSp210() || ProductId.IsSp600() || ProductId.IsSp505() || ProductId.IsSp700X() || ProductId.IsSP710X() || ProductId.IsHM1700())
                {
                    viewModel = typeof(SP700ViewModel);
                }
                else if (ProductId == ProductId.BTA100Age)
                {
                    viewModel = typeof(torsaTix.Shared.ViewModels.Level.Bta100PageViewModel);
                }
                else if (ProductId == ProductId.TT300_Level)
                {
                    viewModel = typeof(torsaTix.Shared.ViewModels.Level.Bta100PageViewModel);
                }
                else if (ProductId == ProductId.BTA100_Old || ProductId == ProductId.BTA100)
                {
                    viewModel = typeof(torsaTix.Shared.ViewModels.Level.Bta100PageViewModel);
                }
            }
            return viewModel;
        }

        protected override DevicePageParameter GetDevicePageParameter()
        {
            DevicePageParameter param = base.GetDevicePageParameter();
            param.FwVersion = FwVersion;
            return param;
        }

        /// <summary>
        /// Only SP91X products get the register write; for other products, and whenever the write
        /// throws, the call does nothing.
        /// </summary>
        public async override Task ResetBluetooth()
        {
            if (ProductId.IsSp91X())
            {
                try
                {
                    await ModbusRtuDevice.GetModbusRtuMaster(ModbusAddress).WritSingleRegister(0xbfa0, 0x000a);
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
