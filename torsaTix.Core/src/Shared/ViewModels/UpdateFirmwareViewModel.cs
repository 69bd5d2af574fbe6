/*
 * Firmware update tab for a connected Modbus device. CheckUpdateCommand downloads the release list
 * as JSON and picks the release entry for this product. It walks that entry's versions and sets
 * LatestSwVersion when a newer firmware fits the board's hardware version; otherwise it shows a
 * toast. DownloadCommand is enabled only while LatestSwVersion is non-empty. It fetches the binary
 * at the index chosen during the check, stores it in _firmwareBin and shows its file name. Both
 * commands run through HttpTask, which shows a cancellable loading dialog for the length of the
 * request.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Threading;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using ReactiveUI;
using torsaTix.Cloud;
using torsaTix.Core;
using torsaTix.Core.Resources;
using torsaTix.Core.ViewModels.SP7X9X4X;
using torsaTix.Model;
using torsaTix.Modbus;
using LogUtil = torsaTix.Model.LogUtil;

#endregion

namespace torsaTix.Shared.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class UpdateFirmwareViewModel : ModbusDeviceTabViewModel
    {
        /// <summary>
        /// Downloaded firmware image. It is set by DownloadTask and left null when the download
        /// fails.
        /// </summary>
        protected byte[] _firmwareBin;

        public bool isUser = true;

        /// <summary>
        /// Outcome of scanning one product's release entries during a check.
        /// </summary>
        public enum GetReleaseNoteResult : ushort
        {
            GetReleaseNoteSuccess = 0,
            GetReleaseNote_LatestVersion = 1,
            GetReleaseNote_Version_mismatch = 2,
        }
        /// <summary>
        /// Both version strings are copied from the page parameter once; ReleaseNoteTask parses
        /// them on every check.
        /// </summary>
        private string curFWVersion;
        private string curHardVersion;
        /// <summary>
        /// Release lists keyed by release name, as read from the server JSON.
        /// </summary>
        protected Dictionary<string, List<ReleaseNote>> ReleaseDict;
        public UpdateFirmwareViewModel(ModbusRtuMaster master, DevicePageParameter param) : base(master, param)
        {
            // With -1, IsLoading is false and DoubleProgress is -0.01.
            Progress = -1;
            this.curFWVersion = param.FwVersion;
            this.curHardVersion = param.HardVersion;
            // IsLoading is true only strictly between 0 and 100, so 0 and 100 both hide the busy
            // state.
            this.WhenAnyValue(x => x.Progress)
                .Select(p => p > 0 && p < 100)
                .Subscribe(b => IsLoading = b);

            // Maps a percentage to a 0–1 fraction, e.g. 45 becomes 0.45.
            this.WhenAnyValue(x => x.Progress)
                .Select(p => p / 100f)
                .Subscribe(dp => DoubleProgress = dp);

            this.WhenAnyValue(x => x.LatestSwVersion)
    .Select(p => !String.IsNullOrEmpty(p))
    .Subscribe(b => LastedSwVersionVisible = b);

            this.WhenAnyValue(x => x.BinName)
               .Subscribe(name => BinNameVisible = !String.IsNullOrEmpty(name));
            CheckUpdateCommand = ReactiveCommand.CreateFromTask(CheckUpdateImpl);
            // The command's can-execute follows LatestSwVersion, so a successful check must come
            // before any download.
            DownloadCommand = ReactiveCommand.CreateFromTask(DownloadImpl, this.WhenAnyValue(x => x.LatestSwVersion).Select(version => !String.IsNullOrEmpty(version)));
        }
        private int _progress;
        public int Progress
        {
            get => _progress;
            set
            {
                if (_progress == value) return;
                _progress = value;
                this.RaisePropertyChanged(PropertyChangedEventArgsCache.Progress);
            }
        }

        private string _latestSwVersion;
        public string LatestSwVersion
        {
            get => _latestSwVersion;
            set
            {
                if (String.Equals(_latestSwVersion, value, StringComparison.Ordinal)) return;
                _latestSwVersion = value;
                this.RaisePropertyChanged(PropertyChangedEventArgsCache.LatestSwVersion);
            }
        }
        public int index;
        private string _binName;

        public string BinName
        {
            get => _binName;
            set
            {
                if (String.Equals(_binName, value, StringComparison.Ordinal)) return;
                _binName = value;
                this.RaisePropertyChanged(PropertyChangedEventArgsCache.BinName);
            }
        }

        private bool _binNameVisible;
        public bool BinNameVisible
        {
            get => _binNameVisible;
            set
            {
                if (_binNameVisible == value) return;
                _binNameVisible = value;
                this.RaisePropertyChanged(PropertyChangedEventArgsCache.BinNameVisible);
            }
        }

        private bool _lastedSwVersionVisible;
        public bool LastedSwVersionVisible
        {
            get => _lastedSwVersionVisible;
            set
            {
                if (_lastedSwVersionVisible == value) return;
                _lastedSwVersionVisible = value;
                this.RaisePropertyChanged(PropertyChangedEventArgsCache.LastedSwVersionVisible);
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value) return;
                _isLoading = value;
                this.RaisePropertyChanged(PropertyChangedEventArgsCache.IsLoading);
            }
        }

        private double _doubleProgress;
        public double DoubleProgress
        {
            get => _doubleProgress;
            set
            {
                if (_doubleProgress == value) return;
                _doubleProgress = value;
                this.RaisePropertyChanged(PropertyChangedEventArgsCache.DoubleProgress);
            }
        }

        private ReactiveCommand _checkUpdateCommand;
        public ReactiveCommand CheckUpdateCommand
        {
            get => _checkUpdateCommand;
            set
            {
                if (object.Equals(_checkUpdateCommand, value)) return;
                _checkUpdateCommand = value;
                this.RaisePropertyChanged(PropertyChangedEventArgsCache.CheckUpdateCommand);
            }
        }

        private HttpClient _httpClient = new HttpClient(new HttpClientHandler());
        /// <summary>
        /// Wraps one network task in a loading dialog whose cancel button cancels the token source
        /// handed to the task. The dialog is disposed when the task finishes or throws.
        /// </summary>
        private async Task HttpTask(Func<CancellationTokenSource, Task> taskFunc, string title)
        {
            // Recreates the shared client if it is missing before any request uses it.
            if (_httpClient == null)
            {
                _httpClient = new HttpClient(new HttpClientHandler());
            }
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var src = new CancellationTokenSource();
            using (dialogs.Loading(title, () => src.Cancel(), Resources.G_Cancel))
            {
                await taskFunc(src);
            }
        }

        /// <summary>
        /// 获取网络数据
        /// </summary>
        public async Task<TReturn> HttpGetAsync<TReturn>(string url, CancellationToken token, string userName = null, string password = null) where TReturn : class
        {
            try
            {
                // An empty user name or password returns null without sending a request; null for
                // both means no authorization header is set.
                if (userName == string.Empty || password == string.Empty)
                {
                    return null;
                }
                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    // The header is set on the shared client, so it stays in place for every later
                    // request made through it.
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                                    "Basic", Convert.ToBase64String(SolrarioHttpclient.ConvertStringtoByteArray(userName, password)));
                }

                using (var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    using (var httpResponse = await this._httpClient.SendAsync(httpRequestMessage, token).ConfigureAwait(false))
                    {
                        // Any non-success status is reported to callers as null, the same as a
                        // network failure.
                        if (!httpResponse.IsSuccessStatusCode)
                        {
                            return null;
                        }
                        // Only string and byte[] results are supported; any other type argument
                        // yields null after the request completes.
                        if (typeof(TReturn) == typeof(String))
                        {
                            string returnValue;
                            returnValue = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return returnValue as TReturn;
                        }
                        else if ((typeof(TReturn) == typeof(Byte[])))
                        {
                            byte[] returnValue;
                            returnValue = await httpResponse.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            return returnValue as TReturn;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Cancellation from the loading dialog also ends up here, so callers see null and
                // show their "not reachable" message.
                LogUtil.Info(e.ToString());
                return null;
            }
        }
        /// <summary>
        /// Every release list from the server, in dictionary order; getReleaseNote searches it.
        /// </summary>
        List<List<ReleaseNote>> AllDevices;
        List<ReleaseNote> releaseNote;
        /// <summary>
        /// Returns the first release list whose first entry's pns contains this device's numeric
        /// product id, or null if none matches.
        /// </summary>
        private List<ReleaseNote> getReleaseNote()
        {
            int id = (int)this.ProductId;
            foreach (var item in AllDevices)
            {
                foreach (var i in item[0].pns)
                {
                    if (i == id)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        private async Task ReleaseNoteTask(CancellationTokenSource src)
        {
            //Http请求获取 release.json 文件
            string  root = await HttpGetAsync<string>(CloudSettings.FirmwareReleaseUrl, src.Token);
            // Null covers an HTTP error, a network failure and a cancelled dialog alike.
            if (root == null)
            {
                Mvx.Resolve<IUserDialogs>().Toast(Resources.UpdateFirmwareViewModel_Toast_NotReachServer);
                return;
            }
            try
            {
                ReleaseDict = JsonConvert.DeserializeObject<Dictionary<string, List<ReleaseNote>>>(root);
                if (ReleaseDict == null) return;
                // Each dictionary value is one product's list of releases, and the lists are
                // searched by product id.
                AllDevices = ReleaseDict.Values.ToList();
                releaseNote = getReleaseNote();
                // For SEN_54164, a failed id search falls back to a lookup by its release name.
                if (releaseNote != null || ProductId == ProductId.SEN_54164)
                {
                    if (releaseNote == null)
                    {
                        var name = ProductId.GetReleaseName();
                        ReleaseDict.TryGetValue(name, out releaseNote);
                    }
                    // For example, "v1r2r3" becomes "v1.2.3" and then "1.2.3" after the first
                    // character is dropped.
                    var curFWVer = new Version(curFWVersion.Replace('r', '.').Substring(1));
                    // The first character is dropped, so "V2.9" parses as 2.9 with an invariant
                    // culture.
                    var curHardVer = float.Parse(curHardVersion.Substring(1, curHardVersion.Length - 1), CultureInfo.InvariantCulture);
                    GetReleaseNoteResult result = GetReleaseNoteResult.GetReleaseNoteSuccess;
                    // The loop stops at the first entry whose platform fits the hardware. That
                    // entry either sets LatestSwVersion (newer) or reports the latest version (not
                    // newer). If every entry mismatches, the result stays as a mismatch; an empty
                    // list leaves success with no version set.
                    for (int i = 0; i < releaseNote.Count; i++)
                    {
                        result = GetReleaseNoteResult.GetReleaseNoteSuccess;
                        // index keeps the last entry examined, which DownloadTask later uses to
                        // pick the binary URL.
                        index = i;
                        var fileVer = new Version(releaseNote[i].version.Replace('r', '.').Substring(1));
                        if (releaseNote[i].plateform != null)
                        {
                            // An entry is skipped when its platform text contains "103" and the
                            // hardware is above 2.8, or contains "407" and the hardware is 2.8 or
                            // below.
                            if (((releaseNote[i].plateform.IndexOf("103") != -1) && (curHardVer > 2.8f))
                                || ((releaseNote[i].plateform.IndexOf("407") != -1) && (curHardVer <= 2.8f)))
                            {
                                result = GetReleaseNoteResult.GetReleaseNote_Version_mismatch;
                            }
                        }
                        if (result != GetReleaseNoteResult.GetReleaseNote_Version_mismatch)
                        {
                            //服务器版本是否高于本地版本
                            if (fileVer.CompareTo(curFWVer) > 0)
                            {
                                // Setting a non-empty version enables DownloadCommand and shows
                                // the version label through the subscriptions set up in the
                                // constructor.
                                LatestSwVersion = releaseNote[i].version;
                            }
                            else
                            {
                                //版本已为最新版本
                                result = GetReleaseNoteResult.GetReleaseNote_LatestVersion;
                                break;
                            }
                            if (result == GetReleaseNoteResult.GetReleaseNoteSuccess)
                            {
                                break;
                            }
                        }
                    }
                    IUserDialogs Dialogs = Mvx.Resolve<IUserDialogs>();
                    // On success no toast is shown; the visible newer version and the enabled
                    // download button are the result.
                    if (result == GetReleaseNoteResult.GetReleaseNote_LatestVersion)
                    {
                        //没有高版本固件，提示
                        Dialogs.Toast(String.Format(Resources.UpdateFirmwareViewModel_Toast_VerAvaliable, ProductId.GetFullName(), curFWVersion));
                        return;
                    }
                    else if (result == GetReleaseNoteResult.GetReleaseNote_Version_mismatch)
                    {
                        Dialogs.Toast(String.Format(Resources.UpdateFirmwareViewModel_Toast_Version_mismatch, ProductId.GetFullName()));
                        return;
                    }
                }
                else
                {
                    // This branch runs when no release list matches this product.
                    Mvx.Resolve<IUserDialogs>().Toast(String.Format(Resources.UpdateFirmwareViewModel_Toast_UpdateExist, ProductId.GetFullName()));
                }
            }

            catch (Exception)
            {
                // Any JSON, version-parsing or lookup exception during the check is caught here
                // and reported with this toast.
                Mvx.Resolve<IUserDialogs>().Toast(Resources.UpdateFirmwareViewModel_Toast_NotReachServer1005);
                return;
            }
        }

        private ReactiveCommand _downloadCommand;
        public ReactiveCommand DownloadCommand
        {
            get => _downloadCommand;
            set
            {
                if (object.Equals(_downloadCommand, value)) return;
                _downloadCommand = value;
                this.RaisePropertyChanged(PropertyChangedEventArgsCache.DownloadCommand);
            }
        }

        private async Task DownloadTask(CancellationTokenSource src)
        {
            // Does nothing unless a check has loaded the releases and found a newer version.
            if (ReleaseDict == null || String.IsNullOrEmpty(LatestSwVersion)) return;
            //Http请求  
            var binUrl = releaseNote[index].url;
            // The URL comes from the entry chosen by the last check, so a download always matches
            // the version that check displayed.
            _firmwareBin = await HttpGetAsync<byte[]>($"{binUrl}", src.Token);
            if (_firmwareBin == null)
            {
                Mvx.Resolve<IUserDialogs>().Alert(Resources.UpdateFirmwareViewModel_Alert_NotReachServer1006, Resources.UpdateFirmwareViewModel_Alert_DownLoadFail);
                return;
            }
            // Anything of 32 bytes or less is rejected as a failed verification, and BinName keeps
            // its previous value.
            if (_firmwareBin.Length <= 32)
            {
                Mvx.Resolve<IUserDialogs>().Alert(Resources.UpdateFirmwareViewModel_Alert_NotReachServer1007, Resources.UpdateFirmwareViewModel_Alert_VerifyFail);
                return;
            }
            var indexLast = binUrl.LastIndexOf('/');//最后一个'/'的下标
            // Takes the text after the last '/', e.g. ".../fw/app.bin" gives "app.bin"; without
            // any '/' the whole URL is used. Setting it also shows the file name label.
            BinName = binUrl.Substring(indexLast + 1, binUrl.Length - (indexLast + 1));
        }

        private ReactiveCommand _upgradeFirmwareCommand;
        public ReactiveCommand UpgradeFirmwareCommand
        {
            get => _upgradeFirmwareCommand;
            set
            {
                if (object.Equals(_upgradeFirmwareCommand, value)) return;
                _upgradeFirmwareCommand = value;
                this.RaisePropertyChanged(PropertyChangedEventArgsCache.UpgradeFirmwareCommand);
            }
        }

        /// <summary>
        /// Runs the release check under a loading dialog titled for checking the latest version.
        /// </summary>
        private Task CheckUpdateImpl()
        {
            return HttpTask(ReleaseNoteTask, Resources.UpdateFirmwareViewModel_Http_CheckLatest);
        }

        /// <summary>
        /// Runs the firmware download under a loading dialog titled for downloading.
        /// </summary>
        private Task DownloadImpl()
        {
            return HttpTask(DownloadTask, Resources.UpdateFirmwareViewModel_Http_DownLoading);
        }
    }
}
