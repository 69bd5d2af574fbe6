/*
 * Drives one device tab in one of two modes, chosen by the serial number. In log mode, StartTab
 * reads the device's record count. A log export method then pulls fixed 116-byte records one at a
 * time into the shared Points list, and ShareCommand turns Points into a CSV file and shares it.
 * In update mode, CheckUpdateCommand must run before DownloadCommand, because it sets the product
 * name, note index and LatestSwVersion that the download reads. The download then fills FirmBytes,
 * FileName and BinName, which enable the upgrade. DoUpgradeAsync sends the binary itself as YMODEM
 * blocks over the device stream, while SBinfileAction hands it to a boot helper object.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.File;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Plugin.Permissions.Abstractions;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using torsaTix.Cloud;
using torsaTix.Core.Resources;
using torsaTix.Core.ViewModels.SP7X9X4X;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Modbus.Boot;
using Xamarin.Essentials;
using Plugin.Permissions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace torsaTix.Core.ViewModels
{
    
    /// <summary>
    /// MA485DB 工具页面
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class Ma485dbSettingViewModel : ModbusDeviceTabViewModel
    {
        private string logsCount;
        private bool logsExportEnabled;
        private bool upgradeEnabled;
        private string curFWVersion;
        private string curHardVersion;
        private ReactiveUI.ReactiveCommand checkUpdateCommand;
        private ReactiveUI.ReactiveCommand downloadCommand;
        private ReactiveUI.ReactiveCommand upgradeFirmwareCommand;
        private string serialNum;
        private string nativePathName;
        private string shareTitle;
        private bool shareEnabled;
        private System.Net.Http.HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Sent twice by StartTab to ask the device for its record count; the second reply is read
        /// as a 4-byte unsigned integer.
        /// </summary>
        private string GetLogsCountCmd = "q\n";
        /// <summary>
        /// Start request for a log export: a getcount of 1440 formats to "U1440\n", telling the
        /// device how many records to send.
        /// </summary>
        private string SetQueryCountStartCmd = "U{0:D}\n";
        /// <summary>
        /// Written after each received record so the device moves on to the next one.
        /// </summary>
        private string AckCmd = "A";

        /// <summary>
        /// Release notes keyed by product name; ReleaseNoteTask fills it and DownloadTask reads the
        /// entry at [name][index].
        /// </summary>
        protected Dictionary<string, List<ReleaseNote>> ReleaseDict;

        private string latestSwVersion;
        /// <summary>
        /// Position of the chosen note in the list for name; ReleaseNoteTask leaves it at the last
        /// entry that is newer than the running firmware.
        /// </summary>
        private int index;
        /// <summary>
        /// Product key chosen by ReleaseNoteTask, "MA-485DB" or "MA-485DB_3"; DownloadTask uses it
        /// to look up ReleaseDict.
        /// </summary>
        private string name;
        /// <summary>
        /// Raw firmware download; DownloadTask copies it to FirmBytes only after the null and
        /// length checks pass.
        /// </summary>
        protected byte[] _firmwareBin;

        private string binName;

        private string[] exportItems;

        private int exportItemSelectIndex;

        private string _exportCondition;

        private MvxCommand _selectExportConditionCommand;

        /// <summary>
        /// Captions offered by SelectExportConditionCommand; their order matches ExportItems and
        /// the 0–4 index mapping in the log export methods.
        /// </summary>
        private readonly string C1 = Resources.Resources.G_Day;
        private readonly string C2 = Resources.Resources.G_Week;
        private readonly string C3 = Resources.Resources.G_Month;
        private readonly string C4 = Resources.Resources.G_Year;
        private readonly string C5 = Resources.Resources.G_AllLog;

        /// <summary>
        /// Records read from the device; each export clears it first, and GetCsvString reads it
        /// when sharing.
        /// </summary>
        List<Point> Points = new List<Point>();

        public Ma485dbSettingViewModel(ModbusRtuMaster ble, DevicePageParameter param):base(ble, param)
        {
            // The serial number, firmware version and hardware version come from the page
            // parameter. ReleaseNoteTask uses the serial number to pick the product key and the
            // firmware version to compare against server versions.
            serialNum = param.SerialNum;
            curFWVersion = param.FwVersion;
            curHardVersion = param.HardVersion;
            Header = Resources.Resources.ProbeSettingViewModel_Header;
            // A serial number containing "log" selects log mode; any other value selects update
            // mode. Only the commands of the chosen mode are created, and the other mode's command
            // properties stay null.
            if (param.SerialNum.Contains("log"))
            {
                LogsExportEnabled = true;
                UpgradeEnabled = false;
                // The command can run only while ShareEnabled is true, which the export methods
                // set once every requested record has arrived.
                ShareCommand = ReactiveCommand.Create( async () =>
                {
                    IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
                    PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                    // When storage access is missing, a rationale alert is shown first if the
                    // platform asks for one, then access is requested. The status from the request
                    // result replaces the checked status.
                    if (status != PermissionStatus.Granted)
                    {
                        if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                        {
                            await dialogs.AlertAsync(Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessText, Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessTitle, Resources.Resources.G_OK);
                        }
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                        if (results.ContainsKey(Permission.Storage))
                            status = results[Permission.Storage];
                    }
                    if (status == PermissionStatus.Granted)
                    {
                        try
                        {
                            IMvxFileStore fileStore = Mvx.IoCProvider.Resolve<IMvxFileStore>();
                            // The file name is ProductId followed by today's date in yyyy-MM-dd
                            // form; the file goes under the MyDocuments folder, and NativePathName
                            // holds the platform path that is shared.
                            string filename = $"{ProductId}-{DateTime.Now.ToString("yyyy-MM-dd")}.csv";
                            var path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + filename;
                            NativePathName = fileStore.NativePath(path);
                            ShareTitle = Resources.Resources.LevelDatalogViewModel_WriteFile_SharetTitle;

                            // The CSV is built from Points at share time, so it holds whatever the
                            // most recent export read.
                            string content = GetCsvString();
                            fileStore.WriteFile(path, content);

                        }
                        catch (System.Exception e)
                        {
                            // A failure while writing is only logged; the share request below
                            // still runs with the path set above.
                            LogUtil.Info(e);
                        }
                        ShareFileRequest shareFileRequest = new ShareFileRequest();
                        shareFileRequest.Title = this.ShareTitle;
                        shareFileRequest.File = new ShareFile(this.NativePathName);
                        Share.RequestAsync(shareFileRequest);
                        // The toast with the saved path appears only when not on iOS.
                        if (!isiOS)
                        {
                            dialogs.Toast($"{string.Format(Resources.Resources.LevelDatalogViewModel_Toast_DataExport, NativePathName)}");
                        }
                    }
                    else if (status != PermissionStatus.Unknown)
                    {
                        await dialogs.AlertAsync(Resources.Resources.LevelDatalogViewModel_Dialog_AccessDenied, Resources.Resources.LevelDatalogViewModel_Dialog_AccessDeniedHeader, Resources.Resources.G_OK);
                    }
                }, this.WhenAnyValue(x => x.ShareEnabled));

            }
            else
            {
                // Each update command runs inside HttpTask, which shows a cancellable loading
                // dialog for the duration.
                CheckUpdateCommand = ReactiveCommand.CreateFromTask(() => HttpTask(ReleaseNoteTask, Resources.Resources.UpdateFirmwareViewModel_Http_CheckLatest));

                // Enabled once LatestSwVersion is non-empty, which ReleaseNoteTask sets only when
                // the server lists a newer version.
                DownloadCommand = ReactiveCommand.CreateFromTask(() => HttpTask(DownloadTask, Resources.Resources.UpdateFirmwareViewModel_Http_DownLoading), this.WhenAnyValue(x => x.LatestSwVersion).Select(version => !string.IsNullOrEmpty(version)));
                // Enabled once BinName is non-empty, which a successful DownloadTask sets.
                UpgradeFirmwareCommand = ReactiveCommand.CreateFromTask(SBinfileAction, this.WhenAnyValue(x => x.BinName).Select(name => !string.IsNullOrEmpty(name)));
                LogsExportEnabled = false;
                UpgradeEnabled = true;
            }

        }

        /// <summary>
        /// 异步http请求
        /// </summary>
        /// <param name="url">访问路径</param>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="token"></param>
        /// <typeparam name="TReturn"></typeparam>
        /// <returns></returns>
        public async Task<TReturn> HttpGetAsync<TReturn>(string url, CancellationToken token,
            string userName = null,
            string password = null) where TReturn : class
        {
            // Sends a GET through the shared _httpClient and returns the body as a string or a
            // byte array, depending on TReturn. Every failure path returns null instead of
            // throwing.
            try
            {
                // Empty-string credentials return null without sending a request, while null
                // credentials skip authentication and request anonymously.
                if (userName == string.Empty || password == string.Empty)
                {
                    return null;
                }

                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    // The Basic header is set on the client's default headers, so it stays on
                    // every later request made through _httpClient.
                    _httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Basic",
                            Convert.ToBase64String(SolrarioHttpclient.ConvertStringtoByteArray(userName, password)));
                }

                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    using (HttpResponseMessage httpResponse =
                        await _httpClient.SendAsync(request, token).ConfigureAwait(false))
                    {
                        if (!httpResponse.IsSuccessStatusCode)
                        {
                            return null;
                        }

                        // Only string and byte[] bodies are read; any other TReturn gets null even
                        // after a successful response.
                        if (typeof(TReturn) == typeof(string))
                        {
                            return await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false) as TReturn;
                        }

                        if (typeof(TReturn) == typeof(byte[]))
                        {
                            return await httpResponse.Content.ReadAsByteArrayAsync().ConfigureAwait(false) as TReturn;
                        }
                    }
                }

                return null;

            }
            catch (Exception e)
            {
                // Exceptions, including cancellation through token from the loading dialog, are
                // logged and turned into null, so callers need only a null check.
                LogUtil.Info(e.ToString());
                return null;
            }

        }

        #region Command


        public string BinName
        {
            get
            {
                return binName;
            }

            set
            {
                if (string.Equals(binName, value, StringComparison.Ordinal))
                {
                    return;
                }

                binName = value;
                this.RaisePropertyChanged(nameof(BinName));
            }
        }

        private async Task DownloadTask(CancellationTokenSource src)
        {
            // Requires a prior successful ReleaseNoteTask, because name and index come from it;
            // without a newer version it returns quietly.
            if (ReleaseDict == null || string.IsNullOrEmpty(LatestSwVersion))
            {
                return;
            }

            string binUrl = ReleaseDict[name][index].url;
            _firmwareBin = await HttpGetAsync<byte[]>(url: binUrl, src.Token);

            if (_firmwareBin == null)
            {
                Mvx.Resolve<IUserDialogs>()
                    .Alert(Resources.Resources.UpdateFirmwareViewModel_Alert_NotReachServer1006, Resources.Resources.UpdateFirmwareViewModel_Alert_DownLoadFail);
                return;
            }

            // A body of 32 bytes or less counts as a failed verification, and nothing is stored in
            // FirmBytes.
            if (_firmwareBin.Length <= 32)
            {
                Mvx.Resolve<IUserDialogs>()
                    .Alert(Resources.Resources.UpdateFirmwareViewModel_Alert_NotReachServer1007, Resources.Resources.UpdateFirmwareViewModel_Alert_VerifyFail);
                return;
            }
            // FirmBytes and FileName are the inputs that DoUpgradeAsync and SBinfileAction send to
            // the device.
            FirmBytes = _firmwareBin;

            int lastIndex = binUrl.LastIndexOf('/');
            // Takes the last path segment of the URL, for example "a/b/fw.bin" gives "fw.bin".
            // Setting BinName enables UpgradeFirmwareCommand.
            BinName = binUrl.Substring(lastIndex + 1, binUrl.Length - (lastIndex + 1));

            FileName = BinName;
        }
        public byte[] FirmBytes;
        public string FileName;

        public string[] ExportItems
        {
            get { return exportItems; }
            set
            {
                // Array equality here compares references, so a new array with the same captions
                // still raises the change.
                if (object.Equals(this.ExportItems, value))
                {
                    return;
                }
                this.exportItems = value;
                this.RaisePropertyChanged(nameof(this.ExportItems));
            }
        }

        public int ExportItemSelectIndex
        {
            get { return exportItemSelectIndex; }
            set
            {
                if (exportItemSelectIndex == value)
                {
                    return;
                }
                exportItemSelectIndex = value;
                this.RaisePropertyChanged(nameof(this.ExportItemSelectIndex));
            }
        }

        public string ExportCondition
        {
            get { return this._exportCondition; }
            set
            {
                if (string.Equals(this._exportCondition, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._exportCondition = value;
                this.RaisePropertyChanged(nameof(this.ExportCondition));
                this.RaisePropertyChanged(() => this.ExportCondition);
            }
        }

        public MvxCommand SelectExportConditionCommand
        {
            get
            {
                // The command is built once on first access and reused after that.
                if (this._selectExportConditionCommand == null)
                {
                    this._selectExportConditionCommand = new MvxCommand(async () =>
                    {
                        // The chosen caption becomes ExportCondition, which DoGetLogsAsyncMobile
                        // maps back to an index by its position in ExportItems.
                        this.ExportCondition = await Mvx.Resolve<IUserDialogs>().ActionSheetAsync(Resources.Resources.G_SelectExportConditionText, C1, null, C1, C2,C3,C4,C5);
                    });
                }

                return this._selectExportConditionCommand;
            }
        }
        #endregion

        /// <summary>
        /// PAGE出现
        /// </summary>
        public override async Task StartTab()
        {
            // Runs the base tab start first, then resets the export choice to one day and fills
            // ExportItems in the same order as C1 to C5.
            await base.StartTab();
            ExportCondition = Resources.Resources.G_Day;
            ExportItems = new string[] {  Resources.Resources.G_Day, Resources.Resources.G_Week, Resources.Resources.G_Month,Resources.Resources.G_Year,Resources.Resources.G_AllLog };
            // The record count is queried only in log mode; update mode needs no device traffic
            // when the tab appears.
            if(LogsExportEnabled)
            {
                // Both timeouts are set to 5000 before the exchange, so a silent device fails
                // within the timeout instead of blocking.
                this.ModbusRtuMaster.StreamResource.ReadTimeout = 5000;
                this.ModbusRtuMaster.StreamResource.WriteTimeout = 5000;
                // The first exchange reads 2 bytes and drops the rest of the input. Only the
                // 4-byte reply to the second "q\n" is used as the count.
                await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(Encoding.ASCII.GetBytes(GetLogsCountCmd), 2, 0);
                this.ModbusRtuMaster.StreamResource.DiscardInBuffer();
                var ret = await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(Encoding.ASCII.GetBytes(GetLogsCountCmd), 4, 0);
                if (ret.Length == 4)
                {
                    var retuint = BitConverter.ToUInt32(ret, 0);
                    // The device count is reduced by one, with zero kept as zero. For example, the
                    // bytes 05 00 00 00 decode to 5 on a little-endian platform, so LogsCount
                    // becomes "4".
                    LogsCount = (retuint == 0 ? 0u : retuint - 1).ToString();
                }
                else
                {
                    // A short reply turns log mode off, which disables exporting, and the user is
                    // told the count could not be read.
                    LogsExportEnabled = false;
                    await Mvx.Resolve<IUserDialogs>().AlertAsync(Resources.Resources.G_GetLogCountFailed);
                }
            }
        }

        #region 四川人程序
        private string logProgressStr;
        public string LogsCount
        {
            get { return logsCount; }
            set
            {
                if (string.Equals(this.logsCount, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.logsCount = value;
                this.RaisePropertyChanged(nameof(this.LogsCount));
            }
        }

        public bool LogsExportEnabled
        {
            get { return logsExportEnabled; }
            set
            {
                if (logsExportEnabled == value)
                {
                    return;
                }

                logsExportEnabled = value;
                this.RaisePropertyChanged(nameof(this.LogsExportEnabled));
            }
        }

        public bool UpgradeEnabled
        {
            get { return upgradeEnabled; }
            set
            {
                if (upgradeEnabled == value)
                {
                    return;
                }

                upgradeEnabled = value;
                this.RaisePropertyChanged(nameof(this.UpgradeEnabled));
            }
        }

        /// <summary>
        /// Adds d seconds to the 1970-01-01 epoch passed through the current time zone's local
        /// conversion. For example, d = 3600 gives that epoch plus one hour.
        /// </summary>
        public static DateTime ConvertIntDateTime(double d)
        {
            DateTime time = DateTime.MinValue;
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            time = startTime.AddSeconds(d);
            return time;
        }

        /// <summary>
        /// The inverse of ConvertIntDateTime, measured from the same converted epoch, so the two
        /// round-trip.
        /// </summary>
        public static double ConvertDateTimeInt(DateTime time)
        {
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return (time - startTime).TotalSeconds;
        }

        /// <summary>
        /// Builds one CSV row: time, product number, product name, online flag and cleanness flag
        /// as byte values, then a name and a value for each of the five readings. Every field ends
        /// with a comma.
        /// </summary>
        private string Point2CsvString(Point p)
        {
            string ret = "";
            ret += ConvertIntDateTime(p.Timestamp).ToString("yyyy/MM/dd HH:mm:ss") + ",";
            ret += p.ProductNum.ToString() + ",";
            ret += p.ProductName + ",";
            ret += p.IsOnline.ToString() + ",";
            ret += p.IsCleanness.ToString() + ",";
            foreach (var r in p.Readings)
            {
                ret += r.RegName + ",";
                ret += r.Reading.ToString() + ",";
            }
            ret += "\n";
            return ret;
        }
        /// <summary>
        /// Copies the first Marshal.SizeOf(type) bytes into unmanaged memory and marshals them into
        /// the struct. Extra bytes are ignored, and a shorter array returns null. For Point the
        /// size is 116, which matches the record length read from the device.
        /// </summary>
        public static Object BytesToStuct(byte[] bytes, System.Type type)
        {
            //得到结构体的大小11
            int size = Marshal.SizeOf(type);
            //byte数组长度小于结构体的大小11
            if (size > bytes.Length)
            {
                //返回空
                return null;
            }
            //分配结构体大小的内容空间
            IntPtr structPtr = Marshal.AllocHGlobal(size);

            //将byte数组拷到分配好的内存空间
            Marshal.Copy(bytes, 0, structPtr, size);
            //将内存空间转换为目标结构体
            Object obj = Marshal.PtrToStructure(structPtr, type);

            //释放内存空间
            Marshal.FreeHGlobal(structPtr);

            //返回结构体
            return obj;
        }

        /// <summary>
        /// Export progress as a fraction from 0 to 1; LogProgress and LogProgressStr are derived
        /// from it.
        /// </summary>
        public float LogProgressPercent
        {
            get { return logProgressPercent; }
            set
            {
                if (logProgressPercent == value)
                {
                    return;
                }

                logProgressPercent = value;
                this.RaisePropertyChanged(nameof(this.LogProgressPercent));
            }
        }


        /// <summary>
        /// Whole-number percent of the export, for example 0.5 becomes 50.
        /// </summary>
        public int LogProgress
        {
            get { return logProgress; }
            set
            {
                if (logProgress == value)
                {
                    return;
                }

                logProgress = value;
                this.RaisePropertyChanged(nameof(this.LogProgress));
            }
        }


        public string LogProgressStr
        {
            get { return logProgressStr; }
            set
            {
                if (string.Equals(logProgressStr, value, StringComparison.Ordinal))
                {
                    return;
                }

                logProgressStr = value;
                this.RaisePropertyChanged(nameof(this.LogProgressStr));
            }
        }


        /// <summary>
        /// Cleared when an export starts and set again only after every requested record has
        /// arrived.
        /// </summary>
        public bool IsSaveEnabled
        {
            get { return isSaveEnabled; }
            set
            {
                if (isSaveEnabled == value)
                {
                    return;
                }

                isSaveEnabled = value;
                this.RaisePropertyChanged(nameof(this.IsSaveEnabled));
            }
        }

        /// <summary>
        /// Each read of this property returns a new command object wrapping DoGetLogsAsync.
        /// </summary>
        public ICommand LogExportCommand
        {
            get
            {
                return new MvxCommand(DoGetLogsAsync);
            }
        }
        /// <summary>
        /// Used for serial-style links. It sends the start request once, then for each record
        /// gathers exactly 116 bytes over up to five reads, marshals them into a Point and sends
        /// the ack. Share and save stay off until the loop completes.
        /// </summary>
        public async void DoGetLogsAsync()
        {
            ShareEnabled = IsSaveEnabled = false;
            Points.Clear();

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            // LogsCount holds the number set by StartTab, so StartTab must have succeeded before
            // an export.
            int logcount = int.Parse(LogsCount);

            int getcount = 0;
            // The counts equal the minutes in one day, 7 days, 30 days and 365 days; index 4 or
            // any other value exports every record.
            if(ExportItemSelectIndex == 0)
            {
                getcount = 1440;
            }
            else if(ExportItemSelectIndex == 1)
            {
                getcount = 60 * 24 * 7;
            }
            else if(ExportItemSelectIndex == 2)
            {
                getcount = 60 * 24 * 30;
            }
            else if (ExportItemSelectIndex == 3)
            {
                getcount = 60 * 24 * 365;
            }
            else
            {
                getcount = logcount;
            }

            // A request larger than the device holds is cut down to the device count after an
            // alert, for example 10080 for a week becomes 500 when only 500 records exist.
            if (getcount > logcount)
            {
                await dialogs.AlertAsync(Resources.Resources.Ma485dbSettingViewModelMsg0);
                getcount = logcount;
            }

            // 116 is the packed size of Point: 4 + 4 + 26 + 1 + 5 × 16 + 1.
            int pkglen = 116;
            this.ModbusRtuMaster.StreamResource.ReadTimeout = 5000;
            this.ModbusRtuMaster.StreamResource.WriteTimeout = 5000;
            // Stale input is dropped before the start request so the first record read is aligned
            // with the new transfer.
            this.ModbusRtuMaster.StreamResource.DiscardInBuffer();

            byte[] startcmd = Encoding.ASCII.GetBytes(string.Format(this.SetQueryCountStartCmd, getcount));
            await this.ModbusRtuMaster.StreamResource.WriteAsync(startcmd, 0, startcmd.Length, 0);

            this.LogProgress = 0;
            this.LogProgressPercent = 0;
            this.LogProgressStr = this.LogProgress.ToString() + "%";

            for (int index = 0; index < getcount; index++)
            {
                bool is1pkgrcvdone = false;
                int rcvRetries = 5;
                List<byte> packet = new List<byte>();
                // Partial chunks accumulate in packet across at most five reads, and a record
                // counts as received only when the total is exactly 116 bytes.
                while (!is1pkgrcvdone && rcvRetries-- > 0)
                {
                    byte[] ret = await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(null, pkglen, 0);
                    if (ret != null)
                    {
                        packet.AddRange(ret);
                        LogUtil.Info(string.Format("rcv len:{0:D}", ret.Length));
                    }
                    if (packet.Count == pkglen)
                    {
                        is1pkgrcvdone = true;
                    }
                }

                // Progress advances before the success check. For example, getcount 1440 and index
                // 719 give 720 / 1440 = 0.5, which becomes "50%".
                this.LogProgressPercent = (float)(index + 1) / (float)getcount;
                this.LogProgress = (int)(this.LogProgressPercent * 100.0);
                this.LogProgressStr = this.LogProgress.ToString() + "%";

                // A record that is still incomplete after five reads ends the export with share
                // and save left disabled.
                if (!is1pkgrcvdone)
                {
                    await dialogs.AlertAsync(Resources.Resources.Ma485dbSettingViewModelMsg1);
                    return;
                }

                LogUtil.Info(string.Format("pkg Index:{0:D}", index));


                Point onerecord = (Point)BytesToStuct(packet.ToArray(), typeof(Point));

                Points.Add(onerecord);
                // Input is discarded before the ack so that leftover bytes cannot merge into the
                // next record.
                this.ModbusRtuMaster.StreamResource.DiscardInBuffer();

                var ack = Encoding.ASCII.GetBytes(AckCmd);
                await this.ModbusRtuMaster.StreamResource.WriteAsync(ack, 0, ack.Length, 0);
            }

            ShareEnabled = IsSaveEnabled = true;
            await dialogs.AlertAsync(Resources.Resources.Ma485dbSettingViewModelMsg2);
        }

        /// <summary>
        /// Used for BLE links. The start request travels with the first read and the ack with every
        /// later read, so each record costs one exchange. The link delay is raised to 5000 for the
        /// transfer and restored on both exit paths.
        /// </summary>
        public async void DoGetLogsAsyncMobile()
        {
            torsaTix.Mldp.BleCharacteristic.SetMldpDelay(5000);
            ShareEnabled = IsSaveEnabled = false;
            Points.Clear();

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            int logcount = int.Parse(LogsCount);

            int getcount = 0;
            // The index comes from the position of ExportCondition in ExportItems; a caption not
            // in the list gives -1, which falls to the export-all branch.
            ExportItemSelectIndex = ExportItems.ToList().IndexOf(ExportCondition);
            if (ExportItemSelectIndex == 0)
            {
                getcount = 1440;
            }
            else if (ExportItemSelectIndex == 1)
            {
                getcount = 60 * 24 * 7;
            }
            else if (ExportItemSelectIndex == 2)
            {
                getcount = 60 * 24 * 30;
            }
            else if (ExportItemSelectIndex == 3)
            {
                getcount = 60 * 24 * 365;
            }
            else
            {
                // Export all
                getcount = logcount;
            }

            if (getcount > logcount)
            {
                await dialogs.AlertAsync(Resources.Resources.Ma485dbSettingViewModelMsg0);
                getcount = logcount;
            }



            int pkglen = 116;
            this.ModbusRtuMaster.StreamResource.ReadTimeout = 5000;
            this.ModbusRtuMaster.StreamResource.WriteTimeout = 5000;
            this.ModbusRtuMaster.StreamResource.DiscardInBuffer();

            // The start request is only built here; it goes out together with the first read in
            // the loop.
            byte[] startcmd = Encoding.ASCII.GetBytes(string.Format(this.SetQueryCountStartCmd, getcount));

            this.LogProgress = 0;
            this.LogProgressPercent = 0;
            this.LogProgressStr = this.LogProgress.ToString() + "%";

            int badpakgcount = 0;
            for (int index = 0; index < getcount; index++)
            {
                byte[] ret;
                if(index == 0)
                {
                    ret = await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(startcmd, pkglen, 0);
                }
                else
                {
                    ret = await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(Encoding.ASCII.GetBytes(AckCmd), pkglen, 0);
                }

                // Only a reply of exactly 116 bytes becomes a record, and progress moves only on
                // such replies.
                if (ret != null && ret.Length == pkglen)
                {
                    this.LogProgressPercent = (float)(index + 1) / (float)getcount;
                    this.LogProgress = (int)(this.LogProgressPercent * 100.0);
                    this.LogProgressStr = this.LogProgress.ToString() + "%";

                    LogUtil.Info(string.Format("pkg Index:{0:D}", index));

                    Point onerecord = (Point)BytesToStuct(ret, typeof(Point));
                    Points.Add(onerecord);
                }
                else
                {
                    // After a bad reply the loop waits 100 ms and discards input. The index still
                    // advances, so the next pass sends an ack rather than repeating the request.
                    badpakgcount++;
                    await Task.Delay(100);
                    this.ModbusRtuMaster.StreamResource.DiscardInBuffer();
                    LogUtil.Info(string.Format("pkg Index:{0:D} bad pkg:{1:D}", index, badpakgcount));
                }

                // One bad reply is tolerated; a second ends the export with share and save left
                // disabled.
                if (badpakgcount > 1)
                {
                    await dialogs.AlertAsync(Resources.Resources.Ma485dbSettingViewModelMsg1);
                    torsaTix.Mldp.BleCharacteristic.SetMldpDelayToDefault();
                    return;
                }

            }

            torsaTix.Mldp.BleCharacteristic.SetMldpDelayToDefault();
            ShareEnabled = IsSaveEnabled = true;
            await dialogs.AlertAsync(Resources.Resources.Ma485dbSettingViewModelMsg2);
        }

        /// <summary>
        /// Prepends a header line to one row per Point from Point2CsvString; an empty Points list
        /// yields only the header.
        /// </summary>
        public string GetCsvString()
        {
            string csv = "Datetime,PN,Device Name,Clean Index\n";
            foreach (var item in Points)
            {
                csv += Point2CsvString(item);
            }
            return csv;
        }

        public ReactiveCommand ShareCommand
        {
            get { return this.shareCommand; }
            set
            {
                if (object.Equals(this.ShareCommand, value))
                {
                    return;
                }
                this.shareCommand = value;
                this.RaisePropertyChanged(nameof(this.ShareCommand));
            }
        }

        /// <summary>
        /// Layout of one device record, packed to 1 byte so that Marshal.SizeOf gives 116 and the
        /// fields follow the wire bytes in order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Point
        {
            /// <summary>
            /// Seconds since the epoch, turned into text by ConvertIntDateTime.
            /// </summary>
            public UInt32 Timestamp;

            public UInt32 ProductNum;

            /// <summary>
            /// Fixed 26-byte ANSI field read as a string.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 26)]
            public String ProductName;

            public byte IsOnline;

            /// <summary>
            /// Exactly five readings of 16 bytes each: a 12-byte name followed by a 4-byte float.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public RegReading_t[] Readings;

            public byte IsCleanness;

        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct RegReading_t
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public String RegName;

            public float Reading;

        }
        #endregion

        #region of crc
        /// <summary>
        /// CRC-16 with polynomial 0x1021, processed MSB first with an initial value of 0, as used
        /// for YMODEM blocks. For example, the single byte 0x01 gives 0x1021 and an empty array
        /// gives 0.
        /// </summary>
        public Int16 ComputeCRC(byte[] bufDate)
        {
            short crc = 0;
            for (int i = 0; i < bufDate.Length; i++)
            {
                // Each byte is XORed into the high half before eight shift steps; when bit 15 is
                // set, the shift is followed by an XOR with 0x1021.
                crc = (short)(crc ^ (bufDate[i] << 8));
                for (int k = 8; k != 0; k--)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (short)((crc << 1) ^ 0x1021);
                    }
                    else
                    {
                        crc = (short)(crc << 1);
                    }
                }
            }
            return crc;
        }
        #endregion

        #region BytesReadHelper

        /// <summary>
        /// Hands out the firmware in consecutive chunks, removing each chunk from its internal list
        /// as it is read.
        /// </summary>
        private class BytesReadHelper
        {
            private List<byte> Bytes;

            private int index;

            public BytesReadHelper(byte[] bytes)
            {
                Bytes = new List<byte>();
                Bytes.AddRange(bytes);
            }

            /// <summary>
            /// Copies up to length bytes into the start of the buffer, removes them and returns the
            /// count. With a 2500-byte file and length 1024, the calls return 1024, 1024, 452 and
            /// then 0. Bytes beyond the count keep their earlier contents.
            /// </summary>
            public int Read(byte[] bufffer, int offset, int length)
            {
                int sendlen;
                if (Bytes.Count >= length)
                {
                    for (int i = 0; i < length; i++)
                    {
                        bufffer[i] = Bytes[i];
                    }
                    Bytes.RemoveRange(0, length);
                    sendlen = length;
                }
                else if (Bytes.Count > 0)
                {
                    for (int i = 0; i < Bytes.Count; i++)
                    {
                        bufffer[i] = Bytes[i];
                    }
                    sendlen = Bytes.Count;
                    Bytes.RemoveRange(0, Bytes.Count);

                }
                else
                {
                    sendlen = 0;
                }

                return sendlen;
            }

        }
        #endregion

        /// <summary>
        /// Sends FirmBytes as YMODEM through a state machine. START sends block 0 with the name and
        /// size, TXING sends 1024-byte blocks, and END sends EOT and an empty block 0. Any missing
        /// or unexpected reply moves to EXIT.
        /// </summary>
        public async void DoUpgradeAsync()
        {
            UpgradeProgressPercent = 0;
            UpgradeProgress = 0;
            UpgradeProgressStr = UpgradeProgress.ToString() + "%";
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            if (FirmBytes == null || FirmBytes.Length == 0 || string.IsNullOrEmpty(FileName))
            {
                await dialogs.AlertAsync(Resources.Resources.File_Bin_error);
                return;
            }
            // A single byte 0x55 goes out before the state machine starts, and any reply to it is
            // not examined.
            await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(new byte[] { 0x55 });

            BytesReadHelper bytesReadHelper = new BytesReadHelper(FirmBytes);
            byte SOH = 0x01;
            byte STX = 0x02;
            byte EOT = 0x04;
            byte ACK = 0x06;
            byte NAK = 0x15;
            byte C = 0x43;
            // Block sequence number: 0 for the header block, then incremented per block. As a byte
            // it wraps from 255 to 0.
            byte serialNum = 0X00;
            List<byte> Txlist = new List<byte>();
            byte[] TXbuf = new byte[1024];
            string FileSizeStr = FirmBytes.Length.ToString();
            string FileNameStr = FileName;
            byte[] fileSizeByte = System.Text.Encoding.Default.GetBytes(FileSizeStr);
            byte[] fileNameByte = System.Text.Encoding.Default.GetBytes(FileNameStr);
            TxStatus status;
            bool updated = false;
            status = TxStatus.START;
            while (status != TxStatus.EXIT)
            {
                switch (status)
                {
                    case TxStatus.START:
                        #region start
                        // START waits for one byte. No byte ends the transfer, and any byte other
                        // than 'C' keeps the state at START, so the next pass reads again.
                        byte[] rxbuf = await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(null, 1);
                        if (rxbuf == null || rxbuf.Length == 0)
                        {
                            status = TxStatus.EXIT;
                        }
                        else if (rxbuf.Length >= 1 && rxbuf[0] == C)
                        {
                            // Block 0 is the header SOH, 0 and 0xFF, then 128 bytes holding the
                            // file name, a NUL, the size as decimal text and zero padding, then a
                            // big-endian CRC.
                            byte[] pktHeader = new byte[3];
                            pktHeader[0] = SOH;
                            pktHeader[1] = serialNum;
                            pktHeader[2] = (byte)~serialNum;
                            await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(pktHeader);
                            Txlist.Clear();
                            Txlist.AddRange(fileNameByte);
                            Txlist.Add(0x00);
                            Txlist.AddRange(fileSizeByte);
                            while (Txlist.Count < 128)
                            {
                                Txlist.Add(0x00);
                            }
                            await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(Txlist.ToArray());
                            Int16 crc = ComputeCRC(Txlist.ToArray());
                            byte[] pktfooter = new byte[2];
                            pktfooter[0] = (byte)(crc >> 8);
                            pktfooter[1] = (byte)(crc);
                            await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(pktfooter);

                            rxbuf = await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(null, 2);
                            // The receiver must answer ACK followed by 'C' before data blocks
                            // start; otherwise START reads another byte.
                            if (rxbuf != null && rxbuf.Length >= 2 && rxbuf[0] == ACK && rxbuf[1] == 'C')
                            {
                                status = TxStatus.TXING;
                                serialNum++;
                            }
                        }
                        #endregion
                        break;
                    case TxStatus.TXING:
                        #region tx
                        for (int i = 0; i < 1024; i++)
                        {
                            // 0x1A fills the block first, so the unused tail of the last short
                            // chunk is padded with it.
                            TXbuf[i] = 0x1A;
                        }
                        // A read of 0 means all bytes were sent, and the state moves to END.
                        int readlen = bytesReadHelper.Read(TXbuf, 0, 1024);
                        if (readlen > 0)
                        {
                            byte[] pktHeader = new byte[3];
                            pktHeader[0] = STX;
                            pktHeader[1] = serialNum;
                            pktHeader[2] = (byte)~serialNum;
                            await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(pktHeader);
                            // The sequence number is incremented right after the header goes out,
                            // so the progress below uses the next block number.
                            serialNum++;
                            await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(TXbuf);

                            Int16 crc = ComputeCRC(TXbuf);
                            byte[] pktfooter = new byte[2];
                            pktfooter[0] = (byte)(crc >> 8);
                            pktfooter[1] = (byte)(crc);
                            await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(pktfooter);

                            rxbuf = await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(null, 1);
                            if (rxbuf != null && rxbuf.Length == 1 && rxbuf[0] == ACK)
                            {
                                // The progress fraction is 1024 × serialNum / file length. For
                                // example, a 2500-byte file gives 2048 / 2500 ≈ 0.82 after the
                                // first block. The ratio can exceed 1 near the end, so the percent
                                // is capped at 100.
                                UpgradeProgressPercent = 1024.0f * serialNum / FirmBytes.Length;
                                int percent = (int)(UpgradeProgressPercent * 100);
                                LogUtil.Info("progress:  " + percent);
                                if (percent > 100)
                                    percent = 100;
                                UpgradeProgress = percent;
                                UpgradeProgressStr = UpgradeProgress.ToString() + "%";
                            }
                            else
                            {
                                status = TxStatus.EXIT;
                            }
                        }
                        else
                        {
                            status = TxStatus.END;
                        }
                        #endregion
                        break;
                    case TxStatus.END:
                        #region end
                        // EOT must be answered with ACK. A NAK leads to a second EOT that must
                        // then be acknowledged.
                        byte[] Eot = new byte[1];
                        Eot[0] = EOT;
                        await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(Eot);
                        rxbuf = await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(null, 1);
                        if (rxbuf != null && rxbuf.Length == 1 && rxbuf[0] == ACK)
                        {
                            // The update counts as done once EOT is acknowledged; the closing
                            // empty block follows, and its reply does not change the result.
                            updated = true;
                            // The empty block 0 (SOH, 00, FF, 128 zero bytes and a CRC) tells the
                            // receiver that no further file follows.
                            byte[] pktHeader = new byte[3];
                            pktHeader[0] = SOH;
                            pktHeader[1] = 0x00;
                            pktHeader[2] = 0xff;
                            await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(pktHeader);

                            byte[] laspkt = new byte[128];
                            for (int i = 0; i < 128; i++)
                            {
                                laspkt[i] = 0;
                            }
                            await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(laspkt);

                            Int16 crc = ComputeCRC(laspkt);
                            byte[] pktfooter = new byte[2];
                            pktfooter[0] = (byte)(crc >> 8);
                            pktfooter[1] = (byte)(crc);
                            await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(pktfooter);

                            rxbuf = await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(null, 1);
                            if (rxbuf.Length == 1 && rxbuf[0] == ACK)
                            {
                                status = TxStatus.EXIT;
                            }
                            else
                            {
                                status = TxStatus.EXIT;
                            }
                        }
                        else if (rxbuf != null && rxbuf.Length == 1 && rxbuf[0] == NAK)
                        {
                            // Second EOT after a NAK; the same closing empty block is sent when it
                            // is acknowledged.
                            await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(Eot);
                            rxbuf = await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(null, 1);
                            if (rxbuf != null && rxbuf.Length == 1 && rxbuf[0] == ACK)
                            {
                                updated = true;
                                byte[] pktHeader = new byte[3];
                                pktHeader[0] = SOH;
                                pktHeader[1] = 0x00;
                                pktHeader[2] = 0xff;
                                await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(pktHeader);


                                byte[] laspkt = new byte[128];
                                for (int i = 0; i < 128; i++)
                                {
                                    laspkt[i] = 0;
                                }
                                await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(laspkt);

                                Int16 crc = ComputeCRC(laspkt);
                                byte[] pktfooter = new byte[2];
                                pktfooter[0] = (byte)(crc >> 8);
                                pktfooter[1] = (byte)(crc);
                                await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(pktfooter);

                                rxbuf = await this.ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(null, 1);
                                if (rxbuf.Length == 1 && rxbuf[0] == ACK)
                                {
                                    status = TxStatus.EXIT;
                                }
                                else
                                {
                                    status = TxStatus.EXIT;
                                }
                            }
                            else
                            {
                                status = TxStatus.EXIT;
                            }
                        }
                        else
                        {
                            status = TxStatus.EXIT;
                        }
                        #endregion
                        break;
                    default:
                        break;

                }
            }
            // The success alert appears only when EOT was acknowledged; failures exit without a
            // message.
            if (updated)
            {
                await dialogs.AlertAsync(Resources.Resources.firmware_updated);
            }
        }

        /// <summary>
        /// Upgrade path for UpgradeFirmwareCommand. It passes the file name, length and bytes to
        /// MA485DBYmodemBoot and maps its 0–100 progress callback onto the upgrade progress
        /// properties.
        /// </summary>
        private async Task SBinfileAction()
        {
            UpgradeProgress = 0;
            UpgradeProgressPercent = 0;
            UpgradeProgressStr = UpgradeProgress.ToString() + "%";
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            if (FirmBytes?.Length == 0 || FileName?.Length <= 0)
                dialogs.Toast(Resources.Resources.File_Bin_error);
            else
            {
                torsaTix.Modbus.Boot.MA485DBYmodemBoot boot = new Modbus.Boot.MA485DBYmodemBoot(ModbusRtuMaster.StreamResource);
                // The link delay is raised to 5000 for the transfer and restored to the default
                // after it returns.
                torsaTix.Mldp.BleCharacteristic.SetMldpDelay(5000);
                // YmodemAsync returns 0 when the transfer succeeded.
                int ret = await boot.YmodemAsync(FileName, FirmBytes.Length, FirmBytes, (int progress) =>
                 {
                     // Progress arrives as a percent; for example, 40 gives a fraction of 0.4, a
                     // value of 40 and "40%".
                     UpgradeProgressPercent = progress / 100f;
                     UpgradeProgress = progress;
                     UpgradeProgressStr = UpgradeProgress.ToString() + "%";
                 });
                torsaTix.Mldp.BleCharacteristic.SetMldpDelayToDefault();
                dialogs.Toast(ret == 0 ? Resources.Resources.firmware_updated : Resources.Resources.UserDialog_Fail);
            }

        }

        /// <summary>
        /// Each read returns a new command wrapping DoGetLogsAsyncMobile.
        /// </summary>
        public ICommand LogExportCommandMobile
        {
            get
            {
                return new MvxCommand(DoGetLogsAsyncMobile);
            }
        }
        #region Upgrade

        /// <summary>
        /// 升级
        /// </summary>
        public ICommand UpgradeCommand
        {
            get
            {
                // Each read returns a new command wrapping DoUpgradeAsync, the hand-built YMODEM
                // sender.
                return new MvxCommand(DoUpgradeAsync);
            }
        }
        public string NativePathName
        {
            get
            {
                return nativePathName;
            }

            protected set
            {
                if (string.Equals(nativePathName, value, StringComparison.Ordinal))
                {
                    return;
                }

                nativePathName = value;
                this.RaisePropertyChanged(nameof(NativePathName));
            }
        }

        public string ShareTitle
        {
            get
            {
                return shareTitle;
            }

            protected set
            {
                if (string.Equals(shareTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                shareTitle = value;
                this.RaisePropertyChanged(nameof(ShareTitle));
            }
        }

        /// <summary>
        /// 是否可以分享
        /// </summary>
        public bool ShareEnabled
        {
            get { return shareEnabled; }
            set
            {
                if (shareEnabled == value)
                {
                    return;
                }

                shareEnabled = value;
                this.RaisePropertyChanged(nameof(this.ShareEnabled));
            }
        }


        /// <summary>
        /// 检查更新命令
        /// </summary>
        public ReactiveCommand CheckUpdateCommand
        {
            get { return this.checkUpdateCommand; }
            set
            {
                if (object.Equals(this.checkUpdateCommand, value))
                {
                    return;
                }
                this.checkUpdateCommand = value;
                this.RaisePropertyChanged(nameof(this.CheckUpdateCommand));
            }
        }

        /// <summary>
        /// 下载命令
        /// </summary>
        public ReactiveCommand DownloadCommand
        {
            get { return this.downloadCommand; }
            set
            {
                if (object.Equals(this.downloadCommand, value))
                {
                    return;
                }
                this.downloadCommand = value;
                this.RaisePropertyChanged(nameof(this.DownloadCommand));
            }
        }

        /// <summary>
        /// 升级固件命令
        /// </summary>
        public ReactiveCommand UpgradeFirmwareCommand
        {
            get { return this.upgradeFirmwareCommand; }
            set
            {
                if (object.Equals(this.upgradeFirmwareCommand, value))
                {
                    return;
                }
                this.upgradeFirmwareCommand = value;
                this.RaisePropertyChanged(nameof(this.UpgradeFirmwareCommand));
            }
        }

        /// <summary>
        /// 最新软件版本
        /// </summary>
        public string LatestSwVersion
        {
            get 
            {
                return latestSwVersion;
            }

            set
            {
                if (string.Equals(latestSwVersion, value, StringComparison.Ordinal))
                {
                    return;
                }

                latestSwVersion = value;
                this.RaisePropertyChanged(nameof(LatestSwVersion));
            }
        }
        /// <summary>
        /// Runs a network step inside a loading dialog whose cancel button cancels the token passed
        /// to the step. Disposing the dialog handle closes it once the step ends.
        /// </summary>
        private async Task HttpTask(Func<CancellationTokenSource, Task> taskFunc, string title)
        {
            if (_httpClient == null)
            {
                _httpClient = new HttpClient();
            }
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            var src = new CancellationTokenSource();
            using (dialogs.Loading(title, () => src.Cancel(), Resources.Resources.G_Cancel))
            {
                await taskFunc.Invoke(src);
            }
        }

        /// <summary>
        /// 获取 发布说明
        /// </summary>
        private async Task ReleaseNoteTask(CancellationTokenSource src)
        {
            // Fetches the release list from CloudSettings.FirmwareReleaseUrl; a null result means
            // no usable response and ends with a toast.
            string json = await HttpGetAsync<string>(CloudSettings.FirmwareReleaseUrl, src.Token);

            if (json == null)
            {
                Mvx.Resolve<IUserDialogs>().Toast(Resources.Resources.UpdateFirmwareViewModel_Toast_NotReachServer);
                return;
            }

            try
            {
                ReleaseDict = JsonConvert.DeserializeObject<Dictionary<string, List<ReleaseNote>>>(json);
                if (ReleaseDict != null)
                {
                    // A serial number containing "V2" selects the "MA-485DB_3" entry; otherwise
                    // "MA-485DB" is used.
                    name = "MA-485DB";
                    if (serialNum.Contains("V2"))
                    {
                        name = "MA-485DB_3";
                    }
                    if (ReleaseDict.TryGetValue(name, out List<ReleaseNote> notes))
                    {
                        for (int i = 0; i < notes.Count; i++)
                        {
                            // Versions are normalised by turning 'r' into '.' and dropping the
                            // first character. For example, "v1r2" becomes "1.2" before
                            // comparison.
                            var curVer = new Version(curFWVersion.Replace('r', '.').Substring(1));
                            var serverVer = new Version(notes[i].version.Replace('r', '.').Substring(1));
                            // Every note newer than the running firmware overwrites index and
                            // LatestSwVersion, so the last newer entry in list order is kept.
                            if (serverVer.CompareTo(curVer) > 0)
                            {
                                index = i;
                                LatestSwVersion = notes[i].version;
                            }
                            else
                            {
                                Mvx.Resolve<IUserDialogs>()
                                    .Toast(
                                        $"{string.Format(Resources.Resources.UpdateFirmwareViewModel_Toast_VerAvaliable, ProductId.GetFullName(), curFWVersion)}");
                            }
                        }
                    }
                    else
                    {
                        Mvx.Resolve<IUserDialogs>()
                            .Toast(string.Format(Resources.Resources.UpdateFirmwareViewModel_Toast_UpdateExist, ProductId.GetFullName()));
                    }
                }
            }
            catch (Exception)
            {
                // JSON errors and version-parsing errors both end here with the same toast.
                Mvx.Resolve<IUserDialogs>().Toast(Resources.Resources.UpdateFirmwareViewModel_Toast_NotReachServer1005);
            }
        }
        /// <summary>
        /// States of DoUpgradeAsync: handshake and header block, data blocks, end of transfer, and
        /// loop exit.
        /// </summary>
        private enum TxStatus
        {
            START,
            TXING,
            END,
            EXIT
        }

        #endregion

        /// <summary>
        /// Upgrade progress as a fraction; DoUpgradeAsync and SBinfileAction both reset it to 0
        /// before sending.
        /// </summary>
        public float UpgradeProgressPercent
        {
            get { return upgradeProgressPercent; }
            set
            {
                if (upgradeProgressPercent == value)
                {
                    return;
                }

                upgradeProgressPercent = value;
                this.RaisePropertyChanged(nameof(this.UpgradeProgressPercent));
            }
        }
        
        public int UpgradeProgress
        {
            get { return upgradeProgress; }
            set
            {
                if (upgradeProgress == value)
                {
                    return;
                }

                upgradeProgress = value;
                this.RaisePropertyChanged(nameof(this.UpgradeProgress));
            }
        }

        public string UpgradeProgressStr
        {
            get { return upgradeProgressStr; }
            set
            {
                if (string.Equals(upgradeProgressStr, value, StringComparison.Ordinal))
                {
                    return;
                }

                upgradeProgressStr = value;
                this.RaisePropertyChanged(nameof(this.UpgradeProgressStr));
            }
        }

        private float logProgressPercent;



        private int logProgress;


        private bool isSaveEnabled;


        private ReactiveCommand shareCommand;

        private float upgradeProgressPercent;


        private int upgradeProgress;

        private string upgradeProgressStr;
    }
}
