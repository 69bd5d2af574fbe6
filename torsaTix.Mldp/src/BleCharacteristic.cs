/*
 * Sends a request over a BLE characteristic in 20-byte segments and collects the notifications
 * that follow into a reply of a length the caller names. BleWriteAsync uses TaskBuilder.FromEvent
 * to attach one handler to the write characteristic and to the optional notify characteristic, run
 * the segment writer, and finish when the handler passes a buffer to complete. The handler fills a
 * buffer and counter kept in instance fields, so calls on one instance must not overlap. A
 * cancellation token built from the static MldpDelay ends the wait, and it is pushed back after
 * each written segment and each notification.
 */
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Utils;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Mldp
{
    public class BleCharacteristic
    {
        /// <summary>
        /// Shared by every instance; each call reads it once when it starts, so a change only
        /// affects calls made afterwards.
        /// </summary>
        public static int MldpDelay = 1900;

        private ICharacteristic _mldpChar;
        private ICharacteristic _notifyChar;

        public BleCharacteristic(ICharacteristic mldpChar, ICharacteristic NotifyChar = null)
        {
            try
            {
                if (mldpChar != null)
                {
                    // Any exception from setting the write type is swallowed, and both
                    // characteristics are still stored below.
                    mldpChar.WriteType = CharacteristicWriteType.WithoutResponse;
                }
            }
            catch (Exception)
            {

            }
            _mldpChar = mldpChar;
            _notifyChar = NotifyChar;
        }

        public static void SetMldpDelayToDefault()
        {
            MldpDelay = 1900;
        }
        public static void SetMldpDelay(int delayms)
        {
            MldpDelay = delayms;
        }
        /// <summary>
        /// Reply buffer and fill count written by the notification handler; each call replaces them
        /// at its start.
        /// </summary>
        byte[] multiResponse;
        int count;

        public async Task<byte[]> BleWriteAsync(byte[] data, int len)
        {
            if (data != null)
            {
                LogUtil.Info("In BleWriteAsync(), TX: " 
                    + BitConverter.ToString(data));
                if (data.Length >= 20)
                {
                    LogUtil.Info("BLE write more than 20 bytes, : "
                    + BitConverter.ToString(data));
                }
            }

           

            LogUtil.Info(string.Format("Expecting {0} bytes from  Ble", len));

            // A reply stops at 5 bytes when its second byte is the request's second byte with the
            // high bit set, for example 0x12 sent and 0x92 received.
            int bailoutLen = 5;
            multiResponse = new byte[len];
            count = 0;
            Stopwatch watchNotify = new Stopwatch();
            watchNotify.Start();
            Stopwatch watchTotal = new Stopwatch();
            watchTotal.Start();
            int segLength = 20;
            bool completed = false;

            int timeoutMs = MldpDelay;
            CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeoutMs));

            // The task's result is whatever array the handler passes to complete; if the token
            // fires first, the wait is cancelled instead.
            return await TaskBuilder.FromEvent<byte[], EventHandler<CharacteristicUpdatedEventArgs>>(
                    async () =>
                    {
                        // With no data nothing is written, but the handler still waits for
                        // notifications until the reply fills or the timeout fires.
                        if (data == null)
                        {
                            return;
                        }
                        int totalCount = data.Length;
                        int writeCount = 0;
                        while (writeCount < totalCount)
                        {
                            // Splits the request into chunks of at most 20 bytes; 45 bytes go out
                            // as 20, 20 and 5.
                            byte[] w = data.SubArray(writeCount, Math.Min(segLength, totalCount - writeCount));
                            try
                            {
                                if (_mldpChar != null)
                                {
                                    await _mldpChar.WriteAsync(w);
                                }
                            }
                            catch (Exception)
                            {
                                LogUtil.Info("await _mldpChar.WriteAsync(byte20) failed");
                                // A failed write stops sending, but the task keeps waiting for
                                // notifications until the timeout.
                                break;
                            }
                            //Reset timer
                            timeout.CancelAfter(TimeSpan.FromMilliseconds(timeoutMs));
                            LogUtil.Info("Writing data, timeout is reset to " + timeoutMs);
                            watchNotify.Restart();
                            // Once the full reply has arrived, the remaining segments are not
                            // sent.
                            if (completed)
                            {
                                break;
                            }
                            // On the last chunk this can pass totalCount, which simply ends the
                            // loop.
                            writeCount += segLength;
                            if (writeCount < totalCount)
                            {
                                // The 5 ms pause is only inserted between segments, never after
                                // the last one.
                                await Task.Delay(5);
                            }
                        }
                    },
                    (complete, reject) => (sender, args) =>
                    {
                        // Only updates from the two characteristics this object holds are taken
                        // in.
                        if ((_mldpChar != null && args.Characteristic.Uuid == _mldpChar.Uuid) ||
                        (_notifyChar != null && args.Characteristic.Uuid == _notifyChar.Uuid))
                        {
                            byte[] w = args.Characteristic.Value;
                            if (w == null)
                            {
                                LogUtil.Info("Notify response is null");
                                return;
                            }

                            LogUtil.Info(
                                "Notify response is: (partial) " + BitConverter.ToString(w) + "; " +
                                string.Format("Notified in {0}ms", watchNotify.ElapsedMilliseconds));
                            watchNotify.Restart();
                            //Reset timer
                            timeout.CancelAfter(TimeSpan.FromMilliseconds(timeoutMs));
                            LogUtil.Info("timeout is reset to " + timeoutMs);


                            // Bytes beyond the expected length are dropped: with len 8, count 6
                            // and a 4-byte notification, only 2 bytes are copied and count becomes
                            // 8.
                            if (w.Length + count <= len)
                            {
                                Array.Copy(w, 0, multiResponse, count, w.Length);
                                count += w.Length;
                            }
                            else
                            {
                                Array.Copy(w, 0, multiResponse, count, len - count);
                                count = len;
                                LogUtil.Info("response.Length is incorrect!");
                            }
                            // A full buffer completes the task and sets completed so the writer
                            // stops; otherwise a 5-byte reply that matches the marker test
                            // completes early with only those 5 bytes.
                            if (count == len)
                            {
                                LogUtil.Info("Total time: " + watchTotal.ElapsedMilliseconds);
                                LogUtil.Info("Notify response is: (total) ", BitConverter.ToString(multiResponse));
                                completed = true;
                                complete(multiResponse);
                            }
                            else if (count == bailoutLen && data != null && multiResponse[1] ==
                                ((byte)(data[1] | 0x80)))
                            {
                                byte[] y = new byte[bailoutLen];
                                Array.Copy(multiResponse, y, bailoutLen);
                               
                                LogUtil.Info("Notify response is: (total) ", BitConverter.ToString(y));
                                complete(y);
                            }
                        }
                    },
                    (handler) =>
                    {
                        // Both characteristics feed the same handler, so their notifications fill
                        // one shared buffer in arrival order.
                        if (_mldpChar != null)
                        {
                            _mldpChar.ValueUpdated += handler;
                        }
                        if (_notifyChar != null)
                        {
                            _notifyChar.ValueUpdated += handler;
                        }
                    },
                    (handler) =>
                    {
                        // Removes the handler from the same characteristics it was added to.
                        if (_mldpChar != null)
                        {
                            _mldpChar.ValueUpdated -= handler;
                        }
                        if (_notifyChar != null)
                        {
                            _notifyChar.ValueUpdated -= handler;
                        }
                    },
                    token: timeout.Token
                     );
        }
    }
}
