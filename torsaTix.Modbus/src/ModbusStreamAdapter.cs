/*
 * Adapts request/response transports to the NModbus IStreamResource interface. WriteAsync sends
 * one frame through the subclass's WriteReadAsync and buffers the whole reply. Read then hands
 * that reply out in the chunks the RTU transport asks for, advancing ReadIndex. DiscardInBuffer
 * clears the buffer, after which Read throws TaskCanceledException until the next write.
 */
using System;
using Acr.UserDialogs;
using Modbus.IO;
using torsaTix.Model;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Modbus;

namespace torsaTix.Modbus
{
    public abstract class ModbusStreamAdapter : IStreamResource
    {
        protected byte[] Response;
        protected int ReadIndex;

        public abstract Task<byte[]> WriteReadAsync(byte[] buffer, int responseLength, byte skip=0);
        public abstract Task<byte[]> WriteReadAsyncNoCheckEnding(byte[] buffer, int responseLength, byte skip=0);

        public bool IsRn4020 { get; set; }

        public bool IsConnectedWithRn4870 { get; set; }

        public bool IsUseMC17Adapter { get; set; }

        #region IStreamResource Implementation

        public void DiscardInBuffer()     
        {
            Response = null;
            ReadIndex = 0;
        }

        /// <summary>
        /// Example: with an 8-byte reply, Read with count 3 copies bytes 0..2, and a following Read
        /// with count 8 copies only the 5 left and returns 5; with nothing left it returns 0.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)     
        {
            if (Response != null)
            {
                if (Response.Length >= ReadIndex + count)
                {
                    Array.Copy(Response, ReadIndex, buffer, offset, count);
                    ReadIndex += count;
                    return count;
                }
                else if (Response.Length > ReadIndex && Response.Length < ReadIndex + count)
                {
                  
                    var datalen=Response.Length - ReadIndex;

                    Array.Copy(Response, ReadIndex, buffer, offset, datalen);
                 
                    return datalen;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                throw new TaskCanceledException();
            }
        }

        /// <summary>
        /// Copies the requested slice so the subclass sends exactly count bytes; responseLength
        /// tells it how many reply bytes to wait for.
        /// </summary>
        public async Task WriteAsync(byte[] buffer, int offset, int count, int responseLength)
        {
            byte[] dataFragment = new byte[count];
            Array.Copy(buffer, offset, dataFragment,0, count);
            Response = await WriteReadAsync(dataFragment, responseLength);
            ReadIndex = 0;
        }

        #endregion

        public void Dispose() {
        }

        #region IStreamResource Member

        public int InfiniteTimeout { get; }

        public int ReadTimeout  {get;set;}

        public int WriteTimeout {get;set;}

        public bool Simulator { get; set; }

        #endregion

        /// <summary>
        /// No-op hook for subclasses.
        /// </summary>
        public virtual void SetNoParity() { 
        }
    }
}
