/*
 * Builds the sub-pages of an SP700 device page and opens them in order. CreateSubViewModels
 * overrides the base page and runs the base version first. It then lists System and, unless the
 * device is in boot mode, a settings page and a datalog page that takes SystemParam from the base.
 * ShowInitialViewModels navigates to the same pages, skipping any left null, so it relies on
 * CreateSubViewModels having run before it.
 */
using System;
using System.Threading.Tasks;
using torsaTix.Core.ViewModels;
using MvvmCross.ViewModels;
using torsaTix.Model;
using torsaTix.Core.ViewModels.SP7X9X4X;
using torsaTix.Core.Helpers;
using torsaTix.Modbus;
using torsaTix.Core.Resources;
using torsaTix.Shared.ViewModels.SP7X9X4X;
using MvvmCross.Navigation;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Keeps every member from being stripped by the linker, since views reach these properties
    /// through bindings rather than direct calls.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class SP700ViewModel : SPxxxDevicePageViewModel
    {
        public SP700ViewModel(IMvxNavigationService service) : base(service)
        {
        }

        private SP700SettingViewModel SettingField;
        public SP700SettingViewModel Setting
        {
            get { return SettingField; }
            protected set
            {
                if (Equals(SettingField, value))
                    return;
                SettingField = value;
                RaisePropertyChanged(() => Setting);
            }
        }

        private Sp7X9XDatalogXFViewModel DatalogViewModelField;
        public Sp7X9XDatalogXFViewModel DatalogViewModel
        {
            get { return DatalogViewModelField; }
            protected set
            {
                if (Equals(DatalogViewModelField, value))
                    return;
                DatalogViewModelField = value;
                RaisePropertyChanged(() => DatalogViewModel);
            }
        }

        protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
			// The base version runs before any sub-page is built here; its bool result is not
			// used, and this override returns true in every case.
			base.CreateSubViewModels(rtuDevice, param);
            // In boot mode neither Setting nor DatalogViewModel is created, so both keep their
            // previous values, null on a fresh instance, and only System is listed.
            if (!param.IsBoot)
            {
                Setting = new SP700SettingViewModel(rtuDevice, param);
                DatalogViewModel = new Sp7X9XDatalogXFViewModel(rtuDevice, param, SystemParam);
            }

            // System is added first, so the listed order is System, then Setting, then the datalog
            // page.
            this.DevicePageItems.Add(this.System);

            if (!param.IsBoot)
            {
                this.DevicePageItems.Add(Setting);
                this.DevicePageItems.Add(DatalogViewModel);
            }

            return true;
        }

        protected override async Task ShowInitialViewModels()
        {
            await _navigationService.Navigate(this.System);
    
            // The null checks cover boot mode, where these two pages were never created.
            if (Setting != null)
            {
                await _navigationService.Navigate(Setting);
            }

            if (DatalogViewModel != null)
            {
                await _navigationService.Navigate(DatalogViewModel);
            }
        }
    }
}
