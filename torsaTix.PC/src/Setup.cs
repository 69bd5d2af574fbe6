using System.Reactive.Concurrency;
using System.Windows.Controls;
using System.Windows.Threading;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Platforms.Wpf.Core;
using MvvmDialogs;
using ReactiveUI;
using Splat;
using torsaTix.Core;
using torsaTix.PC.WpfUserDialog;

namespace torsaTix.PC
{
    /// <summary>
    /// Starts the core app (torsaTix.Core.App) on the WPF dispatcher: the WPF dialogs for both dialog interfaces, the
    /// MvvmDialogs service in Splat, Rx on the dispatcher; the core app start then shows the PC MainViewModel (it stands
    /// in for the core one) as MainView in the main window. The base setup registers the file and messenger services.
    /// </summary>
    public class Setup : MvxWpfSetup<torsaTix.Core.App>
    {
        public void Start(Dispatcher dispatcher, ContentControl root)
        {
            PlatformInitialize(dispatcher, root);
            Initialize();
            StartAsync();
        }

        protected override void InitializeFirstChance()
        {
            RxApp.MainThreadScheduler = new SynchronizationContextScheduler(new DispatcherSynchronizationContext(UiDispatcher));
            var dialogs = new WpfUserDialogs();
            UserDialogs.Instance = dialogs;
            Mvx.IoCProvider.RegisterSingleton<IUserDialogs>(dialogs);
            Mvx.IoCProvider.RegisterSingleton<IUserDialogs_Redefine>(dialogs);
            Locator.CurrentMutable.RegisterConstant<IDialogService>(new DialogService());
        }

        protected override void InitializeLastChance()
        {
            Mvx.IoCProvider.RegisterType<torsaTix.Core.ViewModels.MainViewModel, ViewModels.MainViewModel>();
        }
    }
}
