/*
 * Base for a tab bar page that receives a DevicePageParameter on navigation and exposes a command
 * that opens its initial tab pages. Prepare stores the parameter in PageParam for subclasses. The
 * command wraps ShowInitialViewModels, which completes at once unless it is overridden.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using torsaTix.Core.Resources;
using System.Threading.Tasks;
using torsaTix.Modbus;
using torsaTix.Model;
using torsaTix.Core.ViewModels.SP7X9X4X;
using MvvmCross;
using System.Xml.Serialization;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using torsaTix.Core.ViewModels.SP910;

namespace torsaTix.Core.ViewModels
{
    public class TabBarViewModel : MvxViewModel<DevicePageParameter>
    {
        #region Members

        protected readonly IMvxNavigationService _navigationService;

        protected DevicePageParameter PageParam;

        #endregion

        public TabBarViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
            // Created once in the constructor; the private setter keeps it from being replaced
            // from outside.
            ShowInitialViewModelCommand = new MvxAsyncCommand(ShowInitialViewModels);
        }

        IMvxAsyncCommand showInitialViewModelCommand;

        public IMvxAsyncCommand ShowInitialViewModelCommand
        {
            get
            {
                return showInitialViewModelCommand;
            }
            private set
            {
                if (Equals(showInitialViewModelCommand, value))
                    return;

                showInitialViewModelCommand = value;
                this.RaisePropertyChanged(nameof(ShowInitialViewModelCommand));
            }
        }

        #region Method

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(DevicePageParameter parameter)
        {
            PageParam = parameter;
        }

        public async override Task Initialize()
        {
            await base.Initialize();
        }

        #endregion

        /// <summary>
        /// Returns an already completed task, so running the command on this class opens nothing.
        /// </summary>
        protected virtual Task ShowInitialViewModels()
        {
            return Task.CompletedTask;
        }
    }
}
