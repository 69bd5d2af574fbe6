/*
 * Builds the device page for this model family. CreateSubViewModels lets the base create its
 * children, then adds System to the page items and, outside boot mode and for products other than
 * SP_204MA, creates and adds a datalog view model. ShowInitialViewModels then opens System first
 * and the datalog view second, if one was created.
 */
#region Using Directives

using System.Threading.Tasks;
using MvvmCross.Navigation;
using torsaTix.Core;
using torsaTix.Core.ViewModels;
using torsaTix.Core.ViewModels.SP910;
using torsaTix.Model;
using torsaTix.Modbus;

#endregion

namespace torsaTix.Shared.ViewModels.SP7X9X4X
{

    [MvvmCross.Preserve(AllMembers = true)]
    public class SP4xxPageViewModel : SPxxxDevicePageViewModel
    {
        public SP4xxPageViewModel(IMvxNavigationService service) : base(service)
        {
        }

        private Sp7X9XDatalogXFViewModel _datalogViewModel;
        public Sp7X9XDatalogXFViewModel DatalogViewModel
        {
            get => _datalogViewModel;
            protected set
            {
                // Returning early on an equal value avoids raising a change notification when
                // nothing changed.
                if (object.Equals(_datalogViewModel, value)) return;
                _datalogViewModel = value;
                this.RaisePropertyChanged(PropertyChangedEventArgsCache.DatalogViewModel);
            }
        }

        protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            base.CreateSubViewModels(rtuDevice, param);
            if (System != null)
            {
                this.DevicePageItems.Add(System);
            }

            // When this is skipped, DatalogViewModel stays null, which ShowInitialViewModels
            // checks before navigating.
            if (!param.IsBoot && ProductId != ProductId.SP_204MA)
            {
                DatalogViewModel = new Sp7X9XDatalogXFViewModel(rtuDevice, param, SystemParam);
                DevicePageItems.Add(DatalogViewModel);
            }
            // Returns true even when the base call returned false.
            return true;
        }

        protected override async Task ShowInitialViewModels()
        {
            await _navigationService.Navigate(System);
            if (DatalogViewModel != null)
            {
                await _navigationService.Navigate(DatalogViewModel);
            }
        }
    }
}
