/*
 * Firmware-upgrade view model for RT1xx probes. Its command turns value reading off, runs
 * RT1xxBootExecute inside a progress dialog to send the chosen file over YModem through
 * RT1xxModbusYModemBoot, then shows success or failure from the code left in state. Afterwards the
 * device is disconnected by its boot slave address and a disconnect message goes out on the
 * message bus. The run and the report communicate only through the state field.
 */
using MvvmCross;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.IO;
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
    public class RT1xxBootViewModel : FileBootViewModel
    {
        /// <summary>
        /// Holds the code from the last YModem run; it starts at 0 and is set to -1 when a run
        /// throws, so the failure is shown.
        /// </summary>
        int state;
        protected IStreamResource StreamResource;
        protected SerialModbusRtuDevice SerialDevice;
        /// <summary>
        /// Null when the master is not a ProbeBootModbusRtuMaster, in which case the disconnect
        /// step cannot get a slave address.
        /// </summary>
        protected ProbeBootModbusRtuMaster BootModbusMaster => ModbusRtuMaster as ProbeBootModbusRtuMaster;

        protected readonly string FileExt = ".bin";

        public RT1xxBootViewModel(ModbusRtuDevice master, DevicePageParameter param)
            : base(master, param, null, null)
        {
            this.Header = Resources.G_UpgradeFirmware;
            this.UpdateFirmwareCommand = ReactiveCommand.Create(this.RT1xxUpdateTask);
            SerialDevice = master as SerialModbusRtuDevice;
            StreamResource = master.StreamResource;
        }

        async Task RT1xxUpdateTask()
        {
            // Value reading is not switched back on here, because the device is disconnected at
            // the end of the command.
            this.ToggleDeviceValueReading(false);

            WpfUserDialogs d = Mvx.Resolve<IUserDialogs>() as WpfUserDialogs;

            ProgressDialog.Show(this.RT1xxBootExecute, Resources.RT1xxBootExecute_DebugOutput,"", null, "Hidden");

            // Any nonzero code counts as failure, whether it came back from YmodemAsync or was set
            // on an exception.
            if (state == 0)
            {
                d.ShowSuccess(Resources.firmware_updated);
            }
            else
            {
                d.ShowError(Resources.ST500BootViewModel_Upgrade_Failed);
            }
            // The disconnect and the message below run whatever the outcome of the upgrade.
            if (null != SerialDevice)
            {
                await this.SerialDevice.DisconnectAsyc(BootModbusMaster.GetSlaveAddress());
            }

            MessageBus.Current.SendMessage(new DisconnectDeviceMessage(this.ProductId, this.SerialNum));
        }
        private async Task RT1xxBootExecute(ProgressViewModel progress)
        {
            progress.Title = torsaTix.PC.Properties.Resources.ST500BootViewModel_Upgrading;
            try
            {
                byte[] buffer = File.ReadAllBytes(BinFilePath);
                // Progress starts at 1 before any data is sent; the whole file is read into memory
                // first.
                progress.PercentComplete = 1;

                YModemBoot ymBoot = new RT1xxModbusYModemBoot(ModbusRtuMaster, StreamResource);
                state = await ymBoot.YmodemAsync(
                    BinFilePath,
                    buffer.Length,
                    buffer,
                    p =>
                    {
                        // The YModem progress is rescaled onto the rest of the bar, e.g. p = 50
                        // gives 1 + (int)49.5 = 50.
                        progress.PercentComplete = 1 + (int)(p * 0.99);
                    });
                LogUtil.Info(String.Format(Resources.RT1xxBootExecute_DebugOutput, state));

            }
            catch (System.Exception ex)
            {
                state = -1;
            }
        }
    }
}
