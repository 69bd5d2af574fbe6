/*
 * A one-shot delayed callback built on Task.Delay. After dueTime milliseconds it calls
 * callback(state) on the default scheduler, unless the instance has been cancelled first, because
 * the continuation does not run on cancellation or fault. Dispose calls Cancel on the instance's
 * own token.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace torsaTix.Core 
{
    sealed class Timer : CancellationTokenSource, IDisposable
    {
        internal Timer(TimerCallback callback, object state, int dueTime, int period)
        {
            Task.Delay(dueTime, Token).ContinueWith
            (
                (t, s) =>
                {
                    var tuple = (Tuple<TimerCallback, object>)s;
                    tuple.Item1(tuple.Item2);

                }, Tuple.Create(callback, state),
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled |TaskContinuationOptions.NotOnFaulted , TaskScheduler.Default);
        }

        public void Dispose()
        {
            Cancel();
        }
    }
}
