// Replaces the NModbus4 fork's Modbus.IO.IStreamResource: a byte link that writes a request knowing the reply length.
using System;
using System.Threading.Tasks;

namespace Modbus.IO
{
    public interface IStreamResource : IDisposable
    {
        int InfiniteTimeout { get; }
        int ReadTimeout { get; set; }
        int WriteTimeout { get; set; }
        bool Simulator { get; set; }
        bool IsUseMC17Adapter { get; set; }

        void DiscardInBuffer();
        int Read(byte[] buffer, int offset, int count);
        Task WriteAsync(byte[] buffer, int offset, int count, int responseLength);
        Task<byte[]> WriteReadAsync(byte[] buffer, int responseLength = 0, byte skip = 0);
        Task<byte[]> WriteReadAsyncNoCheckEnding(byte[] buffer, int responseLength = 0, byte skip = 0);
    }
}
