/*
 * Sets up dependency injection when MvvmCross initializes the app. Each creatable type in this
 * assembly whose name ends in Service is bound to its interfaces as a lazy singleton. The BLE
 * device service and the dialog service are then added, and AppStart is made to choose the first
 * screen.
 */
using torsaTix.Cloud;
using torsaTix.Core.Services;

using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using Acr.UserDialogs;
using Acr.UserDialogs.Infrastructure;

namespace torsaTix.Core
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class App : MvvmCross.ViewModels.MvxApplication
    {
        public override void Initialize()
        {
            // Register the Services singletons, these will be injected by the setup
            CreatableTypes()
            .EndingWith("Service")
            .AsInterfaces()
            .RegisterAsLazySingleton();
            
            // BleDeviceService is constructed here, right away. UserDialogs is registered through
            // a factory delegate rather than an instance.
            Mvx.IoCProvider.RegisterSingleton<IBleDeviceService>(new BleDeviceService());
            Mvx.RegisterSingleton(() => UserDialogs.Instance);

            RegisterCustomAppStart<AppStart>();
        }
    }
}
