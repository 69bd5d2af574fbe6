/*
 * Upgrades SP device firmware by checking the selected binary with SpBinFile and sending it over
 * YModem through the injected SpModbusYModemBoot, with progress reported into Progress. The
 * upgrade command is enabled only while BinName is non-empty. After an attempt that passes the
 * format check, a success or failure toast is shown and progress is set to 100. After two seconds
 * the parent page is closed, if one was given.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Navigation;
using ReactiveUI;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Modbus.Boot;
using torsaTix.Shared.ViewModels;

namespace torsaTix.Core.ViewModels.SP7X9X4X
{
    /// <summary>
    /// SP7X9X4X 升级 ViewModel
    /// </summary>
    [Preserve(AllMembers = true)]
    public class SpUpdateFirmwareViewModel : UpdateFirmwareViewModel
    {
        private DevicePageViewModel _parentPageViewModel;
        private SpModbusYModemBoot _yModemBoot;
        
        public SpUpdateFirmwareViewModel(ModbusRtuMaster rtuMaster, DevicePageParameter param, SpModbusYModemBoot yModemBoot, DevicePageViewModel parent) : base(rtuMaster,param)
        {
            _yModemBoot = yModemBoot;
            _parentPageViewModel = parent;
            UpgradeFirmwareCommand = ReactiveCommand.CreateFromTask(BinfileAction, this.WhenAnyValue(x => x.BinName).Select(name => !string.IsNullOrEmpty(name)));
        }

        private async Task BinfileAction()
        {
            // A non-zero FormatError ends the action with a toast before any progress is shown,
            // and the parent page stays open.
            var spBinFileFormat = new SpBinFile(_firmwareBin,ProductId);
            var check = spBinFileFormat.FormatError;
            var dialogs = Mvx.Resolve<IUserDialogs>();
            if (check != 0)
            {
                dialogs.Toast(Resources.Resources
                    .SpUpgradeFirmwareViewModel_Toast_BinAction);
                return;
            }
            
            
            if (_yModemBoot != null)
            {
                
                try
                {
                    // The binary is sent as file one of one and flagged as an app image. A return
                    // of 0 counts as success, and any exception is turned into -1.
                    check = await _yModemBoot.YmodemAsync(BinName, spBinFileFormat.Bytes.Length, spBinFileFormat.Bytes,
                        progress =>
                        {
                            Progress = progress;
                        }, isUser, 1, 1, true);
                }
                catch (Exception e)
                {
                    LogUtil.Info(e);
                    check = -1;
                }
            }
            else
            {
                // Without a boot object, progress advances by 20 five times at one-second steps
                // and check stays 0, so the success toast follows.
                for (var i = 0; i < 5; i++)
                {
                    Progress += 20;
                    await Task.Delay(1000);
                }
            }


             
            if (check != 0)
            {
                dialogs.Toast(Resources.Resources
                    .SpUpgradeFirmwareViewModel_Toast_UpgradeFailed);
            }
            else
            {
                dialogs.Toast(Resources.Resources
                    .SpUpgradeFirmwareViewModel_Toast_UpgradeSuccess);
            }

            Progress = 100;
            // Progress shows 100 for two seconds before the parent page is closed.
            await Task.Delay(2000);
            if (_parentPageViewModel != null)
            {
                await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(_parentPageViewModel);
            }
        }
        
        /// <summary>
        /// Passes its arguments straight to YmodemAsync, so it needs the constructor to have
        /// received a non-null yModemBoot.
        /// </summary>
        public async Task<int> UpdateFirmwareAsync(string binFilePath, int binLength, byte[] binFileData,
            Action<int> progressAction, bool isUser, int binIndex, int binCount,bool isApp)
        {
            return await _yModemBoot.YmodemAsync(binFilePath, binLength, binFileData, progressAction, isUser, binIndex,
                binCount, isApp);
        }
    }
}
