/*
 * Wraps one TcpSocketClient connection to a fixed address and port, with a retrying connect, a
 * write-then-read exchange of a known reply length, and a disconnect. WriteReadAsync uses the
 * client's write and read streams once ConnectAsync has connected, and bounds each read with
 * TimeoutAfter. IsConnected is only a flag set by ConnectAsync and cleared by Disconnect.
 */
using Sockets.Plugin;
using Sockets.Plugin.Abstractions;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace torsaTix.Tcp
{
    /// <summary>
    /// TCP套接字
    /// </summary>
    public class TcpSocket
    {
        private TcpSocketClient _client;

        private string _address;

        private int _port;

        /// <summary>
        /// 声明TCP服务
        /// </summary>
        /// <param name="address">IP地址</param>
        /// <param name="port">端口号</param>
        public TcpSocket(string address, int port = 8899)
        {
            _address = address;
            _port = port;

            try
            {
                _client = new TcpSocketClient();
                // Splits a dotted IPv4 string into octets; a non-numeric part, a value above 255
                // or fewer than four parts throws here and is swallowed below, leaving Guid as
                // Guid.Empty.
                var bytes = address.Split('.').Select(ip => byte.Parse(ip)).ToArray();
                this.Guid = new Guid(bytes[0], (short)bytes[1], (short)bytes[2], bytes[3], 0, 0, 0, 0, 0, 0, 0);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// 唯一标识
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// 是否已连接
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// 异步连接到服务
        /// </summary>
        /// <param name="token">取消令牌</param>
        public async Task<bool> ConnectAsync(CancellationToken token)
        {
            var successful = false;
            var currentTime = 0;

            // Each pass waits one second and then allows two seconds to connect; any failure
            // disconnects and counts an attempt, and the loop ends on the first success or after
            // 20 failures, giving true or false respectively.
            do
            {
                try
                {
                    await Task.Delay(1000);

                    //创建超时定时器
                    await _client.ConnectAsync(_address, _port, false, token).TimeoutAfter(2000);

                    IsConnected = true;
                    successful = false;
                }
                catch (SocketException ex)
                {
                    Debug.WriteLine(ex.StackTrace);

                    await _client.DisconnectAsync();
                    successful = true;
                    currentTime++;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.StackTrace);

                    await _client.DisconnectAsync();
                    successful = true;
                    currentTime++;
                }
            }
            while (successful && currentTime < 20);

            return currentTime < 20;
        }

        /// <summary>
        /// 向指定主机发送写请求
        /// </summary>
        /// <param name="data">请求数据</param>
        /// <param name="responseLength">响应长度</param>
        /// <param name="token">取消令牌</param>
        public async Task<byte[]> WriteReadAsync(byte[] data, int responseLength, CancellationToken token)
        {
            byte[] results = null;

            if (data != null)
            {
                try
                {
                    await _client.WriteStream.WriteAsync(data, 0, data.Length, token);
                }
                catch (System.IO.IOException)
                {
                    throw;
                }
            }

            var length = 0;
            var header = 0;
            byte[] exceptionFrame = null;

            // For a reply longer than five bytes to a request of at least two bytes, a five-byte
            // head is read first, and if its second byte equals the request's second byte with bit
            // 0x80 set, that short frame is returned alone.
            if (data != null && data.Length > 1 && responseLength > 5)
            {
                header = 5;
                exceptionFrame = new byte[header];
                while (length < header)
                {
                    var probeLength = await _client.ReadStream.ReadAsync(exceptionFrame, length, header - length, token).TimeoutAfter(4000);
                    // 0 means the peer closed the connection before the whole reply arrived.
                    if (probeLength == 0) throw new System.IO.IOException();
                    length += probeLength;
                }
                if (exceptionFrame[1] == (data[1] | 0x80))
                {
                    return exceptionFrame;
                }
            }


            // The rest goes into buffer at offset length - header, e.g. responseLength 9 after a
            // five-byte head fills a four-byte buffer from offset 0; head and buffer are then
            // joined into nine bytes.
            var buffer = new byte[responseLength - header];
            while (length < responseLength)
            {
                var temp = length;

                // Each read may return fewer bytes than asked, so the loop continues until
                // responseLength bytes in total have arrived; a read of 0 means the peer closed.
                var realLength = await _client.ReadStream.ReadAsync(buffer, length - header, responseLength - length, token).TimeoutAfter(4000);
                if (realLength == 0) throw new System.IO.IOException();
                length = temp + realLength;
            }

            if (header == 0) return buffer;

            results = new byte[responseLength];
            Array.Copy(exceptionFrame, results, header);
            Array.Copy(buffer, 0, results, header, responseLength - header);

            return results;
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public Task Disconnect()
        {
            // The flag is cleared before the client disconnects, so it reads false even if that
            // call fails.
            IsConnected = false;
            return _client.DisconnectAsync();
        }
    }
}
