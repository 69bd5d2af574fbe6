/*
 * Holds the address for the CloudTrac page. The constructor starts it from the cloud settings'
 * base URL, and Prepare appends the email and controller as query text.
 */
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
                return this._url;
            }
            set
            {
                // Ordinal comparison skips the change notification when the address has not
                // changed.
                if (string.Equals(this._url, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._url = value;
                this.RaisePropertyChanged(PropertyChangedEventArgsCache.Url);
            }
        }
        private string _url;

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
