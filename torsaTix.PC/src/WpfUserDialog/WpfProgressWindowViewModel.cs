using System.Windows;
using Acr.UserDialogs;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.WpfUserDialog
{
    /// <summary>
    /// The IProgressDialog of WpfUserDialogs: Show opens a ProgressWindow (not modal) over the main window showing
    /// Title and PercentComplete; Hide and Dispose close it. Calls may come from any thread.
    /// </summary>
    public class WpfProgressWindowViewModel : IProgressDialog
    {
        readonly ProgressViewModel _progress = new ProgressViewModel();
        ProgressWindow _window;

        public string Title
        {
            get => _progress.Title;
            set => _progress.Title = value;
        }

        public int PercentComplete
        {
            get => _progress.PercentComplete;
            set => _progress.PercentComplete = value;
        }

        public bool IsShowing => _window != null;

        public void Show() => OnUi(() =>
        {
            if (_window != null) return;
            _window = new ProgressWindow { DataContext = _progress, Owner = Application.Current.MainWindow };
            _window.Closed += (s, e) => _window = null;
            _window.Show();
        });

        public void Hide() => OnUi(() => _window?.Close());

        public void Dispose() => Hide();

        static void OnUi(System.Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null) return;
            if (dispatcher.CheckAccess()) action(); else dispatcher.Invoke(action);
        }
    }
}
