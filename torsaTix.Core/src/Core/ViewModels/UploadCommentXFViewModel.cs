/*
 * Lets the user add a comment to the current diagnosis probe and upload it. The probe from the BLE
 * device service gets the comment, is serialized to indented JSON and is posted to the probe
 * diagnosis URL while a cancellable loading dialog shows. The server reply is then turned into the
 * message shown in an alert.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using torsaTix.Core.Resources;
using torsaTix.Cloud;
using System.Windows.Input;
using torsaTix.Model;
using torsaTix.Core.Services;
using Newtonsoft.Json;
using System.Collections.Generic;
using Acr.UserDialogs;
using MvvmCross.Navigation;
using System.Threading;



namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class UploadCommentXFViewModel : MvxViewModel<UploadParameter>
    {
        /// <summary>
        /// A new command is created on every read of this property.
        /// </summary>
        public ICommand UploadCommand
        {
            get
            {
                return new MvxCommand(UploadDiagnosiAsync);
            }
        }

        async void UploadDiagnosiAsync()
        {
            var probe = Mvx.Resolve<IBleDeviceService>().DiagnosisProbe;
            probe.Comment = Comment;
            // Null members are left out, and dates go through the custom date converter.
            var data = JsonConvert.SerializeObject(probe,
                Formatting.Indented,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    Converters = new List<JsonConverter> { new JSONCustomDateConverter() }
                });

            torsaTix.Model.LogUtil.Info(data.Replace("{","{{").Replace("}","}}"));
            string response = "";
            // The upload is cancelled after 10 seconds, or earlier from the dialog's cancel
            // button.
            CancellationTokenSource cancel = new CancellationTokenSource(10000);
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            using (dialogs.Loading(Resources.Resources.UploadCommentXFViewModel_Dialog_UploadingText, cancel.Cancel, torsaTix.Core.Resources.Resources.G_Cancel))
            {
                UploadService service = new UploadService();
                try
                {
                    // On upload errors and cancellation the exception message becomes the response
                    // shown to the user.
                    response = await service.UploadJson(data, cancel.Token, probe.Id.ToText(), CloudSettings.ProbeDiagnosisUrl);
                }
                catch (Exception e)
                {
                    response = e.Message;
                }
            }

            // A reply containing </br> loses its first five characters, which is the length of
            // that tag. Any other reply that parses as non-null JSON is replaced by the localized
            // response text; text that fails to parse is shown unchanged.
            if (response.Contains("</br>"))
                response = response.Substring(5, response.Length - 5);
            else
            {
                try
                {
                    var obj = JsonConvert.DeserializeObject(response);
                    if(obj != null)
                        response = Resources.Resources.UploadCommentXFViewModel_Response;
                }
                catch(Exception e)
                {

                }
            }

            await dialogs.AlertAsync(response, null);
        }

        string _nameOnServer;
        /// <summary>
        /// Only the server name is kept from the parameter.
        /// </summary>
        public override void Prepare(UploadParameter parameter)
        {
            _nameOnServer = parameter.NameOnServer;
        }

        /// <summary>
        /// Closes this page through the navigation service; a new command is built on each read.
        /// </summary>
        public MvxCommand BackCommand
        {
            get
            {
                IMvxNavigationService navigation = Mvx.Resolve<IMvxNavigationService>();
                return new MvxCommand(async () => await navigation.Close(this));
            }
        }

        string _comment = " ";
        public string Comment
        {
            get { return _comment; }
            set
            {
                if (string.Equals(_comment, value, StringComparison.Ordinal))
                    return;
                _comment = value;
                this.RaisePropertyChanged(nameof(Comment));
                this.RaisePropertyChanged(() => Comment);
            }
        }
    }

    public class UploadParameter
    {
        public string NameOnServer { get; set; }
    }
}
