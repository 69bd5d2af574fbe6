/*
 * Drives a device's data log tab: it reads how many log files the device holds and their names
 * over the Modbus special-function master, lists them, opens one for viewing, exports their
 * records, clears the log and deletes single files. FileInfo, read by ReadDatalogCount, is shared
 * state: the file name read, the name length handed to the file viewer and the per-file count read
 * during export all depend on it. One file view model, chosen by product family at construction,
 * is reused for every file that is opened or exported. When there is no special-function master,
 * ReadDatalogCount sets a fixed FileInfo and ReadFileList lists a single simulator.log entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Navigation;
using ReactiveUI;
using torsaTix.Core.Resources;
using torsaTix.Core.ViewModels.SP7X9X4X;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Modbus.SubFuncCode;
using Acr.UserDialogs;


namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class Sp7X9XDatalogXFViewModel : SpDeviceTabViewModel
    {
        SpDatalogFileXFViewModel spDatalogFileXFViewModel;
        public SpDatalogFileXFViewModel SpDatalogFileXFViewModel
        {
            get { return spDatalogFileXFViewModel; }
            protected set
            {
                if (Equals(spDatalogFileXFViewModel, value))
                    return;
                spDatalogFileXFViewModel = value;
                this.RaisePropertyChanged(nameof(SpDatalogFileXFViewModel));
            }
        }

        /// <summary>
        /// The device page constructor; the null-conditional passes a null master to the base when
        /// modbusDevice is null. It sets the localized header before the shared setup.
        /// </summary>
        public Sp7X9XDatalogXFViewModel(ModbusRtuDevice modbusDevice, DevicePageParameter param, SystemParam system) : base(modbusDevice?.ModbusRtuMaster, param)
        {
            this.Header = Resources.Resources.G_Datalog;

            Construct(modbusDevice, param, system);
        }

        /// <summary>
        /// This constructor sets no header and passes null parameter and system objects to the file
        /// view model chosen in Construct.
        /// </summary>
        public Sp7X9XDatalogXFViewModel(string name, ModbusRtuDevice modbusDevice, ProductId id) : base(name, modbusDevice, id)
        {
            Construct(modbusDevice, null, null);
        }

        /// <summary>
        /// Wires the commands and picks the file view model by product family. SP700X, SP400 and
        /// EM400 use the SP700 variant; a group of other families and DBS use the SP710 variant;
        /// SP91X uses the SP910 variant. If none of these matches, SpDatalogFileXFViewModel stays
        /// unset.
        /// </summary>
        void Construct(ModbusRtuDevice modbusDevice, DevicePageParameter param, SystemParam system)
        {
            ReadFileListCommand = ReactiveCommand.CreateFromTask(ReadFileList);
            ClearDataLogCommand = ReactiveCommand.CreateFromTask(ClearDataLog);
            LogFileNameList = new ObservableCollection<LogFileName>();
            if (ProductId.IsSp700X() || ProductId.IsSp400() || ProductId.IsEM400())
            {
                SpDatalogFileXFViewModel = new Sp700DatalogFileXFViewModel(modbusDevice, param, system);
            }
            else if (ProductId.IsSp200() || ProductId.IsSp210() || ProductId.IsSp600() || ProductId.IsSP710X() ||
                ProductId.IsHM1700() || ProductId.IsSp395() || ProductId.IsSp505() || ProductId.IsSp380() || ProductId == ProductId.DBS ||
                ProductId.IsSp350())
            {
                SpDatalogFileXFViewModel = new Sp710DatalogFileXFViewModel(modbusDevice, param, system);
            }
            else if (ProductId.IsSp91X())
            {
                SpDatalogFileXFViewModel = new Sp910DatalogFileXFViewModel(modbusDevice, param, system);
            }
            // Export takes a list of entries and file open takes one entry as the command
            // parameter; the typed delegate locals select those CreateFromTask overloads.
            Func<List<LogFileName>, Task> exportDatalogTask = ExportDatalogTask;
            ExportCommand = ReactiveCommand.CreateFromTask(exportDatalogTask);
            Func<LogFileName, Task> gotoDatalogFileAction = GotoDatalogFileAction;
            GotoDatalogFileCommand = ReactiveCommand.CreateFromTask(gotoDatalogFileAction);
        }

        int datalogNum;
        public int DatalogNum
        {
            get { return datalogNum; }
            set
            {
                if (datalogNum == value)
                    return;
                datalogNum = value;
                this.RaisePropertyChanged(nameof(DatalogNum));
            }
        }

        System.Windows.Input.ICommand exportCommand;
        public System.Windows.Input.ICommand ExportCommand
        {
            get
            {
                return exportCommand;
            }
            set
            {
                if (Equals(exportCommand, value)) return;
                exportCommand = value;
                this.RaisePropertyChanged(nameof(ExportCommand));
            }
        }

        /// <summary>
        /// Each time the tab starts, the file count and FileInfo are read again.
        /// </summary>
        public async override Task StartTab()
        {
            await this.ReadDatalogCount();
        }

        /// <summary>
        /// Shows a loading dialog while reading. With a master, FileInfo is replaced by the device
        /// result, and DatalogNum is updated only when that result is non-null. Without one,
        /// FileInfo becomes a fixed value with one file and a name length of 16, and DatalogNum is
        /// left unchanged.
        /// </summary>
        public async Task ReadDatalogCount()
        {
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            using (dialogs.Loading(Resources.Resources.Sp7X9XDalalogXFViewModel_Dialog_ReadingLogLoadingText))
            {
                if (SpModbusRtuSfcMaster != null)
                {
                    FileInfo = await SpModbusRtuSfcMaster.ReadDatalogInfo();
                    if (FileInfo != null)
                    {
                        this.DatalogNum = this.FileInfo.FileNumber;
                    }
                }
                else
                {
                    this.FileInfo = new DatalogFileInfo { FileNumber = 1, NameLength = 16 };
                }
            }
        }

        /// <summary>
        /// Does nothing without a master; the list is not cleared here.
        /// </summary>
        public async Task ClearDataLog()
        {
            if (SpModbusRtuSfcMaster == null)
                return;
            await SpModbusRtuSfcMaster.ClearDatalog();
        }

        /// <summary>
        /// Set by ReadDatalogCount or ReadFileList. GotoDatalogFileAction returns early while it is
        /// null, and ExportDatalogTask reads its NameLength when a master is present, so it has to
        /// be read before either runs.
        /// </summary>
        public DatalogFileInfo FileInfo;
        public DatalogFileNames FileName;

        /// <summary>
        /// Reads the count again, which replaces FileInfo, then clears the list before filling it,
        /// so the list is empty while the name read runs. The FileInfo null check reads the info a
        /// second time in case the first read returned null.
        /// </summary>
        public async Task ReadFileList()
        {
            await this.ReadDatalogCount();

            LogFileNameList.Clear();

            if(SpModbusRtuSfcMaster == null)
            {
                LogFileNameList.Add(new LogFileName { Index = 0, FileName = "simulator.log" });
                return;
            }

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            using (dialogs.Loading(Resources.Resources.Sp7X9XDalalogXFViewModel_Dialog_ReadingLogLoadingText))
            {
                if (FileInfo == null)
                {
                    FileInfo = await SpModbusRtuSfcMaster.ReadDatalogInfo();

                    if(FileInfo != null)
                        this.DatalogNum = FileInfo.FileNumber;
                }

                FileName = FileInfo != null ? await SpModbusRtuSfcMaster.ReadDatalogFileNames(FileInfo) : null;
            }

            // If this read failed, FileName is null and no names are listed.
            if(FileName != null)
            {
                // Names are numbered from 1: the name at position 0 gets Index 1, and the name at
                // position 2 gets Index 3.
                for (int i = 0; i < FileName.FileNames.Count; i++)
                {
                    var logFileName = new LogFileName();
                    logFileName.Index = (ushort)(i + 1);
                    logFileName.FileName = FileName.FileNames[i];
                    this.LogFileNameList.Add(logFileName);
                }
            }
        }

        ReactiveCommand readFileListCommand;
        public ReactiveCommand ReadFileListCommand
        {
            get { return readFileListCommand; }
            set
            {
                if (Equals(readFileListCommand, value))
                    return;
                readFileListCommand = value;
                this.RaisePropertyChanged(nameof(ReadFileListCommand));
            }
        }

        ReactiveCommand clearDataLogCommand;
        public ReactiveCommand ClearDataLogCommand
        {
            get { return clearDataLogCommand; }
            set
            {
                if (Equals(clearDataLogCommand, value))
                    return;
                clearDataLogCommand = value;
                this.RaisePropertyChanged(nameof(ClearDataLogCommand));
            }
        }

        ObservableCollection<LogFileName> logFileNameList;
        public ObservableCollection<LogFileName> LogFileNameList
        {
            get { return logFileNameList; }
            set
            {
                if (Equals(this.LogFileNameList, value))
                    return;
                logFileNameList = value;
                this.RaisePropertyChanged(nameof(LogFileNameList));
            }
        }

        ReactiveCommand gotoDatalogFileCommand;
        public ReactiveCommand GotoDatalogFileCommand
        {
            get { return gotoDatalogFileCommand; }
            set
            {
                if (Equals(gotoDatalogFileCommand, value))
                    return;
                gotoDatalogFileCommand = value;
                this.RaisePropertyChanged(nameof(GotoDatalogFileCommand));
            }
        }

        public async Task GotoDatalogFileAction(LogFileName fileName)
        {
            IMvxNavigationService service = Mvx.Resolve<IMvxNavigationService>();

            // FileInfo must have been read first (by StartTab or ReadFileList); otherwise nothing
            // is opened.
            if (this.FileInfo == null)
                return;
            this.SpDatalogFileXFViewModel.FileNameLength = this.FileInfo.NameLength;
            this.SpDatalogFileXFViewModel.LogFileName = fileName;
            this.SpDatalogFileXFViewModel.DatalogRecordList.Clear();
            await service.Navigate(SpDatalogFileXFViewModel);

        }

        /// <summary>
        /// Reads records for each entry in turn, one file at a time. A null argument exports a
        /// snapshot of the whole list taken with ToList; otherwise only the given entries are
        /// exported. The shared file view model's record list is cleared once before the loop, not
        /// between files.
        /// </summary>
        public async Task ExportDatalogTask(List<LogFileName> logFileNames)
        {
            SpDatalogFileXFViewModel.DatalogRecordList.Clear();
            var fileNames = logFileNames ?? LogFileNameList.ToList();

            foreach (LogFileName fileName in fileNames)
            {
                LogFileName temp = fileName;
                // LogFileName is a class, so temp and fileName are the same object; the count read
                // here is the value formatted below. Without a device the count is left as it is.
                if (SpModbusRtuSfcMaster != null)
                    temp.LogCount = await SpModbusRtuSfcMaster.ReadDatalogFileLogCount(fileName.FileName, FileInfo.NameLength);
                fileName.LogCountString = fileName.LogCount.ToString();
                await SpDatalogFileXFViewModel.ReadRecordsTask(fileName);
            }
        }

        /// <summary>
        /// Without a master, only the list entry is removed.
        /// </summary>
        public async Task DeleteLogFile(LogFileName fileName)
        {
            // The entry leaves the list after the device delete runs, so it stays if the delete
            // throws.
            if (SpModbusRtuSfcMaster != null)
                await SpModbusRtuSfcMaster.DeleteFile(fileName.FileName);
            LogFileNameList.Remove(fileName);
        }
    }
}
