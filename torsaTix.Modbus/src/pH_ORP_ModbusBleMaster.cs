/*
 * Passes the stream, slave address and MAC unchanged to SP700ModbusRtuMaster and adds no behavior
 * of its own.
 */
using torsaTix.Model;


namespace torsaTix.Modbus
{
    public class pH_ORP_ModbusBleMaster : SP700ModbusRtuMaster
    {
        public pH_ORP_ModbusBleMaster(global::Modbus.IO.IStreamResource streamResource, byte slaveAddress, string mac)
            : base(streamResource, slaveAddress, mac)
        {
        }

    }
}
