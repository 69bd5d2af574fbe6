/*
 * A device page view model for SP400-family meters that builds and shows its tab view models.
 * CreateSubViewModels stores the hardware version from the page parameter and then adds the
 * settings tab, the base System tab on newer hardware, and a datalog tab. ShowInitialViewModels
 * navigates to the same tabs in the same order, so both methods must keep using the same
 * conditions.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Navigation;
using torsaTix.Modbus;
using torsaTix.Shared;
using torsaTix.Shared.ViewModels.SP7X9X4X;

namespace torsaTix.Core.ViewModels.SP7X9X4X
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class SP400ViewModel : SPxxxDevicePageViewModel
    {
        public SP400ViewModel(IMvxNavigationService service) : base(service)
        {
        }

        public SP400SettingViewModel Setting
        {
            get { return _Setting; }
            protected set
            {
                if (Equals(value, _Setting)) return;
                _Setting = value;
                RaisePropertyChanged();
            }
        }
        public Sp7X9XDatalogXFViewModel DatalogViewModel
        {
            get { return _DatalogViewModel; }
            protected set
            {
                if (Equals(value, _DatalogViewModel)) return;
                _DatalogViewModel = value;
                RaisePropertyChanged();
            }
        }

        public string HardVersion
        {
            get { return _HardVersion; }
            protected set
            {
                if (String.Equals(_HardVersion, value, StringComparison.Ordinal)) return;
                _HardVersion = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Gives false for a missing or empty version. Otherwise a "Bluetooth" prefix is turned
        /// into "v" (for example "Bluetooth1.6" becomes "v1.6") before the version is compared with
        /// "v1.5" via Model.VersionNum.CompareGE.
        /// </summary>
        public Boolean isNewSP710Platform() 
        {
            if (HardVersion == null||HardVersion=="")
            {
                return false;
            }
            var version = HardVersion;
            if (version.StartsWith("Bluetooth"))
            {
                version = version.Replace("Bluetooth", "v");
            }

            return Model.VersionNum.CompareGE(version,"v1.5");
        }
        protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            // HardVersion is assigned before anything else because the isNewSP710Platform checks
            // below and in ShowInitialViewModels read it.
            HardVersion = param.HardVersion;
            base.CreateSubViewModels(rtuDevice, param);
                Setting = new SP400SettingViewModel(rtuDevice, param);
                DevicePageItems.Add(Setting);

            // System is added only when it is non-null and the version check passes, so older
            // hardware gets no System tab.
            if (System != null && isNewSP710Platform())
            {
                DevicePageItems.Add(System);
            }
            // Boot-mode devices and Sp4XXADS get no datalog tab, and DatalogViewModel then stays
            // null.
            if (param.IsBoot == false)
            {
                if (ProductId != Model.ProductId.Sp4XXADS)
                {
                    DatalogViewModel = new Sp7X9XDatalogXFViewModel(rtuDevice, param, SystemParam);
                    DevicePageItems.Add(DatalogViewModel);
                }
            }
            return true;
        }

        /// <summary>
        /// Navigation follows the order the tabs were added in CreateSubViewModels, checking null
        /// and the version again so only tabs that were created are opened.
        /// </summary>
        protected override async Task ShowInitialViewModels()
        {
            if (Setting != null)
            {
                await _navigationService.Navigate(Setting);
            }
            if (System != null && isNewSP710Platform())
            {
                await _navigationService.Navigate(System);
            }
            if (DatalogViewModel != null)
            {
                await _navigationService.Navigate(DatalogViewModel);
            }
        }
        private SP400SettingViewModel _Setting;
        private Sp7X9XDatalogXFViewModel _DatalogViewModel;
        string _HardVersion;

    }
}
