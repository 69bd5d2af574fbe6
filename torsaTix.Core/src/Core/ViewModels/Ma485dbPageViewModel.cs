/*
 * A device page view model. When given a ModbusRtuMaster it creates one Ma485dbSettingViewModel,
 * adds it to DevicePageItems, and navigates to it after the base initial navigation. Both
 * CreateSubViewModels overloads return true.
 */
using MvvmCross.ViewModels;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class Ma485dbPageViewModel : DevicePageViewModel
    {
        public Ma485dbPageViewModel(IMvxNavigationService service) : base(service)
        {
        }
        Ma485dbSettingViewModel _ma485DbSettingViewModel;
        public Ma485dbSettingViewModel ma485DbSettingViewModel
        {
            get
            {
                return _ma485DbSettingViewModel;
            }
            protected set
            {
                // object.Equals ignores the same instance, or one equal by its own Equals, so
                // assigning it again raises no PropertyChanged.
                if (object.Equals(_ma485DbSettingViewModel, value))
                {
                    return;
                }
                _ma485DbSettingViewModel = value;
                RaisePropertyChanged(() => ma485DbSettingViewModel);
            }
        }
        /// <summary>
        /// Calling this twice adds a second item to DevicePageItems, while the property keeps only
        /// the newer instance.
        /// </summary>
        protected override bool CreateSubViewModels(ModbusRtuMaster rtuMaster, DevicePageParameter param)
        {
            ma485DbSettingViewModel = new Ma485dbSettingViewModel(rtuMaster, param);
            DevicePageItems.Add(ma485DbSettingViewModel);
            return true;
        }

        protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            return true;
        }

        protected virtual void CreateSystem(ModbusRtuDevice master, DevicePageParameter param)
        {
           
        }

        
        
        /// <summary>
        /// The base navigation runs first; then the settings page is opened. If the device overload
        /// was used, there is no settings page and none is opened.
        /// </summary>
        protected override async Task ShowInitialViewModels()
        {
            
            await base.ShowInitialViewModels();
            
            if (ma485DbSettingViewModel != null)
            {
                await _navigationService.Navigate(ma485DbSettingViewModel);
            }
        }
    }
}
