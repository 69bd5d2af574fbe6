/*
 * Reads datalog records from a Modbus device one at a time into an observable list, and lets the
 * user share them as a CSV file or upload them as JSON. DisplayRecordsTask clears the list and
 * runs ReadRecordsTask, which reads each record through RereadDateLog with retries. It then
 * publishes whether any records exist to _exportEnabled, the subject that enables or disables the
 * share command. Subclasses supply the CSV rows and text, and may override how records are added,
 * what is uploaded and what runs at the start and end of a read. The canReading flag stops two
 * reads from overlapping, and readFailCount is shared across records, with each success resetting
 * it.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive.Subjects;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CsvHelper;
using CsvHelper.Configuration;
using torsaTix.Core.Resources;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.File;
using ReactiveUI;
using torsaTix.Model;
using torsaTix.Model.SubFuncCode;
using torsaTix.Modbus;
using torsaTix.Modbus.SubFuncCode;
using Xamarin.Essentials;

namespace torsaTix.Core.ViewModels.SP7X9X4X
{
    [Preserve(AllMembers = true)]
    public abstract class SpDatalogFileXFViewModel : DevicePageViewModel
    {
        private LogFileName _logFileName;
        /// <summary>
        /// Starts false, so ShareRecordsCommand stays disabled until a DisplayRecordsTask run
        /// leaves records in the list.
        /// </summary>
        private BehaviorSubject<bool> _exportEnabled = new BehaviorSubject<bool>(false);
        protected ModbusRtuSfcMaster ModbusRtuSfcMaster;

        public SpDatalogFileXFViewModel(ModbusRtuDevice modbusDevice, DevicePageParameter param,
            SystemParam system) : base(
            Mvx.Resolve<IMvxNavigationService>())
        {
            // The null-conditional access and the as-cast leave the field null for a null device
            // or for a master of another type; ReadRecordsTask then returns without reading.
            ModbusRtuSfcMaster = modbusDevice?.ModbusRtuMaster as ModbusRtuSfcMaster;
            // Reads start enabled; ReadRecordsTask clears this flag while a read is running.
            canReading = true;
            if (param != null)
            {
                Prepare(param);
            }

            if (system != null)
            {
                SetSystemParam(system);
                // Without a system parameter this is never set, so DatalogReadable stays false and
                // DatalogInfoVisible ends up true.
                DatalogReadable = ProductId.AppBootableDatalogReadable(system.SoftVersion);
            }

            // Bootable 是否有 Datalog 认识
            DatalogInfoVisible = !DatalogReadable;

            DatalogRecordList = new ObservableCollection<DatalogRecord>();

            DisplayRecordsCommand = ReactiveCommand.CreateFromTask(DisplayRecordsTask);
            // Storage permission is checked first and requested only when it is not granted, with
            // a rationale alert beforehand when the platform asks for one; the file is written and
            // shared only if the final status is Granted.
            ShareRecordsCommand = ReactiveCommand.Create<Task>(async () =>
            {
                var userDialogs = Mvx.Resolve<IUserDialogs>();
                // 应 app fotos 要求添加使用权限
                var status =
                    await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission
                        .Storage);

                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(
                        Plugin.Permissions.Abstractions.Permission.Storage))
                    {
                        // Prompt the user with additional information as to why the permission is needed
                        await userDialogs.AlertAsync(Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessText, Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessTitle, Resources.Resources.G_OK);
                    }

                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions
                        .Permission.Storage);

                    //Best practice to always check that the key exists
                    if (results.ContainsKey(Plugin.Permissions.Abstractions.Permission.Storage))
                        status = results[Plugin.Permissions.Abstractions.Permission.Storage];
                }

                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    WriteRecordsFile();
                    // NativePathName and ShareTitle are filled in by WriteRecordsFile just above,
                    // so that call has to come before this request is built.
                    var shareFileRequest = new ShareFileRequest
                    {
                        Title = ShareTitle, File = new ShareFile(NativePathName)
                    };
                    Share.RequestAsync(shareFileRequest);
                    userDialogs.Toast(string.Format(Resources.Resources.LevelDatalogViewModel_Toast_DataExport,
                        NativePathName));
                }
                else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                {
                    await userDialogs.AlertAsync(Resources.Resources.SpDatalogFileXFViewModel_Alert_DeniedText,
                        Resources.Resources.LevelDatalogViewModel_Dialog_AccessDeniedHeader, Resources.Resources.G_OK);
                }
            }, _exportEnabled);

            Upload2ServerCommand = ReactiveCommand.Create<Task>(DoUpload2Server);
        }

        /// <summary>
        /// Writes the subclass's rows through CsvHelper into csvFileName, formatting values with
        /// the current culture and writing no header row.
        /// </summary>
        public void WriteCsvFile(string csvFileName)
        {
            var fileStore = Mvx.Resolve<IMvxFileStore>();

            // The folder is created first, so a path under "torsaTix" can be written on a fresh
            // install.
            fileStore.EnsureFolderExists("torsaTix");

            fileStore.WriteFile(csvFileName, stream =>
            {
                using (var writeStream = new StreamWriter(stream))
                {
                    var config = new CsvConfiguration(global::System.Globalization.CultureInfo.CurrentCulture)
                        {HasHeaderRecord = false};
                    var csv = new CsvWriter(writeStream, config);
                    WriteRecordsToCsv(csv);
                    // Flush moves the buffered rows into the StreamWriter before the using block
                    // disposes it.
                    csv.Flush();
                }
            });
        }

        /// <summary>
        /// Serializes with the runtime type of obj rather than object, so whatever UploadRecords
        /// returns is written with its own data contract. The stream is rewound to position 0
        /// before its bytes are read back and decoded as UTF-8.
        /// </summary>
        private static string getJsonByObject(object obj)
        {
            var serializer = new DataContractJsonSerializer(obj.GetType());
            var mStream = new MemoryStream();
            serializer.WriteObject(mStream, obj);
            var dataBytes = new byte[mStream.Length];
            mStream.Position = 0;
            mStream.Read(dataBytes, 0, (int) mStream.Length);
            return Encoding.UTF8.GetString(dataBytes);
        }

        private async Task DoUpload2Server()
        {
            var userDialogs = Mvx.Resolve<IUserDialogs>();
            // The token cancels itself after 10000 ms, and the loading dialog's cancel button can
            // cancel it sooner; the upload sees the same token either way.
            var cancel = new System.Threading.CancellationTokenSource(10000);
            string response = "";
            using (userDialogs.Loading(Resources.Resources.UploadCommentXFViewModel_Dialog_UploadingText, cancel.Cancel, Resources.Resources.G_Cancel))
            {
                try
                {
                    // The current log's file name becomes the upload's name, and the JSON of
                    // UploadRecords becomes its body.
                    response = await new Cloud.UploadService().Upload(LogFileName.FileName, getJsonByObject(UploadRecords), cancel.Token);
                }
                catch (Exception e)
                {
                    LogUtil.Info(e);
                    // The exception message becomes the response shown to the user.
                    response = e.Message;
                }
            }
            // Whatever ended up in response, the server reply or the error text, is shown in one
            // alert after the loading dialog closes.
            await userDialogs.AlertAsync(response, null);
        }

        /// <summary>
        /// ModbusRtuSfcMaster and LogFileName must be set before this runs. The count read from the
        /// device is kept in RawLogCount and copied into LogFileName both as a number and as text.
        /// </summary>
        public override async Task StartPage()
        {
            RawLogCount =
                await ModbusRtuSfcMaster.ReadDatalogFileLogCount(_logFileName.FileName, _logFileName.FileName.Length);
            LogFileName.LogCount = RawLogCount;
            LogFileName.LogCountString = LogFileName.LogCount.ToString();
        }

        /// <summary>
        /// The setters here compare the new value with the current one and raise PropertyChanged
        /// only on a change, so repeated equal values do not refresh bound views.
        /// </summary>
        public string NativePathName
        {
            get { return _nativePathName; }
            protected set
            {
                if (string.Equals(_nativePathName, value, StringComparison.Ordinal))
                    return;
                _nativePathName = value;
                RaisePropertyChanged(() => NativePathName);
            }
        }
        
        public string ShareTitle
        {
            get { return _shareTitle; }
            protected set
            {
                if (string.Equals(_shareTitle, value, StringComparison.Ordinal))
                    return;
                _shareTitle = value;
                RaisePropertyChanged(() => ShareTitle);
            }
        }
        
        /// <summary>
        /// Holds the count as read from the device, before ReadRecordsTask may raise a LogCount of
        /// zero to 1.
        /// </summary>
        protected int RawLogCount;

        public ObservableCollection<DatalogRecord> DatalogRecordList
        {
            get { return _datalogRecordList; }
            set
            {
                if (Equals(DatalogRecordList, value))
                    return;

                _datalogRecordList = value;
                RaisePropertyChanged(() => DatalogRecordList);
            }
        }

        public bool canReading
        {
            get => _canReading;
            set
            {
                if (_canReading == value) return;
                _canReading = value;
                RaisePropertyChanged(() => canReading);
            }
        }

        public ushort FileNameLength;
        private ObservableCollection<DatalogRecord> _datalogRecordList;
        private string _nativePathName;
        private string _shareTitle;
        private bool _canReading;
        private ReactiveCommand _displayRecordsCommand;
        private ReactiveCommand _shareRecordsCommand;
        private string _recordCount;
        private ReactiveCommand _upload2ServerCommand;
        private string _datalogInfo = Resources.Resources.SpDatalogFileXFViewModel_DatalogInfo;
        private bool _datalogReadable;
        private bool _datalogInfoVisible;
        /// <summary>
        /// Counts consecutive failed record reads across every record index; a success resets it to
        /// 0, and reaching 5 ends the read.
        /// </summary>
        private int readFailCount;

        public string DatalogInfo
        {
            get { return _datalogInfo; }
            set
            {
                if (string.Equals(_datalogInfo, value, StringComparison.Ordinal))
                    return;
                _datalogInfo = value;
                RaisePropertyChanged(() => DatalogInfo);
            }
        }

        public ReactiveCommand DisplayRecordsCommand
        {
            get { return _displayRecordsCommand; }
            set
            {
                if (Equals(_displayRecordsCommand, value))
                    return;

                _displayRecordsCommand = value;
                RaisePropertyChanged(() => DisplayRecordsCommand);
            }
        }

        public ReactiveCommand ShareRecordsCommand
        {
            get => _shareRecordsCommand;
            set
            {
                if (Equals(_shareRecordsCommand, value))
                    return;

                _shareRecordsCommand = value;
                RaisePropertyChanged(() => ShareRecordsCommand);
            }
        }

        public ReactiveCommand Upload2ServerCommand 
        {
            get => _upload2ServerCommand;
            set
            {
                if (Equals(_upload2ServerCommand, value))
                    return;

                _upload2ServerCommand = value;
                RaisePropertyChanged(() => Upload2ServerCommand);
            }
        }

        public string RecordCount
        {
            get { return _recordCount; }
            set
            {
                if (string.Equals(_recordCount, value, StringComparison.Ordinal))
                    return;
                _recordCount = value;
                RaisePropertyChanged(() => RecordCount);
            }
        }
        
        public bool DatalogReadable
        {
            get => _datalogReadable;
            set
            {
                if (_datalogReadable == value) return;
                _datalogReadable = value;
                RaisePropertyChanged(() => DatalogReadable);
            }
        }

        public bool DatalogInfoVisible
        {
            get => _datalogInfoVisible;
            set
            {
                if (_datalogInfoVisible == value) return;
                _datalogInfoVisible = value;
                RaisePropertyChanged(() => DatalogInfoVisible);
            }
        }
        
        /// <summary>
        /// Subclasses write their rows here for WriteCsvFile, while GetCsvString supplies the full
        /// text that WriteRecordsFile saves.
        /// </summary>
        protected abstract void WriteRecordsToCsv(CsvWriter csv);
        protected abstract string GetCsvString();

        /// <summary>
        /// The result is pushed into _exportEnabled after each display run and decides whether
        /// sharing is enabled.
        /// </summary>
        protected virtual bool hasRecords()
        {
            return DatalogRecordList.Count > 0;
        }

        /// <summary>
        /// The rows the page shows, which the upload sends.
        /// </summary>
        protected virtual object UploadRecords => DatalogRecordList;

        public LogFileName LogFileName
        {
            get => _logFileName;
            set
            {
                if (Equals(_logFileName, value))
                    return;
                _logFileName = value;
                RaisePropertyChanged(() => LogFileName);
                // Setting the log file also sets the page title to its file name, so the value
                // must not be null.
                Title = _logFileName.FileName;
            }
        }

        /// <summary>
        /// Clears the list first so each display starts empty. The export flag is updated only
        /// after the read returns, including when the read stopped early.
        /// </summary>
        public async Task DisplayRecordsTask()
        {
            var userDialogs = Mvx.Resolve<IUserDialogs>();
            using (userDialogs.Loading(Resources.Resources.SpDatalogFileXFViewModel_Dialog_DisplayRecordLoadingText, maskType: MaskType.None))
            {
                DatalogRecordList.Clear();
                await ReadRecordsTask(this.LogFileName);
                _exportEnabled.OnNext(hasRecords());
            }
        }

        /// <summary>
        /// Reads record i of the file at zero-based index LogFileName.Index - 1, and retries the
        /// same record by calling itself until it succeeds or readFailCount reaches 5. Example: two
        /// failures then a success take readFailCount to 1, 2, then 0, and every level returns 0.
        /// Five failures in a row show the alert once, and every level returns 5.
        /// </summary>
        public async Task<int> RereadDateLog(int i)
        {
            var sp720DatalogRecord =
                await ModbusRtuSfcMaster.ReadDatalogRecord((ushort) (LogFileName.Index - 1), i, ProductId.IsSP700B());
            var userDialogs = Mvx.Resolve<IUserDialogs>();
            if (sp720DatalogRecord != null)
            {
                AddOrMergeLogRecord(sp720DatalogRecord);
                readFailCount = 0;
            }
            else
            {
                readFailCount++;
                if (readFailCount >= 5)
                {
                    await userDialogs.AlertAsync(Resources.Resources.G_ReadLog_Fail, Resources.Resources.G_ReadDatalog);
                    return readFailCount;
                }
                else
                {
                    await RereadDateLog(i);
                } 
            }
            return readFailCount;
        }
        
        //纯粹用来 读 数据
        public async Task ReadRecordsTask(LogFileName logFileName)
        {
            // The log file is stored even when the read is refused below, so the title still
            // follows the requested file.
            LogFileName = logFileName;
            if (!canReading)
                return;
            // Without a master the method returns at once, leaving canReading true and reading no
            // records.
            if (ModbusRtuSfcMaster == null)
            {
                await Task.Yield();
                return;
            }

            // Cleared before any await, so a second call that arrives during the read returns at
            // the check above.
            canReading = false;
            ReadRecordsTaskBegin();
            
            // A count of 0 is raised to 1, so at least one record read is attempted.
            if (LogFileName.LogCount == 0)
            {
                LogFileName.LogCount = 1;
            }

            for (var i = 0; i < LogFileName.LogCount; i++)
            {
                var res = await RereadDateLog(i);
                // Waits 100 ms between records; with a LogCount of 50 that adds about 5 seconds.
                await Task.Delay(100);
                // After 5 failures the read stops and canReading is restored, but
                // ReadRecordsTaskEnd and the SP700 finish step are skipped.
                if (res >= 5)
                {
                    canReading = true;
                    return;
                }
            }

            // Only an SP700 master is told the transfer is finished, and only after every record
            // has been read.
            if (ModbusRtuSfcMaster is SP700ModbusRtuMaster sp700Master)
            {
                await sp700Master.FinishDatalogTransfer();
            }
            
            ReadRecordsTaskEnd();
            canReading = true;
        }

        /// <summary>
        /// Begin runs once the guards in ReadRecordsTask have passed; End runs only when every
        /// record was read.
        /// </summary>
        public virtual void ReadRecordsTaskBegin()
        {
            
        }
        
        public virtual void ReadRecordsTaskEnd()
        {
            
        }
        
        /// <summary>
        /// The base version appends each record as it arrives; overrides decide how records are
        /// combined.
        /// </summary>
        public virtual void AddOrMergeLogRecord(DatalogRecord datalogRecord)
        {
            DatalogRecordList.Add(datalogRecord);
        }

        /// <summary>
        /// The file name is built from ProductId and today's date, so a second export of the same
        /// product on the same day writes to the same path. NativePathName and ShareTitle are set
        /// before the CSV is written, and any exception is logged and not rethrown.
        /// </summary>
        public void WriteRecordsFile()
        {
            try
            {
                var file = Mvx.IoCProvider.Resolve<IMvxFileStore>();
                var filename = string.Format("{0}-{1}.csv", ProductId, DateTime.Now.ToString("yyyy-MM-dd"));
                var path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + filename;
                NativePathName = file.NativePath(path);
                ShareTitle = Resources.Resources.LevelDatalogViewModel_WriteFile_SharetTitle;
                var csvString = GetCsvString();
                file.WriteFile(path, csvString);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
            }
        }

        /// <summary>
        /// Adds d seconds to the Unix epoch taken as local time; ConvertDateTimeInt reverses this,
        /// so converting 60 and back gives 60.
        /// </summary>
        public static DateTime ConvertIntDateTime(double d)
        {
            var time = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            time = time.AddSeconds(d);
            return time;
        }
        
        /// <summary>
        /// 将c# DateTime时间格式转换为Unix时间戳格式
        /// </summary>
        /// <param name="time"></param>
        /// <returns>Unix时间戳格式</returns>
        public static double ConvertDateTimeInt(System.DateTime time)
        {
            // Subtracting the same local epoch that ConvertIntDateTime uses gives the seconds
            // since that epoch, fractions included.
            var startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return (time - startTime).TotalSeconds;
        }
    }
}
