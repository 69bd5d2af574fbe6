/*
 * Gives SP device tab pages two typed views of the inherited Modbus master: a direct cast to
 * SfcbootModbusRtuMaster, and an as-cast to SpXXXModbusRtuMaster that yields null for other
 * masters.
 */
using torsaTix.Modbus;
using torsaTix.Modbus.SubFuncCode;
using torsaTix.Model;

namespace torsaTix.Core.ViewModels.SP7X9X4X
{
    public abstract class SpDeviceTabViewModel : ModbusDeviceTabViewModel
    {
        protected SpXXXModbusRtuMaster SpModbusRtuSfcMaster => ModbusRtuSfcMaster as SpXXXModbusRtuMaster;
        /// <summary>
        /// The direct cast throws InvalidCastException when the master is of another type.
        /// </summary>
        protected SfcbootModbusRtuMaster ModbusRtuSfcMaster => (SfcbootModbusRtuMaster) ModbusRtuMaster;

        public SpDeviceTabViewModel(ModbusRtuMaster rtuMaster, DevicePageParameter param) : base(rtuMaster, param)
        {
        }

        public SpDeviceTabViewModel(string name, ModbusRtuDevice modbusDevice, ProductId id) : base(name, modbusDevice,
            id)
        {
        }
    }
}
