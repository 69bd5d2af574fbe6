/*
 * Supplies the ProbeModbusMaster subtype that ModbusRtuDevice creates for the PuReagent_0x10101010
 * and MA_485DB product ids. It adds no state of its own and relies on the base class for the
 * transport, slave address and MAC.
 */
using System;
using Modbus.IO;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    public class MADBModbusRtuMaster : ProbeModbusMaster
    {
        /// <summary>
        /// Forwards every argument unchanged to ProbeModbusMaster and initialises nothing else.
        /// </summary>
        public MADBModbusRtuMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac) : base(id, streamResource, slaveAddress, mac)
        {
        }

        public override ushort GetCalCmdReg()
        {
            throw new NotImplementedException();
        }

        public override ushort GetConcentrationReg()
        {
            throw new NotImplementedException();
        }

        public override ushort GetReadingLength()
        {
            throw new NotImplementedException();
        }

        public override ushort GetReadingReg()
        {
            throw new NotImplementedException();
        }

        public override ushort GetResultReg()
        {
            throw new NotImplementedException();
        }

        public override ushort GetSlopeCalCommand(string param = null)
        {
            throw new NotImplementedException();
        }
    }
}
