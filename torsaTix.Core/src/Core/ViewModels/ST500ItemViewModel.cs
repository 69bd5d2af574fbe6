/*
 * Item view model for a probe. It hands its arguments to ProbeItemViewModel, and when the system's
 * product id passes IsST590 it replaces the product name with the ST590 resource string.
 */
using MvvmCross;
using MvvmCross.ViewModels;

using torsaTix.Model;
using torsaTix.Modbus;
using Xamarin.Forms;

namespace torsaTix.Core.ViewModels
{
    [Preserve(AllMembers = true)]
    public class ST500ItemViewModel : ProbeItemViewModel
    {
        public ST500ItemViewModel(SystemParam system, ModbusRtuDevice modbusRtuDevice, bool boot = false)
            : base(system, modbusRtuDevice, boot)
        {
            if (system.ProductId.IsST590())
            {
                ProductName = Resources.Resources.ST500ItemViewModel_ST590ProductName;
            }
        }
    }
}
