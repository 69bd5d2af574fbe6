// Replaces NModbus4's Modbus.SlaveException: an exception reply (function code | 0x80) from a slave.
using System;

namespace Modbus
{
    public class SlaveException : Exception
    {
        public SlaveException(byte slaveAddress, byte functionCode, byte slaveExceptionCode)
            : base($"Slave {slaveAddress} answered function 0x{functionCode:X2} with exception code {slaveExceptionCode}")
        {
            SlaveAddress = slaveAddress;
            FunctionCode = functionCode;
            SlaveExceptionCode = slaveExceptionCode;
        }

        public byte SlaveAddress { get; }
        public byte FunctionCode { get; }
        public byte SlaveExceptionCode { get; }
    }
}
