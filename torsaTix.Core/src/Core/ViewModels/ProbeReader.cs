/*
 * Polls a Modbus RTU reading source on a fixed period until stopped: each cycle reads once unless
 * paused, keeps the result, logs it and passes it with the local time to the caller's callback.
 * StopReading cancels the token that StartReadingAsync creates on each call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using torsaTix.Cloud;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Core.Services;
using torsaTix.Core.Resources;

namespace torsaTix.Core.ViewModels
{
    public class ProbeReader
    {
        private readonly IModbusRtuReading _modbusBleMaster;
        private ProbeReading _reading;
        private CancellationTokenSource _cts;
        public int ReadingInterval { get; set; }
        public bool Paused { get; set; }
        public ProbeReader(IModbusRtuReading bleMaster, int interval = 4000)
        {
            _modbusBleMaster = bleMaster;
            ReadingInterval = interval;
        }

        public ProbeReading ProbeReading { get { return _reading; } }

        public void StopReading()
        {
            _cts?.Cancel();
        }

        public async Task StartReadingAsync(Action<ProbeReading, DateTime> readingAction)
        {
            if (_modbusBleMaster == null)
                return;
            _cts = new CancellationTokenSource();
            while (true)
            {
                if (_cts.IsCancellationRequested)
                    return;
                var watch = new Stopwatch();
                watch.Start();
                try
                {
                    if (!Paused)
                    {
                        _reading = await ReadValueAsycn();
                        // A null result is still kept in ProbeReading but is neither logged nor
                        // reported.
                        if (_reading != null)
                        {
                            LogUtil.Info(string.Format(Resources.Resources.ProbeReader_Debug_Readis, _reading.Reading));
                            readingAction?.Invoke(_reading, DateTime.Now);
                        }
                    }
                }
                catch (TaskCanceledException e)
                {
                    LogUtil.Info(e.ToString());
                }
                catch (IOException)
                {
                    // An I/O failure ends polling quietly, unlike a cancelled read, which is only
                    // logged before the loop goes on.
                    return;
                }
                if (_cts.IsCancellationRequested)
                    return;
                // A zero or negative interval makes the loop read just once.
                if (ReadingInterval <= 0 || _cts.IsCancellationRequested)
                    break;
                // Waits out the rest of the period: with 4000 ms and a read taking 1500 ms it
                // waits 2500 ms, and a read longer than the interval gives no wait. Cancelling
                // during this wait ends the returned task with TaskCanceledException.
                await Task.Delay(Math.Max(ReadingInterval - (int)watch.ElapsedMilliseconds, 0), _cts.Token);
            }
        }

        public async Task<ProbeReading> ReadValueAsycn()
        {
            if (_modbusBleMaster == null)
                return null;
            return await _modbusBleMaster.RequestReadingAsyc();
        }
    }
}
