/*
 * Generic page base whose back command closes the page through the navigation service and which
 * ignores its parameter.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace torsaTix.Core.ViewModels
{
    public class NavigationPageViewModel<TParam> : MvxViewModel<TParam>
    {
        public MvxCommand BackCommand
        {
            get
            {
                // A new command is created on every get, and the navigation service is resolved
                // when it executes.
                return new MvxCommand(() => { Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(this); });
            }
        }

        public override void Prepare(TParam parameter)
        {
        }
    }
}
