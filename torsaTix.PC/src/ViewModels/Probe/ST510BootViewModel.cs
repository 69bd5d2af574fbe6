/*
 * ST500 upgrade view model with one extra action: it turns value reading off, writes two holding
 * registers on the probe, then announces a disconnect. ProbePageViewModel creates it for ST510
 * devices reached over RN4020 when not in boot mode.
 */
using MvvmCross;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using torsaTix.Core;
using torsaTix.Core.Helpers;
using torsaTix.Core.ViewModels;
using torsaTix.Model;
using torsaTix.Model.SubFuncCode;
using torsaTix.Modbus;
using torsaTix.Modbus.Boot;
using torsaTix.PC.WpfUserDialog;
using torsaTix.Rn4020;
using torsaTix.Shared.Messages;
using Modbus.IO;
using torsaTix.PC.Properties;

namespace torsaTix.PC.ViewModels.Probe
{
    public class ST510BootViewModel : ST500BootViewModel
    {
        public ST510BootViewModel(ModbusRtuDevice master, DevicePageParameter param) : base(master, param)
        {
        }

        public async Task ResetBleBootloaderMode()
        {
            this.ToggleDeviceValueReading(false);
            // The writes go in this order, 85 to register 44000 and then 2 to 44003, with no
            // read-back before the disconnect message.
            await BootModbusMaster.WritSingleRegister(44000, 85);
            await BootModbusMaster.WritSingleRegister(44003, 2);
            MessageBus.Current.SendMessage(new DisconnectDeviceMessage(this.ProductId, this.SerialNum));
        }
    }
}
