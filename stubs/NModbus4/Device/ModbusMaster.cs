// Replaces the NModbus4 fork's Modbus.Device.ModbusMaster: async holding-register read (FC 3) and writes (FC 6, FC 16).
using System.IO;
using System.Threading.Tasks;
using Modbus.IO;

namespace Modbus.Device
{
    public abstract class ModbusMaster
    {
        protected ModbusMaster(ModbusTransport transport, string mac)
        {
            Transport = transport;
            Mac = mac;
        }

        public ModbusTransport Transport { get; }

        protected string Mac { get; }

        public Task<ushort[]> ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
            => ReadHoldingRegistersAsync(slaveAddress, startAddress, numberOfPoints);

        /// <summary>
        /// numberOfPoints is not range-checked in this stub; NModbus4 throws ArgumentException when
        /// it is outside 1 to 125, whereas here 0 sends a zero-count request expecting a 5-byte
        /// reply.
        /// </summary>
        public async Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] reply = await Transport.Exchange(slaveAddress,
                new byte[] { 3, (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints },
                5 + 2 * numberOfPoints, true);
            if (reply[2] != 2 * numberOfPoints)
                throw new IOException($"Reply holds {reply[2]} bytes, {2 * numberOfPoints} expected");
            var registers = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
                registers[i] = (ushort)((reply[3 + 2 * i] << 8) | reply[4 + 2 * i]);
            return registers;
        }

        public Task WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
            => Transport.Exchange(slaveAddress,
                new byte[] { 6, (byte)(registerAddress >> 8), (byte)registerAddress, (byte)(value >> 8), (byte)value }, 8, true);

        public Task WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            var pdu = new byte[6 + 2 * data.Length];
            pdu[0] = 16;
            pdu[1] = (byte)(startAddress >> 8);
            pdu[2] = (byte)startAddress;
            pdu[3] = (byte)(data.Length >> 8);
            pdu[4] = (byte)data.Length;
            pdu[5] = (byte)(2 * data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                pdu[6 + 2 * i] = (byte)(data[i] >> 8);
                pdu[7 + 2 * i] = (byte)data[i];
            }
            return Transport.Exchange(slaveAddress, pdu, 8, true);
        }
    }
}
