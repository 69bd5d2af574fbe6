/*
 * A list item holding a controller serial number and an email. Its SelectedCommand opens the
 * CloudTrac page and passes both values as the page parameter.
 */
using System;
using torsaTix.Core.PageParameter;
using torsaTix.Model;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace torsaTix.Core.ViewModels.CloudTrac
{
    public class CloudTracItemViewModel:ItemViewModel
    {
        public CloudTracItemViewModel(ProductId id,string sn,string email):base(id, null)
        {
            this.ControllerSn = sn;
            this.Email = email;
            // The lambda reads the properties when it runs. They are get-only, so it sends the
            // values set just above.
            this.SelectedCommand = new MvvmCross.Commands.MvxCommand(async () =>
            {
                await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<CloudTracPageViewModel, CloudTracPageParameter>(new CloudTracPageParameter() { Email = this.Email, ConstrollerSn = this.ControllerSn });
            });
        }

        public string ControllerSn
        {
            get;
        }
        public string Email
        {
            get;
        }
    }
}
