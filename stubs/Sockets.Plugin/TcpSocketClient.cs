// Replaces Sockets.Plugin (TcpSocketClient, SocketException): a TCP client on System.Net.Sockets.TcpClient.
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Sockets.Plugin.Abstractions
{
    public class SocketException : System.Exception
    {
        public SocketException(System.Exception inner) : base(inner.Message, inner) { }
    }
}

namespace Sockets.Plugin
{
    public class TcpSocketClient : System.IDisposable
    {
        private System.Net.Sockets.TcpClient _client;
        private Stream _stream;

        public Stream ReadStream => _stream;
        public Stream WriteStream => _stream;

        /// <summary>
        /// The secure flag is ignored, so the stream stays plain TCP; Sockets.Plugin wraps it in an
        /// SSL stream when secure is true.
        /// </summary>
        public async Task ConnectAsync(string address, int port, bool secure = false, CancellationToken cancellationToken = default)
        {
            _client?.Dispose();
            _client = new System.Net.Sockets.TcpClient();
            try
            {
                await _client.ConnectAsync(address, port, cancellationToken);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new Abstractions.SocketException(ex);
            }
            _stream = _client.GetStream();
        }

        public Task DisconnectAsync()
        {
            _stream?.Dispose();
            _client?.Dispose();
            _stream = null;
            _client = null;
            return Task.CompletedTask;
        }

        public void Dispose() => DisconnectAsync();
    }
}
