/*
 * Builds a device page with one settings view model made from the Modbus RTU device and page
 * parameters: it is stored, added to the page items, and navigated to once the base page has shown
 * its initial views, so ShowInitialViewModels relies on CreateSubViewModels having stored it.
 */
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using torsaTix.Model;
using torsaTix.Core.Services;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels
{
	[Preserve(AllMembers = true)]
	public class BleBoxPageViewModel : DevicePageViewModel
	{
		private BleBoxSettingViewModel _bleBoxSettingViewModel;

		public BleBoxPageViewModel(IMvxNavigationService service) : base(service)
		{
		}

		public BleBoxSettingViewModel pppSettingViewModel
		{
			get { return _bleBoxSettingViewModel; }
			protected set
			{
				// Skips storing and change notification when the same instance is assigned again.
				if (Equals(_bleBoxSettingViewModel, value))
					return;
				_bleBoxSettingViewModel = value;
				RaisePropertyChanged(() => pppSettingViewModel);
			}
		}

		protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
		{
            pppSettingViewModel = new BleBoxSettingViewModel(rtuDevice, param);
            DevicePageItems.Add(pppSettingViewModel);
			return true;
		}

		protected virtual void CreateSystem(ModbusRtuDevice master, DevicePageParameter param)
		{
		}

		protected override async Task ShowInitialViewModels()
		{
			await base.ShowInitialViewModels();

			await _navigationService.Navigate(pppSettingViewModel);
		}
	}
}
