/*
 * Backs a firmware update page. CreateSubViewModels builds the SpUpdateFirmwareViewModel and gives
 * it a YModem boot helper only when a device is present. SetSystemParam derives the bootloader
 * version string and whether it is at least v1.4. UpgradeFirmwareCommand shows a toast and sets
 * the binary file name.
 */
using System.Windows.Input;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross;
using System;
using Acr.UserDialogs;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels.SP7X9X4X
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class Sp7X9XBootXFViewModel : DevicePageViewModel
    {
        private string _bootloaderVersion;
        private bool _bleBootloadable;
        private SpUpdateFirmwareViewModel _spUpdateFirmwareViewModel;

        public Sp7X9XBootXFViewModel(IMvxNavigationService service) : base(service)
        {
        }

        /// <summary>
        /// Returns true even without a device: boot stays null, and the sub view model is still
        /// created with a null master. The stream comes from this page's ModbusRtuDevice property
        /// and the master from rtuDevice. The master is cast with as, so a master of another type
        /// reaches the boot helper as null.
        /// </summary>
        protected override bool CreateSubViewModels(torsaTix.Modbus.ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            // Create SpUpdateFirmwareViewModel
            torsaTix.Modbus.Boot.SpModbusYModemBoot boot = null;

            if (rtuDevice != null)
            {
                boot = new torsaTix.Modbus.Boot.SpModbusYModemBoot(ModbusRtuDevice?.StreamResource, rtuDevice?.ModbusRtuMaster as torsaTix.Modbus.SpXXXModbusRtuMaster);
            }

            this.SpUpdateFirmwareViewModel = new SpUpdateFirmwareViewModel(rtuDevice?.ModbusRtuMaster, param, boot, this);

            return true;
        }

        public override void SetSystemParam(torsaTix.Model.SystemParam systemParam)
        {
            base.SetSystemParam(systemParam);
            // Takes the last four characters of SoftVersion; for example, a version ending in
            // "v1.5" gives "v1.5". A SoftVersion shorter than four characters makes Substring
            // throw ArgumentOutOfRangeException. The value is read through this.SystemParam after
            // the base call has run.
            BootloaderVersion = this.SystemParam.SoftVersion.Substring(this.SystemParam.SoftVersion.Length - 4, 4);
            // The flag compares the extracted four-character string against "v1.4" using
            // VersionNum's GreaterOrEqual.
            BleBootloadable = new torsaTix.Model.VersionNum(BootloaderVersion).GreaterOrEqual("v1.4");
        }
        public string BootloaderVersion 
        { 
            get { return _bootloaderVersion; }
            set
            {
                if (string.Equals(_bootloaderVersion, value, StringComparison.Ordinal) == true)
                {
                    return;
                }
                _bootloaderVersion = value;
                RaisePropertyChanged(() => BootloaderVersion);
            }
        }

        public bool BleBootloadable
        { 
            get { return _bleBootloadable; }
            set
            {
                if (_bleBootloadable == value)
                {
                    return;
                }
                _bleBootloadable = value;
                RaisePropertyChanged(() => BleBootloadable);
            }
        }

        
        public SpUpdateFirmwareViewModel SpUpdateFirmwareViewModel
        {
            get { return _spUpdateFirmwareViewModel; }

            set
            {
                if (Equals(_spUpdateFirmwareViewModel, value)) 
                { 
                    return;
                }

                _spUpdateFirmwareViewModel = value;
                RaisePropertyChanged(() => SpUpdateFirmwareViewModel);
            }
        }
        private ICommand _upgradeFirmwareCommand;

        public ICommand UpgradeFirmwareCommand
        {
            get
            {
                // Created on first access and reused afterwards, so bindings always get the same
                // command instance.
                _upgradeFirmwareCommand = _upgradeFirmwareCommand ?? new MvxCommand(UpgradeFirmwareAsync);
                return _upgradeFirmwareCommand;
            }
        }

        private string _binFileName;
        public string BinFileName 
        {
            get { return _binFileName; } 
            set
            {
                if (string.Equals(_binFileName, value, StringComparison.Ordinal) == true)
                {
                    return;
                }

                _binFileName = value;
                RaisePropertyChanged(() => BinFileName);
                RaisePropertyChanged(() => BinFileName);
            }
        }

        /* SP-910 Dialog for Firmware Upgrade */

        private void UpgradeFirmwareAsync()
        {
            // The toast stays for three seconds, and its text comes from the localized resources.
            Mvx.Resolve<IUserDialogs>().Toast(Resources.Resources.Sp7X9XBootXFViewModel_Toast_UpgradeText, TimeSpan.FromSeconds(3));

            var dialogNavigation = Mvx.Resolve<IMvxResourceLoader>();
            _binFileName = "bin/SP-910_v1.0r272.bin";
        }
    }
}
