/*
 * Exposes a SerialPort as a Modbus RTU device through a ModbusRtuSerialAdapter, with a fixed name
 * and Guid. Baud is static, so one value is shared by every instance. Disconnecting closes the
 * port once the base class has no masters left. Slave-address requests are retried because a null
 * status means the request failed.
 */
using Modbus.IO;
using System;
using System.Threading.Tasks;
using torsaTix.Rn4020;
using torsaTix.Modbus;

namespace torsaTix.Rn4020
{
    public class SerialModbusRtuDevice : ModbusRtuDevice
    {
        public static int Baud { get; set; } = 9600;
        private SerialPort _serialPort;
        public override string Name { get; }
        public override string Address { get; }
        public override Guid Guid { get; }

        public SerialModbusRtuDevice(bool rn4020, SerialPort port, string name, Guid guid, bool isMC17 = false, int parity = 2, int baud = 9600)
            : base(new ModbusRtuSerialAdapter(rn4020, port, isMC17))
        {

            _serialPort = port;
            this.Name = name;
            this.Guid = guid;
            // Passing 9600 leaves the static Baud unchanged, so a non-default value set by an
            // earlier instance stays in place.
            if (baud != 9600)
            {
                Baud = baud;
            }
        }

        public override async Task DisconnectAsyc(byte address, bool disconnectDevice = true)
        {
            await base.DisconnectAsyc(address, true);
            // The port is closed only after the base disconnect leaves ModbusMasters empty, so a
            // port shared by other masters stays open.
            if (ModbusMasters.Count == 0 && _serialPort != null && _serialPort.IsOpen)
            {
                _serialPort.Close();
            }
        }

        public async override Task<SlaveStatus> RequestSalveAddressAsync(ModbusRtuMaster master)
        {
            int retry = 0;
            // There are at most three attempts with a 1000 ms wait after each null, including the
            // last, so three failures take about three seconds and then return null.
            while (retry < 3)
            {
                var status = await master.RequestSalveAddressAsync();
                if (status == null)
                {
                    retry++;
                }
                else
                {
                    return status;
                }
                await Task.Delay(1000);
            }
            return null;
        }
    }
}
