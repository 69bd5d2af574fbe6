// Replaces MvvmCross 6.x commands (MvvmCross.Commands), written from the callers.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand { }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public abstract class MvxCommandBase
    {
        /// <summary>
        /// A plain event that holds its handlers strongly; by default MvvmCross keeps
        /// CanExecuteChanged subscribers through weak references, so a subscribed view can be
        /// collected without unsubscribing.
        /// </summary>
        public event EventHandler CanExecuteChanged;
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>Binding parameters arrive as objects (often strings from XAML): convert to the command's type.</summary>
        protected static T Convert<T>(object parameter)
        {
            if (parameter is T t) return t;
            if (parameter == null) return default;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum) return (T)(parameter is string s ? Enum.Parse(type, s) : Enum.ToObject(type, parameter));
            return (T)System.Convert.ChangeType(parameter, type, CultureInfo.InvariantCulture);
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();
        public void Execute(object parameter) { if (CanExecute(parameter)) _execute(); }
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Convert<T>(parameter));
        public void Execute(object parameter) { if (CanExecute(parameter)) _execute(Convert<T>(parameter)); }
    }

    /// <summary>Runs a task; while it runs the command cannot execute again unless concurrent runs are allowed.</summary>
    public class MvxAsyncCommand : MvxCommandBase, IMvxAsyncCommand
    {
        readonly Func<Task> _execute;
        readonly Func<bool> _canExecute;
        readonly bool _allowConcurrentExecutions;
        int _running;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public bool CanExecute(object parameter) => (_allowConcurrentExecutions || _running == 0) && (_canExecute == null || _canExecute());

        public async Task ExecuteAsync(object parameter = null)
        {
            if (!CanExecute(parameter)) return;
            Interlocked.Increment(ref _running);
            RaiseCanExecuteChanged();
            try { await _execute(); }
            finally
            {
                Interlocked.Decrement(ref _running);
                RaiseCanExecuteChanged();
            }
        }

        public async void Execute(object parameter)
        {
            try { await ExecuteAsync(parameter); }
            catch (OperationCanceledException) { }
        }
    }
}
