/*
 * Chooses the first screen when MvvmCross starts by navigating to MainViewModel. Any exception
 * from that navigation is caught and discarded, so it never reaches the caller.
 */
using System;
using System.Threading.Tasks;
using torsaTix.Core.Resources;
using torsaTix.Core.ViewModels;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using torsaTix.Shared;

namespace torsaTix.Core
{
    [Preserve(AllMembers = true)]
    public class AppStart : MvxAppStart
    {
        public AppStart(IMvxApplication application, IMvxNavigationService navigationService) : base(application, navigationService) { }
        protected override async Task NavigateToFirstViewModel(object hint = null)
        {
            try
            {
                await NavigationService.Navigate<MainViewModel>();
            }
            catch (Exception)
            {
            }
        }
    }
}
