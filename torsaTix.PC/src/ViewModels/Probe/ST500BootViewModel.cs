/*
 * Firmware-upgrade view model for ST5xx-family and related probes, with two upload paths.
 * ST500BootExecute reads a JSON release file whose records are laid out like Intel HEX lines,
 * rebuilds one image from them, and pushes it through ProbeBootModbusRtuMaster commands in 10-byte
 * packets, followed by interrupt vector entries and a reset. ST510BootExecute sends a raw .bin
 * over YModem with a boot class chosen by model. ST500UpdateTask picks the path by product id,
 * checks ST720 file versions against the hardware, runs the path in a progress dialog, reports by
 * ErrorCode and disconnects.
 */
using MvvmCross;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using torsaTix.Core;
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
    public class ST500BootViewModel : FileBootViewModel
    {
        protected IStreamResource StreamResource;
        protected SerialModbusRtuDevice SerialDevice;
        protected ProbeBootModbusRtuMaster BootModbusMaster => ModbusRtuMaster as ProbeBootModbusRtuMaster;

        /// <summary>
        /// Defaults to .json for the JSON release format; the constructor switches it to .bin for
        /// ST510, ST71x and ST77x, the only place a readonly field may still change.
        /// </summary>
        protected readonly string FileExt = ".json";



        public ST500BootViewModel(ModbusRtuDevice master, DevicePageParameter param)
            : base(master, param, null, null)
        {
            this.Header = Resources.G_UpgradeFirmware;
            this.UpdateFirmwareCommand = ReactiveCommand.Create(this.ST500UpdateTask);
            if (ProductId == ProductId.ST510 || ProductId.IsSt71X() || ProductId.IsSt77x())
            {
                FileExt = ".bin";
            }

            SerialDevice = master as SerialModbusRtuDevice;
            StreamResource = master.StreamResource;
        }

        private async Task ST500UpdateTask()
        {
            this.ToggleDeviceValueReading(false);
            WpfUserDialogs d = Mvx.Resolve<IUserDialogs>() as WpfUserDialogs;
            // The JSON path is the default; the models listed below use the YModem path instead.
            Func<ProgressViewModel, Task> upgradeTask = ST500BootExecute;
            if (ProductId == ProductId.ST510 || ProductId.IsSt71X() || ProductId.IsCorrosion() || ProductId.IsSt77x() || ProductId.IsSt588x() || ProductId.IsSt540())
            {
                upgradeTask = ST510BootExecute;
            }
            if (ProductId == ProductId.ST720)
            {
                // The version is the text from the first "v" after the last backslash up to
                // ".bin", e.g. "C:\fw\st720_v4.1.bin" gives "v4.1". A name without them is a
                // mismatch.
                int start = BinFilePath.LastIndexOf("\\");
                start = BinFilePath.IndexOf("v", start + 1);
                // The start < 0 guard skips the second search, since IndexOf with a negative start
                // index throws.
                int end = start < 0 ? -1 : BinFilePath.IndexOf(".bin", start);
                if (end < 0)
                {
                    d.ShowError(Resources.firmware_version_mismatch);
                    return;
                }
                string binVersion = BinFilePath.Substring(start, end - start);

                // Hardware at v4.0 or later accepts only v4.0+ files and older hardware only older
                // files, as judged by CompareGE; e.g. hardware v3.2 with a v4.1 file is refused
                // before any data is sent.
                if (HardVersion.CompareGE("v4.0"))
                {
                    if (!binVersion.CompareGE("v4.0"))
                    {
                        d.ShowError(Resources.firmware_version_mismatch);
                        return;
                    }
                }
                else
                {
                    if (binVersion.CompareGE("v4.0"))
                    {
                        d.ShowError(Resources.firmware_version_mismatch);
                        return;
                    }
                }
            }
            var result = ProgressDialog.Show(upgradeTask, Resources.ST500BootViewModel_Upgrading, "", null, "Hidden");


            // Both upload paths set ErrorCode to -1 when they throw, and the YModem path also
            // stores its own return code there.
            if (result.ErrorCode.Equals(0))
            {
                d.ShowSuccess(Resources.firmware_updated);
            }
            else
            {
                d.ShowError(Resources.ST500BootViewModel_Upgrade_Failed);
            }
            if (null != SerialDevice)
            {
                await this.SerialDevice.DisconnectAsyc(BootModbusMaster.GetSlaveAddress());
            }

            MessageBus.Current.SendMessage(new DisconnectDeviceMessage(this.ProductId, this.SerialNum));
        }


        private async Task ST500BootExecute(ProgressViewModel progress)
        {
            try
            {
                string file = File.ReadAllText(BinFilePath);

                ST500RawJson jsonRaw = ST500RawJson.FromJson(file);
                // The image is sized from the file's declared Length, not from the records, and
                // copying stops once that many bytes are filled.
                byte[] allHex = new byte[jsonRaw.ReleaseFile.Length];
                int index = 0;
                foreach (HexDatum hex in jsonRaw.ReleaseFile.Firmware.HexData)
                {

                    // The data byte count is two hex digits at characters 1-2 and the data starts
                    // at character 9, two hex digits per byte; e.g. a count of "10" means 16 bytes
                    // read from characters 9 through 40.
                    byte count = byte.Parse(hex.Raw.Substring(1, 2), NumberStyles.HexNumber);

                    for (int i = 0; i < count; i++)
                    {
                        byte data = byte.Parse(hex.Raw.Substring(9 + i * 2, 2), NumberStyles.HexNumber);
                        allHex[index] = data;
                        index++;
                    }
                    // The length check runs only after a whole record, so records holding more
                    // data than Length make the copy above throw, and the run ends with ErrorCode
                    // -1.
                    if (index == jsonRaw.ReleaseFile.Length)
                    {
                        break;
                    }
                }

                byte binSeq = 0;
                progress.PercentComplete = 1;

                // The order is fixed: enter update mode, send the total length, send numbered data
                // packets, end marker, vector addresses, then reset.
                await BootModbusMaster.StartFirmwareUpdateMode(0x01);

                progress.PercentComplete = 2;

                await BootModbusMaster.SendFirmwareVersionLenth(0x0000, (uint)jsonRaw.ReleaseFile.Length);
                progress.PercentComplete = 3;
                // Example: Length 25 gives 2 full 10-byte packets with seq 0 and 1, a 5-byte tail
                // with seq 2, and EndFirmwareData gets seq 3.
                long totalPacket = jsonRaw.ReleaseFile.Length / 10;
                int packet = 0;
                for (; packet < totalPacket; packet++)
                {
                    await BootModbusMaster.SendFirmwareData(
                        binSeq,
                        10,
                        allHex.SubArray(packet * 10, 10));
                    // binSeq is a byte, so after 256 packets it wraps back to 0.
                    binSeq++;

                    // Data packets fill the bar from 3 to 84; packet 1 of 2 gives 3 + 81/2 = 43
                    // with integer division.
                    progress.PercentComplete = 3 + (int)(packet * 81 / totalPacket);
                }
                if (jsonRaw.ReleaseFile.Length > packet * 10)
                {
                    await BootModbusMaster.SendFirmwareData(
                        binSeq,
                        (byte)(jsonRaw.ReleaseFile.Length - packet * 10),
                        allHex.SubArray(packet * 10, (int)jsonRaw.ReleaseFile.Length - packet * 10));
                    binSeq++;
                }


                await BootModbusMaster.EndFirmwareData(binSeq);
                byte vectorSeq = 0;
                foreach (VectorAddress vector in jsonRaw.ReleaseFile.Interrupt.VectorAddress)
                {
                    await BootModbusMaster.SendVectorAddress(vectorSeq, ST500RawJson.StringToUshort(vector.Vector), ST500RawJson.StringToUshort(vector.Entry));
                    vectorSeq++;
                    // Each vector entry then adds one more percent.
                    progress.PercentComplete++;
                }
                await BootModbusMaster.ResetProbe(1);
            }
            catch (System.Exception ex)
            {
                progress.ErrorCode = -1;
            }
        }

        

        private async Task ST510BootExecute(ProgressViewModel progress)
        {
            progress.Title = torsaTix.PC.Properties.Resources.ST500BootViewModel_Upgrading;
            try
            {
                byte[] buffer = File.ReadAllBytes(BinFilePath);
                progress.PercentComplete = 1;

                YModemBoot ymBoot = new ST510ModbusYModemBoot(ModbusRtuMaster, StreamResource);
                // Later checks override earlier ones: ST588x and ST540 use ST588ModbusYModemBoot;
                // ST71x, corrosion and ST77x models use ST71xModbusYModemBoot; the rest, such as
                // ST510, keep ST510ModbusYModemBoot.
                if (ProductId.IsSt588x() || ProductId.IsSt540())
                {
                    this.ToggleDeviceValueReading(false);
                    ymBoot = new ST588ModbusYModemBoot(ModbusRtuMaster, StreamResource);
                }
                if (ProductId.IsSt71X() || ProductId.IsCorrosion() || ProductId.IsSt77x())
                {
                    ymBoot = new ST71xModbusYModemBoot(ProductId, ModbusRtuMaster, StreamResource);
                }

                int retrundCode = await ymBoot.YmodemAsync(
                    BinFilePath,
                    buffer.Length,
                    buffer,
                    p =>
                    {
                        // Same rescaling as the RT1xx path: p = 50 gives 1 + (int)49.5 = 50.
                        progress.PercentComplete = 1 + (int)(p * 0.99);

                    });
                LogUtil.Info(String.Format(Resources.ST510BootExecute_DebugOutput, retrundCode));
                // The YModem code becomes ErrorCode as is, so any nonzero return is reported as
                // failure.
                progress.ErrorCode = retrundCode;
            }
            catch (System.Exception ex)
            {
                progress.ErrorCode = -1;
            }
        }

    }
}
