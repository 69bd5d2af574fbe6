/*
 * Firmware update view model for the SP4xx family. The first two constructors keep the Modbus path
 * of the base class. The third is for a device reached in boot mode: it swaps the update command
 * for YModemBootExecute. That method checks the chosen file, sends it through Sp400YModemBoot and
 * reports the result to the user.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using ReactiveUI;
using torsaTix.Core;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Modbus.Boot;
using torsaTix.PC.Helpers;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// Firmware update of the SP4xx family: over Modbus like the other SP devices, or, for a device found in boot
    /// mode on its Wi-Fi, straight through its YModem boot menu over TCP.
    /// </summary>
    public class SP400BootViewModel : SpXXXBootViewModel
    {
        /// <summary>
        /// Set only by the boot-mode constructor; null on the Modbus path.
        /// </summary>
        readonly Sp400YModemBoot _yModemBoot;

        public SP400BootViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param) : base(rtuDevice, param)
        {
        }

        public SP400BootViewModel(ModbusRtuDevice rtuDevice, ProductId id)
            : this(rtuDevice, new DevicePageParameter { ProductId = id })
        {
        }

        /// <summary>
        /// Replaces the base update command, so the update runs over YModem instead of Modbus.
        /// </summary>
        public SP400BootViewModel(ModbusRtuDevice rtuDevice, Sp400YModemBoot yModemBoot, ProductId id)
            : this(rtuDevice, new DevicePageParameter { ProductId = id, IsBoot = true })
        {
            _yModemBoot = yModemBoot;
            UpdateFirmwareCommand = ReactiveCommand.CreateFromTask<int>(YModemBootExecute);
        }

        /// <summary>
        /// Returns 0 on success; local problems give 1; otherwise the code from YmodemAsync is
        /// returned.
        /// </summary>
        async Task<int> YModemBootExecute()
        {
            if (string.IsNullOrEmpty(BinFilePath))
            {
                MessageBox.Show(Application.Current.MainWindow, Properties.Resources.SP400BootViewModel_ChooseFile, "torsaTix", MessageBoxButton.OK, MessageBoxImage.Information);
                return 1;
            }
            var bytes = await OpenFile();
            if (bytes == null)
                return 1;
            // The image is checked against the product before anything is sent.
            var binFile = new SpBinFile(bytes, ProductId);
            if (binFile.FormatError != 0)
            {
                MessageBox.Show(Application.Current.MainWindow, TranslateHelper.GetString("firmware_not_supported"), "torsaTix", MessageBoxButton.OK, MessageBoxImage.Error);
                return 1;
            }
            BinInfo = binFile.Info;
            // Progress is only forwarded while a progress view model exists.
            var ret = await _yModemBoot.YmodemAsync(Path.GetFileName(BinFilePath), binFile.Bytes.Length, binFile.Bytes,
                p => { if (UpdateFirmwareViewModel != null) ProgressAction(p); }, !IsFactory, 1, 1, binFile.IsApp);
            // Only after success is the device asked what it received, and that replaces the
            // file's own info.
            if (ret == 0)
                BinInfo = await _yModemBoot.GetDownloadResult();
            MessageBox.Show(Application.Current.MainWindow, TranslateHelper.GetString(ret == 0 ? "firmware_updated" : "firmware_update_failed"), "torsaTix",
                MessageBoxButton.OK, ret == 0 ? MessageBoxImage.Information : MessageBoxImage.Error);
            return ret;
        }
    }
}
