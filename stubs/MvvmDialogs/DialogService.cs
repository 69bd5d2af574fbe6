// Replaces MvvmDialogs (old API): message boxes and modal windows opened for a view model, owned by the window showing the owner view model.
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace MvvmDialogs
{
    public interface IModalDialogViewModel : INotifyPropertyChanged
    {
        bool? DialogResult { get; }
    }

    public interface IDialogService
    {
        MessageBoxResult ShowMessageBox(INotifyPropertyChanged viewModel, string messageBoxText, string caption = "",
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None);
        bool? ShowDialog<T>(INotifyPropertyChanged ownerViewModel, IModalDialogViewModel viewModel) where T : Window, new();
    }

    public class DialogService : IDialogService
    {
        public MessageBoxResult ShowMessageBox(INotifyPropertyChanged viewModel, string messageBoxText, string caption = "",
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            var owner = FindOwner(viewModel);
            return owner == null
                ? MessageBox.Show(messageBoxText, caption, button, icon, defaultResult)
                : MessageBox.Show(owner, messageBoxText, caption, button, icon, defaultResult);
        }

        public bool? ShowDialog<T>(INotifyPropertyChanged ownerViewModel, IModalDialogViewModel viewModel) where T : Window, new()
        {
            var window = new T { DataContext = viewModel, Owner = FindOwner(ownerViewModel) };
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (e.PropertyName == nameof(IModalDialogViewModel.DialogResult) && viewModel.DialogResult != null && window.IsVisible)
                    window.DialogResult = viewModel.DialogResult;
            };
            viewModel.PropertyChanged += handler;
            try { return window.ShowDialog(); }
            finally { viewModel.PropertyChanged -= handler; }
        }

        // The window whose DataContext, or that of an element inside it, is the view model.
        static Window FindOwner(object viewModel)
        {
            if (viewModel == null || Application.Current == null) return null;
            var windows = Application.Current.Windows.OfType<Window>().ToList();
            // Matches the owner by DataContext among the open windows and falls back to the main
            // window. MvvmDialogs instead looks among views registered through
            // DialogServiceViews.IsRegistered and throws when none matches.
            return windows.FirstOrDefault(w => w.DataContext == viewModel)
                ?? windows.FirstOrDefault(w => Holds(w, viewModel))
                ?? Application.Current.MainWindow;
        }

        static bool Holds(DependencyObject element, object viewModel)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
                if ((child as FrameworkElement)?.DataContext == viewModel || Holds(child, viewModel)) return true;
            return false;
        }
    }
}
