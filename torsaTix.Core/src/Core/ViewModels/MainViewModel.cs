/*
 * Root tab bar of the app. Its first tab is device scanning and its second is the user page.
 */
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class MainViewModel : TabBarViewModel
    {
        /// <summary>
        /// Lets the framework create the view model without arguments by resolving the navigation
        /// service from the IoC container.
        /// </summary>
        public MainViewModel() : this(MvvmCross.Mvx.IoCProvider.Resolve<IMvxNavigationService>()) { }

        public MainViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }
        

        protected override async Task ShowInitialViewModels()
        {
            await _navigationService.Navigate<DeviceScanViewModel>();
            await _navigationService.Navigate<UserXFViewModel>();
        }
    }
}
