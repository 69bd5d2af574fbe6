/*
 * System tab for a connected device: it shows hardware and software versions, reads the device
 * name when the tab starts and writes it back through SetDeviceNameCommand. It also builds the
 * firmware-update child view model. A device already in SFC boot mode gets a resumable YModem
 * transfer, and any other device gets a plain one. All device access goes through the master cast
 * to SpXXXModbusRtuMaster.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using torsaTix.Core.Resources;
using torsaTix.Core.ViewModels.SP7X9X4X;
using torsaTix.Modbus;
using torsaTix.Modbus.Boot;
using torsaTix.Modbus.SubFuncCode;
using torsaTix.Model;
using torsaTix.Shared.ViewModels;

namespace torsaTix.Core.ViewModels.SP910
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class SystemXFViewModel : ModbusDeviceTabViewModel
    {
        public torsaTix.Shared.ViewModels.UpdateFirmwareViewModel UpdateFirmwareViewModel
        {
            get { return _UpdateFirmwareViewModel; }
            set
            {
                if (object.Equals(_UpdateFirmwareViewModel, value))
                    return;
                _UpdateFirmwareViewModel = value;
                RaisePropertyChanged(() => UpdateFirmwareViewModel);
            }
        }
        UpdateFirmwareViewModel _UpdateFirmwareViewModel;

        /// <summary>
        /// Null when the master is absent or of another type; StartTab then skips the read.
        /// </summary>
        protected SpXXXModbusRtuMaster SpModbusRtuSfcMaster
        {
            get { return ModbusRtuMaster as SpXXXModbusRtuMaster; }
        }

        public SystemXFViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param, SystemParam system, DevicePageViewModel parentViewModel)
                : base(rtuDevice?.ModbusRtuMaster, param)
        {
            Header = Resources.Resources.SystemXFViewModel_Header;
            SetDeviceNameCommand = ReactiveUI.ReactiveCommand.CreateFromTask(SetDeivceNameTask);
            // Without system, the versions stay null and BleBootloadable stays false.
            if (system != null)
            {
                HwVersion = system.HardVersion;
                SwVersion = system.SoftVersion;
                // Derived once here from the software version; later SwVersion changes do not
                // update it.
                BleBootloadable = ProductId.AppBootableDatalogReadable(SwVersion);
            }
            if (rtuDevice != null)
            {
                SpModbusYModemBoot yModem;
                // A device in SFCBOOT mode gets the resume variant. Both variants receive the
                // master cast to SfcbootModbusRtuMaster, which is null if the master is of another
                // type.
                if (rtuDevice.Mode == SlaveMode.SFCBOOT)
                    yModem = new SpResumeModbusYModemBoot(rtuDevice?.StreamResource, rtuDevice.ModbusRtuMaster as SfcbootModbusRtuMaster);
                else
                    yModem = new SpModbusYModemBoot(rtuDevice.StreamResource, rtuDevice.ModbusRtuMaster as SfcbootModbusRtuMaster);
                // Without rtuDevice, no firmware-update view model is created and the property
                // stays null.
                UpdateFirmwareViewModel = new SpUpdateFirmwareViewModel(rtuDevice?.ModbusRtuMaster, param, yModem, parentViewModel);
            }
        }
        public override async Task StartTab()
        {
            if (SpModbusRtuSfcMaster != null)
            {
                var dialogs = Mvx.Resolve<IUserDialogs>();
                // The using block closes the dialog even if ReadDeviceName throws.
                using (var a = dialogs.Loading(Resources.Resources.SystemXFViewModel_Dialog_StartTabLoadingText, maskType: MaskType.Clear))
                {
                    DeviceName = await SpModbusRtuSfcMaster.ReadDeviceName();
                }
            }
        }
        /// <summary>
        /// StartTab leaves nothing running that needs stopping.
        /// </summary>
        public override void StopTab()
        {
        }

        public bool BleBootloadable
        {
            get { return _BleBootloadable; }
            set
            {
                if (_BleBootloadable == value)
                    return;
                _BleBootloadable = value;
                RaisePropertyChanged(() => BleBootloadable);
            }
        }

        /// <summary>
        /// The ordinal comparison means a change notification fires only when the text differs
        /// exactly.
        /// </summary>
        public string HwVersion
        {
            get { return _hwVersion; }
            set
            {
                if (string.Equals(_hwVersion, value, StringComparison.Ordinal))
                    return;
                _hwVersion = value;
                RaisePropertyChanged(() => HwVersion);
            }
        }
        public string SwVersion
        {
            get { return _swVersion; }
            set
            {
                if (string.Equals(_swVersion, value, StringComparison.Ordinal))
                    return;
                _swVersion = value;
                RaisePropertyChanged(() => SwVersion);
            }
        }

        public ReactiveUI.ReactiveCommand SetDeviceNameCommand
        {
            get => _SetDeviceNameCommand;
            set
            {
                if (Equals(_SetDeviceNameCommand, value))
                    return;
                _SetDeviceNameCommand = value;
                RaisePropertyChanged(() => SetDeviceNameCommand);
            }
        }
        ReactiveUI.ReactiveCommand _SetDeviceNameCommand;

        /// <summary>
        /// Sends the current DeviceName to the device, whether it was read in StartTab or changed
        /// through binding.
        /// </summary>
        async Task SetDeivceNameTask()
        {
            await SpModbusRtuSfcMaster.SetDeviceName(DeviceName);
        }

        bool _BleBootloadable;
        string _hwVersion;
        string _swVersion;
    }
}
