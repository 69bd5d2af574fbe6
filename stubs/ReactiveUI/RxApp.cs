// Replaces ReactiveUI 7–9 RxApp and MessageBus, written from the callers, on System.Reactive.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ReactiveUI
{
    public static class RxApp
    {
        static readonly IScheduler DefaultMainThread = CurrentThreadScheduler.Instance;

        /// <summary>The UI scheduler; a host sets it (e.g. to its dispatcher). Until then work runs on the current thread.</summary>
        public static IScheduler MainThreadScheduler { get; set; } = DefaultMainThread;

        /// <summary>Receives command failures nobody observes: traced, and rethrown on the UI scheduler once a host has set one.</summary>
        public static IObserver<Exception> DefaultExceptionHandler { get; set; } = Observer.Create<Exception>(ex =>
        {
            Trace.WriteLine("Unhandled ReactiveCommand exception: " + ex);
            if (MainThreadScheduler != DefaultMainThread) MainThreadScheduler.Schedule(() => { throw new InvalidOperationException("An unhandled exception occurred in a ReactiveCommand", ex); });
        });
    }

    public interface IMessageBus
    {
        IObservable<T> Listen<T>(string contract = null);
        void SendMessage<T>(T message, string contract = null);
    }

    /// <summary>Messages go to the listeners of exactly their declared type (and contract), synchronously.</summary>
    public class MessageBus : IMessageBus
    {
        public static IMessageBus Current { get; set; } = new MessageBus();

        readonly Dictionary<(Type, string), object> _subjects = new Dictionary<(Type, string), object>();

        ISubject<T> Get<T>(string contract)
        {
            lock (_subjects)
            {
                if (!_subjects.TryGetValue((typeof(T), contract), out var s)) _subjects[(typeof(T), contract)] = s = Subject.Synchronize(new Subject<T>());
                return (ISubject<T>)s;
            }
        }

        public IObservable<T> Listen<T>(string contract = null) => Get<T>(contract).AsObservable();
        public void SendMessage<T>(T message, string contract = null) => Get<T>(contract).OnNext(message);
    }
}
