/*
 * Lets the user add a device reached through a BLE box. An action sheet offers the listed box
 * models plus a custom entry, and the choice is turned into a Modbus address and product id. A
 * DeviceDiscoveriedMessage is then published to subscribers of discovered devices. A listed model
 * uses its default address and id, while the custom entry asks for an address and leaves the id
 * Unknown. Nothing is published when the user cancels, when the choice maps to no product, or when
 * a master already exists at that address.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using torsaTix.Core;
using Resources = torsaTix.Core.Resources;
using torsaTix.Core.ViewModels;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Shared.Message;

namespace torsaTix.Shared {
    public class BleBoxItemViewModel : DeviceItemViewModel {

        public BleBoxItemViewModel(SystemParam system, ModbusRtuDevice modbusRtuDevice, bool isBootMode = true)
            : base(system, modbusRtuDevice, isBootMode) {
            ProductName = Resources.Resources.BleBoxItemViewModel_ProductName;
            Unit = string.Empty;
        }

        protected override async Task ItemAction() {
            var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
            // The option text doubles as the marker for the custom choice, so the returned
            // selection is compared against it below.
            string costomProbeString = Resources.Resources.BleBoxinemviewModel_CustomprobeString;
            string productType = await userDialogs.ActionSheetAsync(Resources.Resources.BleBoxinemviewModel_Dialog_SelectProbeType, null, Resources.Resources.G_Cancel,
                ProductId.MaBleBox_100.GetFullName(),
                ProductId.MaBleBox_500.GetFullName(),
                ProductId.MaBleBox_500_AJ8A0.GetFullName(),
                ProductId.MaBleBox_501.GetFullName(),
                ProductId.MaBleBox_502.GetFullName(),
                ProductId.MaBleBox_101.GetFullName(),
                ProductId.MaBleBox_500_AJ8A1.GetFullName(),
                ProductId.MaBleBox_520.GetFullName(),
                ProductId.MaBleBox_500105.GetFullName(),
                ProductId.MaBleBox_500103.GetFullName(),
                costomProbeString);

            // Address and id stay 0x00 and Unknown unless a branch below sets them; the custom
            // branch sets only the address.
            byte productAddress = 0x00;
            ProductId ID = ProductId.Unknown;
            if (productType == costomProbeString) {
                var ans = await userDialogs.PromptAsync(new PromptConfig() {
                    IsCancellable = true,
                    InputType = InputType.Number,
                    Title = Resources.Resources.BleBoxItemViewModel_Dialog_PromptTitle,
                    Message = Resources.Resources.ProbeSettingViewModel_Dialog_ChangeModbusMessage,
                    OnTextChanged = arg => {
                        if (arg.Value != null) {
                            byte result = 0x00;
                            bool isAdressValid = byte.TryParse(arg.Value, out result);
                            // Input is valid only as a whole number from 1 to 247, the Modbus RTU
                            // slave address range; "0", "248" or text that is not a byte is marked
                            // invalid.
                            arg.IsValid = isAdressValid && result > 0 && result <= 247;
                        } else {
                            arg.IsValid = false;
                        }
                    }
                });
                // On OK the entered text is parsed into productAddress; cancelling the prompt ends
                // the action without publishing.
                if (ans.Ok)
                    byte.TryParse(ans.Text, out productAddress);
                else return;
            }
            else {
                if (productType == Resources.Resources.G_Cancel) return;
                var type = productType.ToProductId();
                if (type == ProductId.Unknown) return;
                productAddress = type.GetDefaultAddress();
                ID = type;
            }
            // Stops with an alert when a master is already registered at this address, so the same
            // address is not announced twice.
            if (ModbusRtuDevice.GetModbusRtuMaster(productAddress) != null) {
                await userDialogs.AlertAsync(string.Format(Resources.Resources.BleBoxItemViewModel_Dialog_ConnectDev, productAddress), Resources.Resources.BleBoxItemViewModel_Dialog_ConnectDevHeader);
                return;
            }
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new DeviceDiscoveriedMessage(this) {
                Device = ModbusRtuDevice,
                ModbusAddress = productAddress,
                ProductId = ID,
                Source = DeviceSource.BLEBOX
            });
        }


    }
}
