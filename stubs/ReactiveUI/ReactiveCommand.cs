// Replaces ReactiveUI 7–9 ReactiveCommand (non-generic base with the Create/CreateFromTask factories and
// ReactiveCommand<TParam,TResult>), written from the callers, on System.Reactive.
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ReactiveUI
{
    public abstract class ReactiveCommand : ICommand, IDisposable
    {
        public static ReactiveCommand<Unit, Unit> Create(Action execute, IObservable<bool> canExecute = null, IScheduler scheduler = null)
            => new ReactiveCommand<Unit, Unit>(_ => Observable.Defer(() => { execute(); return Observable.Return(Unit.Default); }), canExecute, scheduler);

        public static ReactiveCommand<TParam, Unit> Create<TParam>(Action<TParam> execute, IObservable<bool> canExecute = null, IScheduler scheduler = null)
            => new ReactiveCommand<TParam, Unit>(p => Observable.Defer(() => { execute(p); return Observable.Return(Unit.Default); }), canExecute, scheduler);

        public static ReactiveCommand<Unit, TResult> Create<TResult>(Func<TResult> execute, IObservable<bool> canExecute = null, IScheduler scheduler = null)
            => new ReactiveCommand<Unit, TResult>(_ => Observable.Defer(() => Observable.Return(execute())), canExecute, scheduler);

        public static ReactiveCommand<TParam, TResult> Create<TParam, TResult>(Func<TParam, TResult> execute, IObservable<bool> canExecute = null, IScheduler scheduler = null)
            => new ReactiveCommand<TParam, TResult>(p => Observable.Defer(() => Observable.Return(execute(p))), canExecute, scheduler);

        public static ReactiveCommand<Unit, Unit> CreateFromTask(Func<Task> execute, IObservable<bool> canExecute = null, IScheduler scheduler = null)
            => new ReactiveCommand<Unit, Unit>(_ => FromTask(execute), canExecute, scheduler);

        public static ReactiveCommand<Unit, TResult> CreateFromTask<TResult>(Func<Task<TResult>> execute, IObservable<bool> canExecute = null, IScheduler scheduler = null)
            => new ReactiveCommand<Unit, TResult>(_ => FromTask(execute), canExecute, scheduler);

        public static ReactiveCommand<TParam, Unit> CreateFromTask<TParam>(Func<TParam, Task> execute, IObservable<bool> canExecute = null, IScheduler scheduler = null)
            => new ReactiveCommand<TParam, Unit>(p => FromTask(() => execute(p)), canExecute, scheduler);

        public static ReactiveCommand<TParam, TResult> CreateFromTask<TParam, TResult>(Func<TParam, Task<TResult>> execute, IObservable<bool> canExecute = null, IScheduler scheduler = null)
            => new ReactiveCommand<TParam, TResult>(p => FromTask(() => execute(p)), canExecute, scheduler);

        static IObservable<Unit> FromTask(Func<Task> f) => Observable.Defer(() => f().ToObservable());
        static IObservable<T> FromTask<T>(Func<Task<T>> f) => Observable.Defer(() => f().ToObservable());

        public abstract IObservable<Exception> ThrownExceptions { get; }

        /// <summary>Starts the command with an untyped parameter; the returned sequence gives its result.</summary>
        public IObservable<object> Execute(object parameter = null) => ExecuteUntyped(parameter);

        protected abstract IObservable<object> ExecuteUntyped(object parameter);
        protected abstract bool ICommandCanExecute(object parameter);

        public event EventHandler CanExecuteChanged;
        protected void OnCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object parameter) => ICommandCanExecute(parameter);
        void ICommand.Execute(object parameter) => ExecuteUntyped(parameter).Subscribe(_ => { }, _ => { });

        public abstract void Dispose();
    }

    public class ReactiveCommand<TParam, TResult> : ReactiveCommand, IObservable<TResult>
    {
        readonly Func<TParam, IObservable<TResult>> _execute;
        readonly IScheduler _scheduler;
        readonly BehaviorSubject<bool> _isExecuting = new BehaviorSubject<bool>(false);
        readonly Subject<TResult> _results = new Subject<TResult>();
        readonly Subject<Exception> _exceptions = new Subject<Exception>();
        readonly IDisposable _canExecuteSub;
        volatile bool _latestCanExecute;
        int _running;

        /// <summary>The command can run while the given condition's latest value is true (false until it gives one) and it is not running.</summary>
        protected internal ReactiveCommand(Func<TParam, IObservable<TResult>> execute, IObservable<bool> canExecute, IScheduler scheduler)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _scheduler = scheduler ?? RxApp.MainThreadScheduler;
            var condition = canExecute == null
                ? Observable.Return(true)
                : canExecute.Catch<bool, Exception>(ex => { _exceptions.OnNext(ex); return Observable.Return(false); }).StartWith(false);
            var combined = condition.CombineLatest(_isExecuting, (c, running) => c && !running).DistinctUntilChanged().Replay(1);
            _canExecuteSub = new CompositeDisposable(
                combined.Subscribe(v =>
                {
                    _latestCanExecute = v;
                    _scheduler.Schedule(OnCanExecuteChanged);
                }),
                combined.Connect());
        }

        /// <summary>Failures of the execution. When nobody listens, they go to RxApp.DefaultExceptionHandler.</summary>
        public override IObservable<Exception> ThrownExceptions => _exceptions.ObserveOn(_scheduler);

        /// <summary>Runs the command now; the returned sequence replays its result (or failure) to later subscribers.</summary>
        public IObservable<TResult> Execute(TParam parameter = default)
        {
            // ReactiveUI 7 and later run nothing until the sequence Execute returns is subscribed,
            // but this stub starts the work on the call itself, so an Execute whose result is
            // never subscribed still runs.
            var result = new ReplaySubject<TResult>();
            if (Interlocked.Increment(ref _running) == 1) _isExecuting.OnNext(true);
            IObservable<TResult> run;
            try { run = _execute(parameter); }
            catch (Exception ex) { run = Observable.Throw<TResult>(ex); }
            run.Subscribe(
                r =>
                {
                    result.OnNext(r);
                    _scheduler.Schedule(() => _results.OnNext(r));
                },
                ex =>
                {
                    Done();
                    if (_exceptions.HasObservers) _exceptions.OnNext(ex);
                    else RxApp.DefaultExceptionHandler.OnNext(ex);
                    result.OnError(ex);
                },
                () =>
                {
                    Done();
                    result.OnCompleted();
                });
            return result.AsObservable();
        }

        void Done()
        {
            if (Interlocked.Decrement(ref _running) == 0) _isExecuting.OnNext(false);
        }

        public IObservable<TResult> Execute() => Execute(default(TParam));

        protected override IObservable<object> ExecuteUntyped(object parameter) => Execute(ToParam(parameter)).Select(r => (object)r);
        protected override bool ICommandCanExecute(object parameter) => _latestCanExecute;

        /// <summary>
        /// ReactiveUI's ICommand.Execute throws InvalidOperationException for a non-null parameter
        /// that is not a TParam. This stub converts it instead: an enum comes from its name or
        /// number, other types go through Convert.ChangeType with the invariant culture, and any
        /// parameter becomes default when TParam is Unit.
        /// </summary>
        static TParam ToParam(object parameter)
        {
            if (parameter is TParam p) return p;
            if (parameter == null || typeof(TParam) == typeof(Unit)) return default;
            var type = Nullable.GetUnderlyingType(typeof(TParam)) ?? typeof(TParam);
            if (type.IsEnum) return (TParam)(parameter is string s ? Enum.Parse(type, s) : Enum.ToObject(type, parameter));
            return (TParam)Convert.ChangeType(parameter, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        public IDisposable Subscribe(IObserver<TResult> observer) => _results.Subscribe(observer);

        public override void Dispose()
        {
            _canExecuteSub.Dispose();
            _isExecuting.Dispose();
            _results.Dispose();
            _exceptions.Dispose();
        }
    }
}
