/*
 * Base class for a probe diagnosis tab. StartTab shows a loading overlay while the subclass's
 * LoadDiagnosisAsync runs, and does nothing when there is no Modbus master. The upload command
 * builds a file name from the device id and the current time. It then lets the subclass prepare
 * its data through PrepareJson, stores the subclass's Probe on the shared device service, and
 * navigates to the upload comment page. Only the file name travels in the navigation parameter.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using torsaTix.Core.Services;
using torsaTix.Modbus;
using torsaTix.Model;
using Xamarin.Essentials;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public abstract class ProbeDiagnosisViewModel: ProbeTabViewModel
    {
        protected abstract Model.Probe Probe { get; }

        public abstract Task LoadDiagnosisAsync();

        public ProbeDiagnosisViewModel(ProbeModbusMaster ble, DevicePageParameter param) : base(ble, param, true)
        {
            Header = Resources.Resources.ProbeDiagnosisViewModel_Header;
        }

        public ICommand UploadCommand => new MvxAsyncCommand(ShowUploadPage);

        public ICommand GotoCleankitPageCommand => new MvxCommand(GotoCleankitPageAsync);

        public async void GotoCleankitPageAsync()
        {
            await Browser.OpenAsync("https://www.sensor-shop.example/product/inline-sensor-cleaning-kit/", new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show,
                PreferredToolbarColor = System.Drawing.Color.Blue,
                PreferredControlColor = System.Drawing.Color.Violet
            });
        }
        async Task ShowUploadPage()
        {
            // The name is product text, serial and a local timestamp in yyyy-MM-dd-HH-mm-ss form,
            // so two uploads from one device get different names unless they fall within the same
            // second.
            string name = GetDeviceIdSerianNum() + "-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".json";
            LogUtil.Info(name);
            // The subclass prepares its data before the Probe is handed to the service and the
            // upload page opens.
            PrepareJson();
            var service = Mvx.IoCProvider.Resolve<IBleDeviceService>();
            // The probe travels through the shared device service, not the navigation parameter,
            // which carries only the name.
            service.DiagnosisProbe = Probe;
            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<UploadCommentXFViewModel, UploadParameter>(new UploadParameter { NameOnServer = name });
        }

        public override async Task StartTab()
        {
            if (ModbusRtuMaster == null)
            {
                return;
            }

            var userDialogs = Mvx.Resolve<Acr.UserDialogs.IUserDialogs>();
            using (var dlg = userDialogs.Loading(maskType: Acr.UserDialogs.MaskType.Gradient))
            {
                try
                {
                    // Any exception from the subclass load is swallowed, so a failed load simply
                    // closes the overlay.
                    await LoadDiagnosisAsync();
                }
                catch(Exception)
                {
                    // Returning inside the using block still disposes the loading dialog.
                    return;
                }
            }
        }

        protected virtual void PrepareJson()
        {
            
        }

        public string GetDeviceIdSerianNum()
        {
            return ProductId.ToText() + "-" + SerialNum;
        }

        public override void StopTab()
        {
            
        }
    }
    

}
