/*
 * Device page for the PowerPackPro. When the base page asks for sub view models, it builds a
 * single settings tab around the shared Modbus RTU device and stores it in a notifying property.
 * After the base page shows its initial views, it navigates to that tab.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using torsaTix.Modbus;
using torsaTix.Model;
using MessageDeviceSource = torsaTix.Shared.Message.DeviceSource;
using torsaTix.Shared.Message;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class PowerPackProPageViewModel : DevicePageViewModel
    {
        public PowerPackProPageViewModel(IMvxNavigationService service):base (service)
        {
          
        }
       

        PowerPackProSettingViewModel _pppSettingViewModel;
        public PowerPackProSettingViewModel pppSettingViewModel
        {

            get { return _pppSettingViewModel; }
            protected set
            {
                if (Equals(_pppSettingViewModel, value))
                {
                    return;

                }
                _pppSettingViewModel = value;
                RaisePropertyChanged(() => pppSettingViewModel);

            }

        }

        protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            // The tab shares the page's RTU device and parameter, and the stored reference is what
            // ShowInitialViewModels navigates to.
            pppSettingViewModel = new PowerPackProSettingViewModel(rtuDevice, param);
            DevicePageItems.Add(pppSettingViewModel);
            return true;
        }

        protected virtual void CreateSystem(ModbusRtuDevice master, DevicePageParameter param)
        {

        }



        protected override async Task ShowInitialViewModels()
        {
            await base.ShowInitialViewModels();
            
            // The base runs first; this navigation depends on CreateSubViewModels having already
            // set pppSettingViewModel.
            await _navigationService.Navigate(pppSettingViewModel);
        }
    }
}
