/*
 * Extends CSerial with async byte reads and several write modes. ReadBytes polls for waiting data
 * every 10 ms, grows its buffer to hold what has arrived, and can drop leading filler bytes. It
 * stops on the byte count, on idle time or on a caller's end check. Writes go either byte by byte,
 * with optional delays, or as one block, depending on two static flags shared by every port. The
 * WriteReadAsync overloads pair a write with a ReadBytes call.
 */
using System;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Rn4020
{
    public class SerialPort : CSerial
    {
        public async Task<byte> ReadByte()
        {
            // With a null end check and an int.MaxValue timeout, this waits until at least one
            // byte has arrived.
            var bytes = await ReadBytes(1, null, int.MaxValue, 0);
            return bytes[0];
        }

        public async Task<byte[]> ReadBytes(int count, Func<byte[], int, bool> checkEnd, int timeOut, byte skip)
        {
            var wait = 0;
            int read = 0;
            var bytes = new byte[count];
            // A count of 0 returns an empty array without touching the port.
            if (count == 0)
            {
                return bytes;
            }
            do
            {
                var read1 = ReadDataWaiting();
                if (read1 > 0)
                {
                    // The wait counter resets whenever data arrives, so timeOut limits idle time,
                    // not total time.
                    wait = 0;
                    if (read1 > 0)
                    {
                        // The buffer is replaced with one sized exactly to the bytes read so far,
                        // so after the first chunk its length equals read.
                        var dd = new byte[read1 + read];
                        Array.Copy(bytes, dd, read);
                        bytes = dd;
                    }
                    byte[] chunk = new byte[read1];

                    ReadBuff(ref chunk);//wait data into buffer
                    Array.Copy(chunk, 0, bytes, read, read1);
                    read += read1;
                }

                if (skip != 0)
                {
                    // Leading skip bytes are dropped and read shrinks with them: a chunk FF FF 01
                    // with skip FF leaves 01 and read 1. A skip of 0 turns this off.
                    while (bytes.Length >= 1 && bytes[0] == skip)
                    {
                        bytes = bytes.SubArray(1, bytes.Length - 1);
                        read--;
                    }
                }

                // For example, count 4 with timeOut 20 and no data leaves the loop after two 10 ms
                // delays with read 0.
                if (read >= count || wait >= timeOut)
                {
                    break;
                }

                await Task.Delay(10);
                wait += 10;
            } while (checkEnd == null || bytes.Length == 0 || !checkEnd(bytes, read));

            var bytes2 = bytes.SubArray(0, read);

            if (read == count)
            {
                return bytes;
            }
            return bytes2;
        }

        /// <summary>
        /// Leading skip bytes are removed one at a time through ReadByte, with no timeout. Then up
        /// to count-1 more bytes are read with the timeout. Here a skip of 0 does discard zero
        /// bytes.
        /// </summary>
        public async Task<byte[]> ReadBytes(int count, int timeOut, byte skip)
        {
            var c = await ReadByte();
            while (c == skip)
            {
                c = await ReadByte();
            }

            var b = await ReadBytes(count - 1, null, timeOut, 0);
            // The result is the first byte plus at most count-1 more: count 5 with 3 bytes read
            // back gives 4 bytes.
            var bytes = new byte[Math.Min(b.Length, count - 1) + 1];
            bytes[0] = c;
            Array.Copy(b, 0, bytes, 1, bytes.Length - 1);

            return bytes;
        }

        private unsafe void ReadBuff(ref byte[] bytes)
        {
            // The array is pinned so ReadData can fill it through a raw pointer.
            fixed (void* p = bytes)
            {
                ReadData(p, bytes.Length);
            }
        }

        /// <summary>
        /// 设置写入端口后 zhi 间隔（当else is ture）
        /// </summary>
        public static bool IsEnableByteSendDelay;

        /// <summary>
        /// When set, this takes precedence over IsEnableByteSendDelay and sends the whole buffer in
        /// one WriteCommBytes call.
        /// </summary>
        public static bool IsEnableByteSendDelay4MC17;
        private static void udelay(long us)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();

            // Microseconds are converted to Stopwatch ticks, and the loop spins on the thread
            // until that many have passed.
            var target = us * System.Diagnostics.Stopwatch.Frequency / 1000000;
            do
            {

            } while (sw.ElapsedTicks < target);
        }
        /// <summary>
        /// Returns void and runs synchronously on the caller's thread.
        /// </summary>
        public unsafe void WriteBytesAsync(byte[] bytes)
        {
            if (IsEnableByteSendDelay4MC17)
            {
                byte* p3 = stackalloc byte[bytes.Length];
                for (var i = 0; i < bytes.Length; i++)
                {
                    p3[i] = bytes[i];
                }
                WriteCommBytes(p3, bytes.Length);
                return;
            }

            foreach (var b in bytes)
            {
                WriteCommByte(b);
                if (IsEnableByteSendDelay)
                {
                    // 10000 µs blocks for about 10 ms after every byte.
                    udelay(10000);
                }
            }
        }

        public async Task WriteBytesAsyncWithDealy(byte[] bytes)
        {
            foreach (var b in bytes)
            {
                WriteCommByte(b);
                await Task.Delay(1);
            }
        }
        public bool IsOpen => m_bOpened != 0;

        public async Task<int> WriteReadAsync(byte[] writeBuffer, SerialPortResponse response, int count,Action<Action<int>, SerialPortResponse> checkEndingAction, int timeout)
        {

            // Buffers under 500 bytes are sent with an awaited delay of at least 1 ms per byte;
            // larger ones go through WriteBytesAsync.
            if (writeBuffer.Length < 500)
            {
                await WriteBytesAsyncWithDealy(writeBuffer);
            }
            else
            {
                WriteBytesAsync(writeBuffer);
            }
            // response.Bytes must hold ReadCount bytes. A ReadCount of 0 reads nothing and returns
            // 0.
            var rBuffer1 = await ReadBytes(response.ReadCount, null, timeout, 0);
            Array.Copy(rBuffer1, response.Bytes, rBuffer1.Length);
            return rBuffer1.Length;

        }

        public async Task<byte[]> WriteReadAsync(byte[] writeBuffer, int responseLen, Func<byte[], int, bool> checkEnd, int timeout = 5000, byte skip = 0)
        {
            // A null writeBuffer makes this a pure read.
            if (writeBuffer != null)
            {
                WriteBytesAsync(writeBuffer);
            }
            return await ReadBytes(responseLen, checkEnd, timeout, skip);
        }

        public static void DebugWriteLine(string s)
        {
        }
    }
}
