// Replaces the MvvmCross.Platforms.Wpf presenter: shows a view model's view as the content of the main window, or as a
// window of its own when the view is a Window (modal when its MvxWindowPresentation says so).
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Wpf.Presenters
{
    public class MvxWpfViewPresenter : IMvxViewPresenter
    {
        readonly ContentControl _root;

        public MvxWpfViewPresenter(ContentControl root) { _root = root; }

        public Task<bool> Show(MvxViewModelRequest request) => Task.FromResult(OnUi(() =>
        {
            var viewType = Mvx.IoCProvider.Resolve<IMvxViewsContainer>().GetViewType(request.ViewModelType);
            if (viewType == null) return false;
            var view = (FrameworkElement)Activator.CreateInstance(viewType);
            view.DataContext = request.ViewModelInstance;
            if (view is Window window)
            {
                if (window != _root && _root is Window owner && owner.IsLoaded) window.Owner = owner;
                // Only Modal is read from the attribute here; in MvvmCross the window's Identifier
                // also lets later content presentations target that window, while this presenter
                // always puts content into the root control.
                if (viewType.GetCustomAttribute<MvxWindowPresentationAttribute>()?.Modal == true) window.ShowDialog();
                else window.Show();
            }
            else
            {
                _root.Content = view;
            }
            return true;
        }));

        public Task<bool> Close(IMvxViewModel viewModel) => Task.FromResult(OnUi(() =>
        {
            var window = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w != _root && w.DataContext == viewModel);
            if (window != null)
            {
                window.Close();
                return true;
            }
            if ((_root.Content as FrameworkElement)?.DataContext != viewModel) return false;
            _root.Content = null;
            return true;
        }));

        bool OnUi(Func<bool> action) => _root.Dispatcher.CheckAccess() ? action() : _root.Dispatcher.Invoke(action);
    }
}
