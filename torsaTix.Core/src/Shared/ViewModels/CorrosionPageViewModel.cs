/*
 * A page view model for corrosion probes that builds its tabs from the device page parameter and
 * then shows them. The master-based CreateSubViewModels adds nothing in boot mode. Otherwise a
 * beacon gets only the reading tab, while a connected probe gets probe settings, reading and
 * corrosion settings, plus a datalog for ProbeCR. The device-based overload adds a system tab only
 * for the listed product cases. ShowInitialViewModels navigates to whichever tabs exist: base ones
 * first, then probe settings, reading, settings, datalog and system.
 */
using MvvmCross;
using MvvmCross.Navigation;
using System.Threading.Tasks;
using torsaTix.Core;
using torsaTix.Core.ViewModels;
using torsaTix.Core.ViewModels.Probe;
using torsaTix.Core.ViewModels.SP910;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Shared.Message;
using torsaTix.Shared.ViewModels.Level;

namespace torsaTix.Shared.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class CorrosionPageViewModel : DevicePageViewModel
	{
		ProbeSettingViewModel probeSetting;

		public ProbeSettingViewModel ProbeSetting
		{
			get => probeSetting;
			set
			{
				// Skips the change notification when the same value is assigned again; the other
				// tab properties follow the same pattern.
				if (Equals(probeSetting, value))
					return;

				probeSetting = value;
				RaisePropertyChanged(() => ProbeSetting);
			}
		}

		CorrosionSettingViewModel setting;

		public CorrosionSettingViewModel Setting
		{
			get => setting;
			set
			{
				if (Equals(setting, value))
					return;

				setting = value;
				RaisePropertyChanged(() => Setting);
			}
		}

		CorrosionReadingViewModel reading;

		public CorrosionReadingViewModel Reading
		{
			get => reading;
			set
			{
				if (Equals(reading, value))
					return;

				reading = value;
				RaisePropertyChanged(() => Reading);
			}
		}

		CorrosionDatalogViewModel datalog;

		public CorrosionDatalogViewModel Datalog
		{
			get => datalog;
			protected set
			{
				if (Equals(datalog, value))
					return;

				datalog = value;
				RaisePropertyChanged(() => Datalog);
			}
		}

		public CorrosionPageViewModel(IMvxNavigationService service) : base(service)
        {
        }

        protected override bool CreateSubViewModels(ModbusRtuMaster rtuMaster, DevicePageParameter param)
        {
            base.CreateSubViewModels(rtuMaster, param);
            if (!param.IsBoot)
            {
				if (!param.IsBeacon)
				{
					ProbeSetting = new ProbeSettingViewModel(rtuMaster, param);
					DevicePageItems.Add(ProbeSetting);
				}
				// The as cast hands the reading and settings tabs null, instead of throwing, when
				// the master is not a ProbeModbusMaster.
				Reading = new CorrosionReadingViewModel(rtuMaster as ProbeModbusMaster, param);
                DevicePageItems.Add(Reading);
                if (!param.IsBeacon)
                {
					Setting = new CorrosionSettingViewModel(rtuMaster as ProbeModbusMaster, param);
					DevicePageItems.Add(Setting);
					if (ProductId == ProductId.ProbeCR)
					{
						Datalog = new CorrosionDatalogViewModel(rtuMaster, param);
						DevicePageItems.Add(Datalog);
					}
				}
			}
			return false;
        }

        protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            // Create Sytem tab
            if ((ProductId == ProductId.ProbeCR && param.IsBoot) || ProductId == ProductId.ProbePower || ProductId == ProductId.MaBleBox_500)
            {
                CreateSystemViewModel(rtuDevice, param);
                if (System != null)
                DevicePageItems.Add(System);
            }

            return true;
        }

        /// <summary>
        /// Because this is virtual, a derived page can build a different system tab; the caller
        /// adds it only if System ends up non-null.
        /// </summary>
        protected virtual void CreateSystemViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param)=>
            System = new SystemXFViewModel(rtuDevice, param, SystemParam, this);

        protected override async Task ShowInitialViewModels()
        {
            await base.ShowInitialViewModels();
            if (ProbeSetting != null)
                await _navigationService.Navigate(ProbeSetting);
            if (Reading != null)
                await _navigationService.Navigate(Reading);
			if (Setting != null)
				await _navigationService.Navigate(Setting);
			if (Datalog != null)
                await _navigationService.Navigate(Datalog);
            if (System != null)
                await _navigationService.Navigate(System);
        }
	}
}
