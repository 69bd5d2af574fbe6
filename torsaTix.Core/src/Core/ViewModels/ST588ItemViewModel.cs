/*
 * Item view model for an ST588 device that adds nothing of its own, passing every constructor
 * argument straight to ProbeItemViewModel.
 */
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class ST588ItemViewModel : ProbeItemViewModel
    {
        public ST588ItemViewModel(SystemParam system, ModbusRtuDevice modbusRtuDevice, bool boot = false) : base(system, modbusRtuDevice, boot)
        {
            
        }

    }
}
