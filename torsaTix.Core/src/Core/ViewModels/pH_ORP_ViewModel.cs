/*
 * Device page for a pH/ORP probe with a single sub-page. CreateSubViewModels builds the reading
 * page from the device's Modbus master and lists it, and ShowInitialViewModels then navigates to
 * it, so it relies on the first method having run.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using torsaTix.Shared.ViewModels.SP7X9X4X;
using torsaTix.Modbus;
using torsaTix.Core.ViewModels.SP7X9X4X;
using MvvmCross.Navigation;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class pH_ORP_ViewModel : SPxxxDevicePageViewModel
    {
        private pH_ORP_ReadingViewModel ReadingField;
        public pH_ORP_ReadingViewModel Reading
        {
            get { return ReadingField; }
            protected set
            {
                if (Equals(ReadingField, value))
                    return;
                ReadingField = value;
                RaisePropertyChanged(() => Reading);
            }
        }

        public pH_ORP_ViewModel(IMvxNavigationService service) : base(service)
        {
        }

        protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            // The explicit cast throws if the master is some other type; a null device passes a
            // null master through, which the reading page's MeasureTask treats as nothing to
            // start.
            this.Reading = new pH_ORP_ReadingViewModel((pH_ORP_ModbusBleMaster)rtuDevice?.ModbusRtuMaster, param);
            this.DevicePageItems.Add(this.Reading);

            return true;
        }

        protected override async Task ShowInitialViewModels()
        {
            await _navigationService.Navigate(this.Reading);
        }
    }
}
