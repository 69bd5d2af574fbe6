// Replaces NModbus4's Modbus.Data.IModbusMessageDataCollection: the data part of a message as sent on the wire.
namespace Modbus.Data
{
    public interface IModbusMessageDataCollection
    {
        byte[] NetworkBytes { get; }
        byte ByteCount { get; }
    }
}
