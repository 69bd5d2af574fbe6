/*
 * A device-list item with no product name or unit text that tells the base class to open
 * PowerPackProPageViewModel for this device.
 */
using System;
using torsaTix.Core.ViewModels;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.Shared {
    public class PowerPackProItemViewModel : DeviceItemViewModel {
        public PowerPackProItemViewModel(SystemParam system, ModbusRtuDevice modbusRtuDevice, bool isBootMode = true)
            : base(system, modbusRtuDevice, isBootMode) {
            ProductName = string.Empty;
            Unit = string.Empty;
        }
        protected override Type GetViewModelType() => typeof(PowerPackProPageViewModel);
    }
}
