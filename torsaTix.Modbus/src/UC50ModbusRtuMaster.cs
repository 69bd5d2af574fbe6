/*
 * Adds no behaviour to SpXXXModbusRtuMaster: the constructor passes its arguments on unchanged,
 * and the nested enum defines BTLE work-mode codes.
 */
namespace torsaTix.Modbus
{
    public class UC50ModbusRtuMaster : SpXXXModbusRtuMaster
    {
        public UC50ModbusRtuMaster(global::Modbus.IO.IStreamResource streamResource, byte slaveAddress, string mac)
            : base(streamResource, slaveAddress, mac)
        {
        }

        /// <summary>
        /// Each member has an explicit value from 0 to 3, so reordering the members leaves their
        /// numeric codes unchanged.
        /// </summary>
        public enum BTLE_WORK_MODE
        {
            BTLE_Stop = 0,
            BTLE_Perphral = 1,
            BTLE_Cetral = 2,
            BTLE_Observer = 3
        }
    }
}
