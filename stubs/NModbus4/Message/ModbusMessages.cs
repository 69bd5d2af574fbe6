// Replaces NModbus4's Modbus.Message message contracts and bases (IModbusMessage, IModbusRequest,
// AbstractModbusMessage, AbstractModbusMessageWithData<T>) used for the vendor sub-function frames.
using System.Collections.Generic;
using Modbus.Data;

namespace Modbus.Message
{
    public interface IModbusMessage
    {
        byte SlaveAddress { get; set; }
        byte FunctionCode { get; set; }
        /// <summary>Function code, then the sub-function code (high byte first) when set, then the data.</summary>
        byte[] ProtocolDataUnit { get; }
        /// <summary>Fills the message from a received frame (address first, CRC last).</summary>
        void Initialize(byte[] frame);
    }

    public interface IModbusRequest : IModbusMessage
    {
        void ValidateResponse(IModbusMessage response);
    }

    public class ModbusMessageImpl
    {
        public ushort? SubFunctionCode { get; set; }
        public IModbusMessageDataCollection Data { get; set; }
    }

    public abstract class AbstractModbusMessage : IModbusMessage
    {
        protected AbstractModbusMessage() { }

        protected AbstractModbusMessage(byte slaveAddress, byte functionCode)
        {
            SlaveAddress = slaveAddress;
            FunctionCode = functionCode;
        }

        protected ModbusMessageImpl MessageImpl { get; } = new ModbusMessageImpl();

        public byte SlaveAddress { get; set; }
        public byte FunctionCode { get; set; }

        public abstract int MinimumFrameSize { get; }

        public byte[] ProtocolDataUnit
        {
            get
            {
                var pdu = new List<byte> { FunctionCode };
                if (MessageImpl.SubFunctionCode is ushort sfc)
                {
                    pdu.Add((byte)(sfc >> 8));
                    pdu.Add((byte)sfc);
                }
                if (MessageImpl.Data?.NetworkBytes != null)
                    pdu.AddRange(MessageImpl.Data.NetworkBytes);
                return pdu.ToArray();
            }
        }

        public void Initialize(byte[] frame)
        {
            // Accepts any frame length here, so a frame that is too short just leaves the address
            // or function code as it was. NModbus4 throws a FormatException for frames shorter
            // than MinimumFrameSize.
            if (frame.Length > 0) SlaveAddress = frame[0];
            if (frame.Length > 1) FunctionCode = frame[1];
            InitializeUnique(frame);
        }

        protected abstract void InitializeUnique(byte[] frame);
    }

    public abstract class AbstractModbusMessageWithData<TData> : AbstractModbusMessage where TData : IModbusMessageDataCollection
    {
        protected AbstractModbusMessageWithData() { }

        protected AbstractModbusMessageWithData(byte slaveAddress, byte functionCode) : base(slaveAddress, functionCode) { }

        public TData Data
        {
            get => (TData)MessageImpl.Data;
            set => MessageImpl.Data = value;
        }
    }
}
