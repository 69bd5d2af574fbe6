/*
 * Abstract base for SP-series device pages. Building sub-view models means creating the system
 * view model through the virtual CreateSystemViewModel. Subclasses can override that step to swap
 * in a different system view model, and the step always reports success.
 */
#region Using Directives

using MvvmCross;
using MvvmCross.Logging;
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
    public abstract class SPxxxDevicePageViewModel : DevicePageViewModel
    {
        public SPxxxDevicePageViewModel(IMvxNavigationService service) : base(service)
        {
        }

        protected virtual void CreateSystemViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            // The view model receives this page's SystemParam and the page itself.
            System = new SystemXFViewModel(rtuDevice, param, SystemParam, this);
        }

        protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            CreateSystemViewModel(rtuDevice, param);
            return true;
        }
    }
}
