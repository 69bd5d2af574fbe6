// Replaces the platform-neutral part of MvvmCross 6.x setup (MvvmCross.Core): registers the core services, creates the
// app, runs its Initialize and starts the registered app start. Platform setups derive from it.
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin.File;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Core
{
    public abstract class MvxSetup
    {
        public IMvxApplication App { get; private set; }

        public virtual void Initialize()
        {
            var ioc = MvxIoCProvider.Initialize();
            ioc.RegisterSingleton<IMvxIoCProvider>(ioc);
            ioc.RegisterSingleton(CreateMainThreadDispatcher());
            ioc.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            var files = CreateFileStore();
            ioc.RegisterSingleton<IMvxFileStore>(files);
            ioc.RegisterSingleton<IMvxFileStoreAsync>(files);
            ioc.RegisterSingleton<IMvxResourceLoader>(new MvxFileResourceLoader());
            ioc.RegisterSingleton<IMvxViewsContainer>(CreateViewsContainer());
            var presenter = CreateViewPresenter();
            if (presenter != null) ioc.RegisterSingleton(presenter);
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(presenter));
            InitializeFirstChance();
            App = CreateApp();
            ioc.RegisterSingleton(App);
            App.Initialize();
            InitializeLastChance();
        }

        protected abstract IMvxApplication CreateApp();
        protected virtual IMvxMainThreadDispatcher CreateMainThreadDispatcher() => new MvxSynchronizationContextDispatcher();
        protected virtual MvxIoFileStore CreateFileStore() => new MvxIoFileStore();
        protected virtual IMvxViewsContainer CreateViewsContainer() => new MvxViewsContainer();
        /// <summary>
        /// Returns null here, so the navigation service gets no presenter unless a derived setup
        /// overrides this. In MvvmCross, each platform setup creates its own presenter.
        /// </summary>
        protected virtual IMvxViewPresenter CreateViewPresenter() => null;
        protected virtual void InitializeFirstChance() { }
        protected virtual void InitializeLastChance() { }

        /// <summary>Starts the app start the application registered (RegisterCustomAppStart).</summary>
        public Task StartAsync(object hint = null) => Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(hint);
    }

    public class MvxSetup<TApplication> : MvxSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp() => new TApplication();
    }
}
