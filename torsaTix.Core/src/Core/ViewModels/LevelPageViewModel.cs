/*
 * Device page for level and distance sensors that builds its tabs from the product and the
 * firmware. CreateSubViewModels fills DevicePageItems in display order and keeps each tab in its
 * own property. ShowInitialViewModels then navigates to every property that is set. In boot mode
 * only the System tab is added. Beacons get overview and reading only, and full devices also get
 * diagnosis, settings and datalog depending on the product.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross;
using System;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Globalization;
using ReactiveUI;
using torsaTix.Model;
using torsaTix.Modbus;
using System.Threading.Tasks;
using MvvmCross.Plugin.File;
using Acr.UserDialogs;
using Xamarin.Essentials;
using torsaTix.Core.Resources;
using torsaTix.Core.ViewModels.Level;
using torsaTix.Shared.ViewModels.Level;
using torsaTix.Shared.ViewModels.SP7X9X4X;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class LevelPageViewModel : SPxxxDevicePageViewModel
    {

        private LevelOverviewViewModel _levelOverview;

        public LevelOverviewViewModel LevelOverview
        {
            get => _levelOverview;
            protected set
            {
                if (Equals(_levelOverview, value))
                    return;
                _levelOverview = value;
                RaisePropertyChanged(() => LevelOverview);
            }
        }

        private LevelReadingViewModel _levelReading;

        public LevelReadingViewModel LevelReading
        {
            get => _levelReading;
            protected set
            {
                if (Equals(_levelReading, value))
                    return;
                _levelReading = value;
                RaisePropertyChanged(() => LevelReading);
            }
        }

        private LevelSettingViewModel _levelSetting;

        public LevelSettingViewModel LevelSetting
        {
            get => _levelSetting;
            protected set
            {
                if (Equals(_levelSetting, value))
                    return;
                _levelSetting = value;
                RaisePropertyChanged(() => LevelSetting);
            }
        }

        private LS202DiagnosisViewModel _ls202LevelDiagnosis;

        public LS202DiagnosisViewModel Ls202LevelDiagnosis
        {
            get => _ls202LevelDiagnosis;
            protected set
            {
                if (Equals(_ls202LevelDiagnosis, value))
                    return;
                _ls202LevelDiagnosis = value;
                RaisePropertyChanged(() => Ls202LevelDiagnosis);
            }
        }

        private LevelDiagnosisViewModel _levelDiagnosis;

        public LevelDiagnosisViewModel LevelDiagnosis
        {
            get => _levelDiagnosis;
            protected set
            {
                if (Equals(_levelDiagnosis, value))
                    return;
                _levelDiagnosis = value;
                RaisePropertyChanged(() => LevelDiagnosis);
            }
        }

        private LevelDatalogViewModel _levelDatalog;

        public LevelDatalogViewModel LevelDatalog
        {
            get => _levelDatalog;
            protected set
            {
                if (Equals(_levelDatalog, value))
                    return;
                _levelDatalog = value;
                RaisePropertyChanged(() => LevelDatalog);
            }
        }

        public LevelPageViewModel(IMvxNavigationService service) : base(service)
        {
        }

        /// <summary>
        /// The Modbus master may be null when rtuDevice is null. The direct casts then pass null
        /// through, but any non-null master of another type makes them throw. The tab order in
        /// DevicePageItems is overview, reading, diagnosis, settings, datalog and then System.
        /// </summary>
        protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            base.CreateSubViewModels(rtuDevice, param);

            if (!param.IsBoot)
            {
                var master = rtuDevice?.ModbusRtuMaster;
                
                LevelOverview = new LevelOverviewViewModel((LevelModbusBleMaster)master, param);
                LevelReading = new LevelReadingViewModel((LevelModbusBleMaster)master, param);

                DevicePageItems.Add(LevelOverview);
                DevicePageItems.Add(LevelReading);

                if (!param.IsBeacon)
                {
                    // Only SLS100_C2A from v1.0r55 on gets the newer diagnosis tab. LS100 and radar
                    // sensors get the LS202 tab instead, and other products get none.
                    if (ProductId == ProductId.SLS100_C2A && VersionNum.CompareGE(param.FwVersion, "v1.0r55"))
                    {
                        LevelDiagnosis = new LevelDiagnosisViewModel((LevelModbusBleMaster)master, param);
                        DevicePageItems.Add(LevelDiagnosis);
                    }
                    else if (ProductId == ProductId.LS100 || ProductId.IsRadarLevelSensor())
                    {
                        Ls202LevelDiagnosis = new LS202DiagnosisViewModel((LevelModbusBleMaster)master, param);
                        DevicePageItems.Add(Ls202LevelDiagnosis);
                    }

                    // Settings also receive the page's SystemParam, unlike the other tabs.
                    LevelSetting = new LevelSettingViewModel(master, param, SystemParam);
                    DevicePageItems.Add(LevelSetting);

                    // The SLS100 and HRLS100 C2/C3 variants and radar sensors get no datalog tab.
                    if (ProductId != ProductId.SLS100_C2A && ProductId != ProductId.HRLS100_C2B &&
                        ProductId != ProductId.SLS100_C3A && ProductId != ProductId.HRLS100_C3B && !ProductId.IsRadarLevelSensor())
                    {
                        LevelDatalog = new LevelDatalogViewModel(master, param);
                        DevicePageItems.Add(LevelDatalog);
                    }
                }
            }

            // Added in every mode, including boot, so a booted device still shows the System tab.
            DevicePageItems.Add(System);

            return true;
        }

        /// <summary>
        /// The navigation order differs from DevicePageItems: diagnosis, settings, datalog and then
        /// the LS202 diagnosis. As built by CreateSubViewModels, at most one of the two diagnosis
        /// views exists.
        /// </summary>
        protected override async Task ShowInitialViewModels()
        {
            await _navigationService.Navigate(LevelOverview);
            await _navigationService.Navigate(LevelReading);
            if (LevelDiagnosis != null)
                await _navigationService.Navigate(LevelDiagnosis);
            if (LevelSetting != null)
                await _navigationService.Navigate(LevelSetting);
            if (LevelDatalog != null)
                await _navigationService.Navigate(LevelDatalog);
            if (Ls202LevelDiagnosis != null)
                await _navigationService.Navigate(Ls202LevelDiagnosis);
            if (System != null)
                await _navigationService.Navigate(System);
        }
    }
}
