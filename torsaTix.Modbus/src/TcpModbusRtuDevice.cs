/*
 * Exposes a TcpSocket as a Modbus RTU device by wrapping it in ModbusRtuTcpAdapter for the base
 * class, with a fixed name and address and the socket's Guid. Disconnecting runs the base shutdown
 * before closing the socket.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using torsaTix.Tcp;

namespace torsaTix.Modbus
{
    public class TcpModbusRtuDevice : ModbusRtuDevice
    {
        private readonly TcpSocket _tcpSocket;

        public TcpModbusRtuDevice(TcpSocket tcpSocket) : base(new ModbusRtuTcpAdapter(tcpSocket))
        {
            _tcpSocket = tcpSocket;
        }

        public override string Name => "WiFi";

        public override string Address => "10.10.100.254";

        public override Guid Guid => _tcpSocket.Guid;

        public override async Task DisconnectAsyc(byte address, bool disconnectDevice = true)
        {
            await base.DisconnectAsyc(address, disconnectDevice);
            await _tcpSocket.Disconnect();
        }

        public override async Task<SlaveStatus> RequestSalveAddressAsync(ModbusRtuMaster master)
        {
            try
            {
                var cts = new CancellationTokenSource(10000);
                // Only a TimeoutException is caught and turned into a null status; both the token
                // source and the wait use 10000 ms.
                return await master.RequestSalveAddressAsync().TimeoutAfter(10000, cts);
            }
            catch (TimeoutException)
            {
                return null;
            }
        }
    }
}
