// Replaces the NModbus4 fork's Modbus.IO.ModbusTransport and ModbusRtuTransport: RTU framing with CRC-16 over an IStreamResource.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Modbus.Message;
using Modbus.Utility;

namespace Modbus.IO
{
    public abstract class ModbusTransport : IDisposable
    {
        protected ModbusTransport(IStreamResource streamResource)
        {
            StreamResource = streamResource;
        }

        public IStreamResource StreamResource { get; }

        /// <summary>Sends any message and reads a reply of responseLength bytes; the reply is not checked here,
        /// the request's ValidateResponse decides.</summary>
        public async Task<T> UnicastMessage<T>(IModbusMessage message, int responseLength) where T : IModbusMessage, new()
        {
            byte[] frame = await Exchange(message.SlaveAddress, message.ProtocolDataUnit, responseLength, false);
            var response = new T();
            response.Initialize(frame);
            (message as IModbusRequest)?.ValidateResponse(response);
            return response;
        }

        /// <summary>Writes one request PDU to a slave and returns the raw reply frame; check verifies length,
        /// address, function code and CRC.</summary>
        internal abstract Task<byte[]> Exchange(byte slaveAddress, byte[] pdu, int responseLength, bool check);

        public void Dispose() => StreamResource?.Dispose();
    }

    public class ModbusRtuTransport : ModbusTransport
    {
        public ModbusRtuTransport(IStreamResource streamResource) : base(streamResource) { }

        readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);

        /// <summary>One request and its reply at a time: a heartbeat and a user's write share the link.</summary>
        internal override async Task<byte[]> Exchange(byte slaveAddress, byte[] pdu, int responseLength, bool check)
        {
            await _gate.WaitAsync();
            try { return await ExchangeOne(slaveAddress, pdu, responseLength, check); }
            finally { _gate.Release(); }
        }

        async Task<byte[]> ExchangeOne(byte slaveAddress, byte[] pdu, int responseLength, bool check)
        {
            byte[] frame = new byte[pdu.Length + 3];
            frame[0] = slaveAddress;
            Array.Copy(pdu, 0, frame, 1, pdu.Length);
            Array.Copy(ModbusUtility.CalculateCrc(frame.AsSpan(0, pdu.Length + 1).ToArray()), 0, frame, pdu.Length + 1, 2);

            StreamResource.DiscardInBuffer();
            await StreamResource.WriteAsync(frame, 0, frame.Length, responseLength);

            byte[] reply = new byte[responseLength];
            int got = 0;
            while (got < responseLength)
            {
                int want = responseLength - got;
                int n = StreamResource.Read(reply, got, want);
                if (n <= 0) break;
                got += n;
                if (n < want) break; // the stream holds no more of this reply
            }
            if (got == 0) throw new TaskCanceledException();
            if (got < responseLength) Array.Resize(ref reply, got);

            if (got >= 3 && reply[1] == (pdu[0] | 0x80))
                throw new SlaveException(reply[0], pdu[0], reply[2]);

            if (check)
            {
                if (got < responseLength)
                    throw new IOException($"Reply of {got} bytes, {responseLength} expected");
                byte[] crc = ModbusUtility.CalculateCrc(reply.AsSpan(0, got - 2).ToArray());
                if (crc[0] != reply[got - 2] || crc[1] != reply[got - 1])
                    throw new IOException("Reply CRC check failed");
                if (reply[0] != slaveAddress || reply[1] != pdu[0])
                    throw new IOException($"Reply from slave {reply[0]} function {reply[1]} does not match the request");
            }
            return reply;
        }
    }
}
