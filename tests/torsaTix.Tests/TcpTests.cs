/*
 * Checks TcpSocket against a loopback TcpListener that plays the device: a reply split across two
 * writes, an exception reply, a peer that closes mid-reply, and a port where nothing listens. In
 * each exchange the client's WriteReadAsync sends an 8-byte frame and asks for 9 reply bytes,
 * while a background task serves the matching replies in order.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using torsaTix.Tcp;
using Xunit;

namespace torsaTix.Tests
{
    public class TcpTests
    {
        [Fact]
        public async Task TcpSocket_WritesFrameAndReadsReply()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint
            // when the client connects.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var serving = Task.Run(async () =>
            {
                using var peer = await listener.AcceptTcpClientAsync();
                var s = peer.GetStream();
                // Eight bytes is the frame length, so each ReadExactlyAsync waits for one whole
                // request before replying.
                var request = new byte[8];
                await s.ReadExactlyAsync(request);
                // Normal reply in two pieces, then an exception reply to the second request.
                await s.WriteAsync(new byte[] { 0x0A, 0x03, 0x04, 0x00 });
                // The pause splits the nine-byte reply across separate reads, so the client must
                // join the pieces.
                await Task.Delay(50);
                await s.WriteAsync(new byte[] { 0x01, 0x00, 0x02, 0xAA, 0xBB });
                await s.ReadExactlyAsync(request);
                await s.WriteAsync(new byte[] { 0x0A, 0x83, 0x02, 0xC1, 0x31 });
            });
            var socket = await TestRig.Socket(((IPEndPoint)listener.LocalEndpoint).Port);
            var frame = new byte[] { 0x0A, 0x03, 0x00, 0x00, 0x00, 0x02, 0xC4, 0xB0 };

            Assert.Equal(new byte[] { 0x0A, 0x03, 0x04, 0x00, 0x01, 0x00, 0x02, 0xAA, 0xBB }, await socket.WriteReadAsync(frame, 9, CancellationToken.None));
            // Although 9 bytes are still requested, only the 5-byte exception reply comes back.
            Assert.Equal(new byte[] { 0x0A, 0x83, 0x02, 0xC1, 0x31 }, await socket.WriteReadAsync(frame, 9, CancellationToken.None));
            await serving;
            await socket.Disconnect();
            listener.Stop();
        }

        [Fact]
        public async Task TcpSocket_PeerClosingMidReplyFailsTheRead()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var serving = Task.Run(async () =>
            {
                using var peer = await listener.AcceptTcpClientAsync();
                var s = peer.GetStream();
                await s.ReadExactlyAsync(new byte[8]);
                // Only 6 of the 9 bytes are sent before disposing peer closes the connection.
                await s.WriteAsync(new byte[] { 0x0A, 0x03, 0x04, 0x00, 0x01, 0x00 });
            });
            var socket = await TestRig.Socket(((IPEndPoint)listener.LocalEndpoint).Port);
            var frame = new byte[] { 0x0A, 0x03, 0x00, 0x00, 0x00, 0x02, 0xC4, 0xB0 };

            // WaitAsync caps the wait at ten seconds, so a read that never ends fails the test
            // with a timeout instead of hanging.
            await Assert.ThrowsAsync<System.IO.IOException>(() => Task.Run(() => socket.WriteReadAsync(frame, 9, CancellationToken.None)).WaitAsync(System.TimeSpan.FromSeconds(10)));
            await serving;
            // The connection is already closed, so a later call fails the same way.
            await Assert.ThrowsAsync<System.IO.IOException>(() => Task.Run(() => socket.WriteReadAsync(frame, 9, CancellationToken.None)).WaitAsync(System.TimeSpan.FromSeconds(10)));
            await socket.Disconnect();
            listener.Stop();
        }

        [Fact]
        public async Task TcpSocket_RefusedConnectionGivesUpAfterRetries()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener leaves a known port with nothing listening on it.
            listener.Stop();
            var socket = new TcpSocket("127.0.0.1", port);
            // A failed connect is reported as false rather than thrown.
            Assert.False(await socket.ConnectAsync(CancellationToken.None));
            Assert.False(socket.IsConnected);
        }
    }
}
