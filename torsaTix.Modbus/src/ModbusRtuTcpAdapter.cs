/*
 * Carries Modbus RTU frames over a TcpSocket. Each call writes the whole request and awaits a
 * reply of the expected length under a 4-second cancellation, logging both directions in hex. The
 * reply goes into the inherited Response buffer, and socket, timeout and cancellation failures
 * surface as TaskCanceledException.
 */
using System;
using torsaTix.Tcp;
using torsaTix.Model;
using System.Threading;
using System.Threading.Tasks;

namespace torsaTix.Modbus
{
    public class ModbusRtuTcpAdapter : ModbusStreamAdapter
    {
        private TcpSocket _tcpSocket;

        public ModbusRtuTcpAdapter(TcpSocket bleCharacteristic )
        {
            _tcpSocket = bleCharacteristic;
        }

        /// <summary>
        /// ReadIndex is left at responseLength, marking the reply as consumed; the base WriteAsync
        /// sets it back to 0 after this returns so Read can serve the bytes.
        /// </summary>
        override public async System.Threading.Tasks.Task<byte[]> WriteReadAsync(byte[] data, int responseLength, byte skip = 0)
        {
            CancellationTokenSource cts = new CancellationTokenSource(4 * 1000);

            if (data != null)
                LogUtil.Info("To Tcp: " + BitConverter.ToString(data));

            try
            {
                Response = await _tcpSocket.WriteReadAsync(data, responseLength, cts.Token);

                LogUtil.Info(string.Format("From Tcp: {0}: {1}", Response.Length, BitConverter.ToString(Response)));
                ReadIndex = responseLength;

                return Response;
            }
            catch (Exception e) when (e is System.IO.IOException || e is TimeoutException || e is OperationCanceledException)
            {
                // I/O failures and read timeouts are turned into TaskCanceledException, which callers
                // treat as a timeout.
                throw new TaskCanceledException();
            }
        }

        /// <summary>
        /// Performs the same exchange as WriteReadAsync; the PowerPackPro4 master calls this one
        /// for its raw commands.
        /// </summary>
        public override async Task<byte[]> WriteReadAsyncNoCheckEnding(byte[] buffer, int responseLength, byte skip = 0)
        {
            CancellationTokenSource cts = new CancellationTokenSource(4 * 1000);

            if (buffer != null)
                LogUtil.Info("To Tcp: " + BitConverter.ToString(buffer));

            try
            {
                Response = await _tcpSocket.WriteReadAsync(buffer, responseLength, cts.Token);

                LogUtil.Info(string.Format("From Tcp: {0}: {1}", Response.Length, BitConverter.ToString(Response)));
                ReadIndex = responseLength;

                return Response;
            }
            catch (Exception e) when (e is System.IO.IOException || e is TimeoutException || e is OperationCanceledException)
            {
                throw new TaskCanceledException();
            }
        }
    }
}
