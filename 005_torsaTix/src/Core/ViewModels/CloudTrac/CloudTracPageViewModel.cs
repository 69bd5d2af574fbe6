using System;
using MvvmCross.ViewModels;
using torsaTix.Core.PageParameter;

namespace torsaTix.Core.ViewModels.CloudTrac
{
    [global::MvvmCross.Preserve(AllMembers = true)]
    public class CloudTracPageViewModel : NavigationPageViewModel<CloudTracPageParameter>
    {
        public string Url
        {
            get
            {
                return this.fun;
            }
            set
            {
                if (string.Equals(this.fun, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.fun = value;
                this.RaisePropertyChanged(tx.Url);
            }
        }
        private string fun;

        public CloudTracPageViewModel() : base()
        {
            this.Url = torsaTix.Cloud.CloudSettings.CloudTracUrl;
        }

        public override void Prepare(CloudTracPageParameter param)
        {
            base.Prepare(param);
            var v =
                "email=" + Uri.EscapeDataString(param.Email) +
                "&controller=" + param.ConstrollerSn;

            this.Url += v;
        }
    }
}
