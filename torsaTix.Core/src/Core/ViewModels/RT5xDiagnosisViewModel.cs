/*
 * Backs a probe diagnosis screen. It reads diagnostic registers from the connected probe into
 * display properties and wipes the probe's stored data after a typed confirmation. It also pulls
 * logged measurement records and two CCD arrays over the stream link and turns them into CSV text,
 * which a share command writes to a file and hands to the platform share sheet. Each transfer
 * first turns periodic value reading off with ToggleDeviceValueReading(false); reading comes back
 * at the end of the method, in ResumeReading, or when the collected text is taken. Export state
 * lives in shared fields: input_num holds the requested count, receivedstr, LiveCCDstr and
 * AirCCDstr hold the collected text, CustomName adds an extra column, and Cancel stops the
 * dialog-driven history loop between packets. GetCsvString and GetCCDString consume and reset that
 * state, so an export must finish before its share runs, and a later share gets only headers and
 * labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Modbus.Utility;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.File;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ReactiveUI;
using torsaTix.Core.Resources;
using torsaTix.Modbus;
using torsaTix.Model;
using torsaTix.Mldp;
using Xamarin.Essentials;
using ICommand = System.Windows.Input.ICommand;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Keeps every member through the linker, since views bind to these properties by name rather
    /// than through compiled references.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class RT5xDiagnosisViewModel: ProbeDiagnosisViewModel
    {
        /// <summary>
        /// Text of the alert shown after a completed wipe in ClearDataBase; its default is the same
        /// resource as EffectMessage.
        /// </summary>
        private string _resetMessage = Resources.Resources.RT100ClearHistoryData_Success;
        public string ResetMessage
        {
            get => _resetMessage;
            protected set
            {
                // The ordinal compare skips the change notification only when the new text matches
                // character for character; the other properties here repeat this
                // compare-then-raise pattern, using == for numbers and flags.
                if (string.Equals(_resetMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _resetMessage = value;
                RaisePropertyChanged(() => ResetMessage);
            }
        }
        private string _exportFileMessage = Resources.Resources.RT100ExportFile_Success;
        public string ExportFileMessage
        {
            get => _exportFileMessage;
            protected set
            {
                if (string.Equals(_exportFileMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _exportFileMessage = value;
                RaisePropertyChanged(() => ExportFileMessage);
            }
        }
        /// <summary>
        /// The defaults for export cancel and export error are literal English strings, unlike the
        /// resource-based messages above.
        /// </summary>
        private string _exportFileCancelMessage = "Export File Cancel";
        public string ExportFileCancelMessage
        {
            get => _exportFileCancelMessage;
            protected set
            {
                if (string.Equals(_exportFileCancelMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _exportFileCancelMessage = value;
                RaisePropertyChanged(() => ExportFileCancelMessage);
            }
        }

        private string _exportErrorMessage = "Export File Error";
        public string ExportErrorMessage
        {
            get => _exportErrorMessage;
            protected set
            {
                if (string.Equals(_exportErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _exportErrorMessage = value;
                RaisePropertyChanged(() => ExportErrorMessage);
            }
        }
        private string _progressMessage = "Loding.....";
        public string ProgressMessage
        {
            get => _progressMessage;
            protected set
            {
                if (string.Equals(_progressMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _progressMessage = value;
                RaisePropertyChanged(() => ProgressMessage);
            }
        }
        /// <summary>
        /// Alert text for the other branch of ClearDataBase, which is taken when
        /// ClearDataBaseProgress is above 99 after the wait.
        /// </summary>
        private string _effectMessage = Resources.Resources.RT100ClearHistoryData_Success;
        public string EffectMessage
        {
            get => _effectMessage;
            protected set
            {
                if (string.Equals(_effectMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _effectMessage = value;
                RaisePropertyChanged(() => EffectMessage);
            }
        }

        /// <summary>
        /// Message of the password prompt that guards ClearDataBase; RT100Title below supplies the
        /// prompt's title.
        /// </summary>
        private string _rt100ClearDataBaseMessage = Resources.Resources.RT100InputPasswordClearDataBase_Text;
        public string RT100ClearDataBaseMessage
        {
            get => _rt100ClearDataBaseMessage;
            protected set
            {
                if (string.Equals(_rt100ClearDataBaseMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _rt100ClearDataBaseMessage = value;
                RaisePropertyChanged(() => RT100ClearDataBaseMessage);
            }
        }

        /// <summary>
        /// Title of the ClearDataBase prompt; SetSaveTimeAsync uses the same resource directly
        /// rather than this property.
        /// </summary>
        private string _rt100Title = Resources.Resources.RT1xxPassword_Dialog_Title;
        public string RT100Title
        {
            get => _rt100Title;
            protected set
            {
                if (string.Equals(_rt100Title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _rt100Title = value;
                RaisePropertyChanged(() => RT100Title);
            }
        }
        /// <summary>
        /// Hides the base member of the same name; the transfer methods in this class reach the
        /// stream through ModbusRtuMaster.StreamResource instead.
        /// </summary>
        protected new global::Modbus.IO.IStreamResource StreamResource { get; }
        private bool _btnClrState = true;
        public bool BtnClrState
        {
            get => _btnClrState;
            set
            {
                if (_btnClrState == value)
                {
                    return;
                }

                _btnClrState = value;
                RaisePropertyChanged(() => BtnClrState);
            }
        }

        private bool _btnSetRangeState = true;
        public bool BtnSetRangeState
        {
            get => _btnSetRangeState;
            set
            {
                if (_btnSetRangeState == value)
                {
                    return;
                }

                _btnSetRangeState = value;
                RaisePropertyChanged(() => BtnSetRangeState);
            }
        }

        /// <summary>
        /// BtnHistoryState and BtnCCDState both go false while a history or CCD transfer runs, so
        /// neither export can start during the other. They come back true on failure, or when
        /// GetCsvString or GetCCDString takes the result.
        /// </summary>
        private bool _btnHistoryState = true;
        public bool BtnHistoryState
        {
            get => _btnHistoryState;
            set
            {
                if (_btnHistoryState == value)
                {
                    return;
                }

                _btnHistoryState = value;
                RaisePropertyChanged(() => BtnHistoryState);
            }
        }

        private bool _btnCCDState = true;
        public bool BtnCCDState
        {
            get => _btnCCDState;
            set
            {
                if (_btnCCDState == value)
                {
                    return;
                }

                _btnCCDState = value;
                RaisePropertyChanged(() => BtnCCDState);
            }
        }

        /// <summary>
        /// Progress of ReceiveDataMobileCommand in percent; the setter also raises
        /// LogProgressPercent because that property is derived from this one.
        /// </summary>
        private int _logProgress;
        public int LogProgress
        {
            get => _logProgress;
            set
            {
                if (_logProgress == value)
                {
                    return;
                }

                _logProgress = value;
                RaisePropertyChanged(() => LogProgressPercent);
                RaisePropertyChanged(() => LogProgress);
            }
        }
        /// <summary>
        /// Scales percent to a 0 to 1 fraction for a progress bar, so 50 gives 0.5; the extra final
        /// export pass can push it slightly above 1.
        /// </summary>
        public double LogProgressPercent => LogProgress / 100f;

        /// <summary>
        /// Holds the literal strings Hidden or Visible rather than a bool, and is set around the
        /// history transfer loops.
        /// </summary>
        private string _transmissionTimeVisibility = "Hidden";
        public string TransmissionTimeVisibility
        {
            get => _transmissionTimeVisibility;
            set
            {
                if (string.Equals(_transmissionTimeVisibility, value, StringComparison.Ordinal))
                {
                    return;
                }

                _transmissionTimeVisibility = value;
                RaisePropertyChanged(() => TransmissionTimeVisibility);
            }
        }

        private string _transmissionTimeMessage;
        public string TransmissionTimeMessage
        {
            get => _transmissionTimeMessage;
            set
            {
                if (string.Equals(_transmissionTimeMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _transmissionTimeMessage = value;
                RaisePropertyChanged(() => TransmissionTimeMessage);
            }
        }

        /// <summary>
        /// Set to 0, 50 and 100 by ReceiveCCDMobileCommand; reaching exactly 100 is how that method
        /// decides the CCD export succeeded.
        /// </summary>
        private int _ccdLogProgress;
        public int CCDLogProgress
        {
            get => _ccdLogProgress;
            set
            {
                if (_ccdLogProgress == value)
                {
                    return;
                }

                _ccdLogProgress = value;
                RaisePropertyChanged(() => CCDLogProgressPercent);
                RaisePropertyChanged(() => CCDLogProgress);
            }
        }
        public double CCDLogProgressPercent => CCDLogProgress / 100f;

        /// <summary>
        /// ReceiveDataCommand maps indices 0 to 5 onto the ExportItems order, from one hour up to
        /// the whole log; -1 falls back to 60 records.
        /// </summary>
        private int _exportItemSelectIndex;
        public int ExportItemSelectIndex
        {
            get => _exportItemSelectIndex;
            set
            {
                if (_exportItemSelectIndex == value)
                {
                    return;
                }

                _exportItemSelectIndex = value;
                RaisePropertyChanged(() => ExportItemSelectIndex);
            }
        }
        /// <summary>
        /// ReceiveDataMobileCommand compares this against the English labels Hour, Day, Week, Half
        /// Month, Month and All Log; any other text leaves input_num at its previous value.
        /// </summary>
        private string _exportItemSelected= "Hour";
        public string ExportItemSelected
        {
            get => _exportItemSelected;
            set
            {
                if (string.Equals(_exportItemSelected, value, StringComparison.Ordinal))
                {
                    return;
                }

                _exportItemSelected = value;
                RaisePropertyChanged(() => ExportItemSelected);
            }
        }
        private int _parameterItemSelectIndex;
        public int ParameterItemSelectIndex
        {
            get => _parameterItemSelectIndex;
            set
            {
                if (_parameterItemSelectIndex == value)
                {
                    return;
                }

                _parameterItemSelectIndex = value;
                RaisePropertyChanged(() => ParameterItemSelectIndex);
            }
        }
        /// <summary>
        /// Either empty, or a comma followed by the name read from the probe. When not empty, it
        /// becomes an extra CSV header column, and each row gets the float at byte 42 of its
        /// record.
        /// </summary>
        public string CustomName = "";
        public string VersionInfo;
        private string _estimatedTimeStr = "";
        public string EstimatedTimeStr
        {
            get => _estimatedTimeStr;
            set
            {
                if (string.Equals(_estimatedTimeStr, value, StringComparison.Ordinal))
                {
                    return;
                }

                _estimatedTimeStr = value;
                RaisePropertyChanged(() => EstimatedTimeStr);
            }
        }
        /// <summary>
        /// Order matters: index 0 is one hour and index 5 is all records, matching the branches in
        /// ReceiveDataCommand.
        /// </summary>
        private string[] _exportItems = new string[] {Resources.Resources.G_Hour, Resources.Resources.G_Day, Resources.Resources.G_Week, Resources.Resources.G_Half_Month,Resources.Resources.G_Month,Resources.Resources.G_AllLog};
        public string[] ExportItems
        {
            get => _exportItems;
            set
            {
                // Equals on arrays compares references, so assigning a new array with the same
                // entries still raises the notification.
                if (Equals(ExportItems, value))
                {
                    return;
                }

                _exportItems = value;
                RaisePropertyChanged(() => ExportItems);
            }
        }

        private string[] _parameterItems = new string[] {Resources.Resources.G_Alv, Resources.Resources.G_AlvPlus, Resources.Resources.G_Brix , Resources.Resources.G_Meg,Resources.Resources.G_Mpg,Resources.Resources.G_Refractometer};
        public string[] ParameterItems
        {
            get => _parameterItems;
            set
            {
                if (Equals(ParameterItems, value))
                {
                    return;
                }

                _parameterItems = value;
                RaisePropertyChanged(() => ParameterItems);
            }
        }
        private string _diagCondition;
        public string DiagCondition
        {
            get => _diagCondition;
            set
            {
                if (string.Equals(_diagCondition, value, StringComparison.Ordinal))
                {
                    return;
                }

                _diagCondition = value;
                RaisePropertyChanged(() => DiagCondition);
                RaisePropertyChanged(() => DiagCondition);
            }
        }
        private string _visibility;
        public string Visibility
        {
            get => _visibility;
            set
            {
                if (string.Equals(_visibility, value, StringComparison.Ordinal))
                {
                    return;
                }

                _visibility = value;
                RaisePropertyChanged(() => Visibility);
                RaisePropertyChanged(() => Visibility);
            }
        }

        /// <summary>
        /// Rebuilt after each history export in ReceiveDataMobileCommand; the notification lets the
        /// view bind to the new instance.
        /// </summary>
        private ReactiveCommand _shareCommand;
        public ReactiveCommand ShareCommand
        {
            get => _shareCommand;
            set
            {
                if (Equals(_shareCommand, value))
                {
                    return;
                }

                _shareCommand = value;
                RaisePropertyChanged(() => ShareCommand);
            }
        }

        private ReactiveCommand _ccdShareCommand;
        public ReactiveCommand CCDShareCommand
        {
            get => _ccdShareCommand;
            set
            {
                if (Equals(_ccdShareCommand, value))
                {
                    return;
                }

                _ccdShareCommand = value;
                RaisePropertyChanged(() => CCDShareCommand);
            }
        }

        /// <summary>
        /// Platform path of the last CSV written, used as the file handed to the share request.
        /// </summary>
        private string _nativePathName;    
        public string NativePathName
        {
            get => _nativePathName;
            protected set
            {
                if (string.Equals(_nativePathName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _nativePathName = value;
                RaisePropertyChanged(() => NativePathName);
            }
        }
        
        private string _shareTitle;    
        public string ShareTitle
        {
            get => _shareTitle;
            protected set
            {
                if (string.Equals(_shareTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _shareTitle = value;
                RaisePropertyChanged(() => ShareTitle);
            }
        }

        /// <summary>
        /// Drives whether CCDShareCommand can execute, through the WhenAnyValue observable passed
        /// when that command is built.
        /// </summary>
        private bool _ccdShareEnabled;
        public bool CCDShareEnabled
        {
            get => _ccdShareEnabled;
            set
            {
                if (_ccdShareEnabled == value)
                {
                    return;
                }

                _ccdShareEnabled = value;
                RaisePropertyChanged(() => CCDShareEnabled);
            }
        }

        /// <summary>
        /// False while ClearDataBase runs, from before the prompt until after the final alert,
        /// whether or not the user confirms.
        /// </summary>
        private bool _clearHistoryDataEnabled = true;    
        public bool ClearHistoryDataEnabled
        {
            get => _clearHistoryDataEnabled;
            set
            {
                if (_clearHistoryDataEnabled == value)
                {
                    return;
                }

                _clearHistoryDataEnabled = value;
                RaisePropertyChanged(() => ClearHistoryDataEnabled);
            }
        }

        /// <summary>
        /// Starts false so ShareCommand stays disabled until a history export has run; it is set
        /// true after that export, even when the export failed.
        /// </summary>
        private bool _historyShareEnabled=false;    
        public bool HistoryShareEnabled
        {
            get => _historyShareEnabled;
            set
            {
                if (_historyShareEnabled == value)
                {
                    return;
                }

                _historyShareEnabled = value;
                RaisePropertyChanged(() => HistoryShareEnabled);
            }
        }


        /// <summary>
        /// Progress of the wipe wait. It moves from -1 up to 98 during the 200-second loop, and
        /// ClearDataBase then sets it to 100 and back to 0.
        /// </summary>
        private int _clearDataBaseProgress;
        public int ClearDataBaseProgress
        {
            get => _clearDataBaseProgress;
            protected set
            {
                if (_clearDataBaseProgress == value)
                {
                    return;
                }

                _clearDataBaseProgress = value;
                RaisePropertyChanged(() => ClearDataBaseProgressPercent);
                RaisePropertyChanged(() => ClearDataBaseProgress);
            }
        }
        /// <summary>
        /// Uses the same 0 to 1 scaling as LogProgressPercent, so the -1 at the start of the wait
        /// gives -0.01.
        /// </summary>
        public double ClearDataBaseProgressPercent => ClearDataBaseProgress / 100f;

        /// <summary>
        /// Returns a fresh command on each read; the command calls the async void method and does
        /// not wait for it.
        /// </summary>
        public ICommand ClearDataBaseAsyncCommand => new MvxCommand(()=>ClearDataBase());

        /// <summary>
        /// Asks for the confirmation word and stops value reading. It then asks the probe to wipe
        /// its stored data, waits a fixed 200 seconds through ClearDataBaseTask, reloads the
        /// diagnosis values and reports the result.
        /// </summary>
        public async void ClearDataBase()
        {
            var dialogs = Mvx.Resolve<IUserDialogs>();
            ClearHistoryDataEnabled = false;

            // The prompt uses password input, so the typed word is masked. OnTextChanged marks it
            // valid only for the exact lowercase text yes, so Yes, or yes with a trailing space,
            // fails.
            var result =
                await dialogs.PromptAsync(new PromptConfig
                {
                    IsCancellable = true,
                    OkText = Resources.Resources.G_OK,
                    InputType = InputType.Password,
                    Title = RT100Title,
                    Message = RT100ClearDataBaseMessage,
                    
                    OnTextChanged = arg =>
                    {
                        // A null value counts as invalid rather than reaching the conversion.
                        if(arg.Value!=null)
                        {
                            try
                       { 
                        var strData = Convert.ToString(arg.Value);
                            arg.IsValid = strData=="yes";
                        }
                        catch (FormatException e)
                        {
                            arg.IsValid = false;
                        }
                        }
                        else
                        {
                            arg.IsValid=false;
                        }
                    }
                });


            // On cancel nothing is sent to the probe and reading was never stopped; only the
            // button is enabled again.
            if (result.Ok)
            {

                // The notice is awaited, so the wipe starts only after the user dismisses it.
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Resources.Resources.RT100ClearDataBase_Waiting);
                // Periodic reads stop here so they do not compete with the wipe command and the
                // wait on the same link.
                ToggleDeviceValueReading(false);
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(Resources.Resources.G_Wiping);
                
                // A null dialog routes progress into ClearDataBaseProgress; ClearDataBaseTask
                // itself turns reading back on and reloads the diagnosis values before returning.
                await ClearDataBaseTask(null);
                    
                // After a full wait, the loop leaves the last value (int)(199 * 0.5) - 1, which is
                // 98, so this branch runs. It shows 100, reads the registers again, hides the
                // overlay, alerts ResetMessage and resets progress to 0.
                if (ClearDataBaseProgress <= 99)
                {
                    ClearDataBaseProgress = 100;
                    await LoadDiagnosisAsync();
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    await dialogs.AlertAsync(ResetMessage);
                    ClearDataBaseProgress = 0;
                }
                else
                {
                    await dialogs.AlertAsync(EffectMessage);
                }
            }
            ClearHistoryDataEnabled = true;
        }
        
        /// <summary>
        /// Resets progress on whichever target is given and sends the wipe request only when the
        /// master is an RT1xxModbusBleMaster. It then waits 200 one-second steps without polling
        /// the probe, and finally resumes reading and reloads the diagnosis values.
        /// </summary>
        public async Task ClearDataBaseTask(IProgressDialog vm)
        {
            if (vm == null)
            {
                ClearDataBaseProgress = 0;
            }
            else
            {
                vm.PercentComplete = 0;
            }
            
            var probeModbusRtuMaster = ModbusRtuMaster as RT1xxModbusBleMaster;
            
            if (probeModbusRtuMaster != null)
            {
                await probeModbusRtuMaster.ClearDataBase();
            }
            // Progress here is a timer, not a reply from the probe: step 0 gives -1, step 10 gives
            // 4 and step 199 gives 98, so a full run never reports 100 on its own.
            for (int Timeout = 0; Timeout < 200;Timeout++)
            {
                await Task.Delay(1000);
                if (vm == null)
                {
                    ClearDataBaseProgress = (int) (Timeout * 0.5) -1;
                }
                else
                {
                    vm.PercentComplete = (int) (Timeout * 0.5)-1;
                }
            }
            // Reading resumes before the reload, so the screen refreshes from the wiped probe.
            ToggleDeviceValueReading(true);
            await LoadDiagnosisAsync();
        }
        /// <summary>
        /// Collected CSV rows of the last history export. Both export methods reset it when they
        /// start, and GetCsvString and GetCCDString clear it when the text is taken.
        /// </summary>
        String receivedstr;
        /// <summary>
        /// Prefixes a header to the collected rows. Because CustomName starts with a comma, a name
        /// N gives the header time,Edge,Temp,nD,Brix,N. It also resumes reading, re-enables both
        /// export buttons, zeroes LogProgress and empties receivedstr, so a second call returns
        /// only the header.
        /// </summary>
        public string GetCsvString()
        {
            string str1 = "time,Edge,Temp,nD,Brix" + CustomName + "\n" + receivedstr;
            ToggleDeviceValueReading(true);
            BtnHistoryState = true;
            BtnCCDState = true;
            LogProgress = 0;
            receivedstr = "";
            return str1;
        }
        /// <summary>
        /// Shared by SetSaveTimeAsync and both history exports. It holds a record count, or a
        /// packet count once ReceiveDataCommand switches to four records per packet.
        /// </summary>
        UInt32 input_num;

        /// <summary>
        /// Page parameter from the constructor; its FwVersion picks the packet layout in
        /// ReceiveDataCommand.
        /// </summary>
        DevicePageParameter parameter;

        public ICommand ReceiveDataMobileAsyncCommand => new MvxCommand(()=> ReceiveDataMobileCommand());

        /// <summary>
        /// History export for the command binding. It picks a record count from the selected label
        /// and asks the probe to start sending. It then reads one 48-byte record per request and
        /// appends a CSV row for each, before building ShareCommand to save and share the text.
        /// </summary>
        public async void ReceiveDataMobileCommand()
        {
            ToggleDeviceValueReading(false);
            RT1xxCalResult myResult=RT1xxCalResult.Success;
            var dialogs = Mvx.Resolve<IUserDialogs>();
            // An index of -1 presets 60, but the label checks below can still replace it.
            if (ExportItemSelectIndex == -1) input_num = 60;
            // Counts are minutes, matching the one-minute step of the row timestamps: Day is 24 ×
            // 60 = 1440, Week 7 × 1440 = 10080, Half Month 15 × 1440 = 21600 and Month 30 × 1440 =
            // 43200.
            if (ExportItemSelected == "Hour")
            {
                input_num = 60;
            }
            else if (ExportItemSelected == "Day")
            {
                input_num = 1440;
                TransmissionTimeMessage = "It is expected to take 4 min.";
            }
            else if (ExportItemSelected == "Week")
            {
                input_num = 10080;
                TransmissionTimeMessage = "It is expected to take 8 minutes.";
            }
            else if (ExportItemSelected == "Half Month")
            {
                input_num = 21600;
                TransmissionTimeMessage = "It is expected to take 15 minutes.";
            }
            else if (ExportItemSelected == "Month")
            {
                input_num = 43200;
                TransmissionTimeMessage = "It is expected to take 30 minutes.";
            }
            else if(ExportItemSelected=="All Log")
            {
                // All Log takes every record the probe reports, subject to the caps below.
                input_num = DataNum;
                TransmissionTimeMessage = "";
            }

            // Caps the request at 83000 and at DataNum from the last LoadDiagnosisAsync. Month
            // asks for 43200, but with DataNum 5000 the export reads 5000; with DataNum 0 the
            // count becomes 0 and nothing is read.
            if (input_num > 83000) input_num = 83000;
            if (input_num > DataNum) input_num = DataNum;
            // After the two caps only the positive check can fail, which happens when DataNum or
            // the chosen count is 0.
            if (input_num <= 83000 && input_num <= DataNum && input_num > 0)
            {
                try
                {
                    receivedstr = "";
                    List<String> received_buff = new List<String>();
                    List<byte> History_Buff = new List<byte>();
                    parameter.FwVersion.Remove(0,4);
                    BtnHistoryState = false;
                    BtnCCDState = false;
                    // Size of one record reply that the stream read waits for.
                    int pkglen = 48;
                    receivedstr = "";
                    UserDialogs.Instance.ShowLoading();

                    // Reads six registers from 43029. Bit 0x200 of the first enables the custom
                    // column, and ModbusUtility.GetString reads the name text starting at index 2.
                    var tmp = await ModbusRtuMaster.ReadMultipleRegisters(43029, 6);
                    CustomName = ModbusUtility.GetString(tmp, 2, 4);
                    CustomName = ","+CustomName;
                    if ((tmp[0] & 0x200) == 0)
                        CustomName = "";
                    var rt100ModbusRtuMaster = ModbusRtuMaster as RT1xxModbusBleMaster;
                    if (rt100ModbusRtuMaster != null)
                    {
                        // Tells the probe how many records to send; with other master types no
                        // start request goes out before polling begins.
                        await rt100ModbusRtuMaster.ExportFile(input_num);
                    }
                    
                    // Raises the MLDP delay to 2000 for the duration of the transfer;
                    // SetMldpDelayToDefault restores it after the loop, on success and on failure.
                    BleCharacteristic.SetMldpDelay(2000);
                    TransmissionTimeVisibility = "Visible";
                    LogProgress = 0;
                    // Timestamps are built, not read: row i is this base time plus i minutes,
                    // shown as day and time only, so i = 61 gives 01 01: 01:00.
                    System.DateTime time = new System.DateTime(2020, 1, 1);
                    // Pass 0 sends 0x78 and reads without the ending check. Passes 1 to input_num
                    // - 1 send 0x61 with the checked read, and the last pass sends nothing. So 60
                    // requested records give 60 rows, and the extra pass only moves progress.
                    for (int i = 0; i < input_num + 1; i++)
                    {
                        if (i == 0)
                        {
                            byte[] Buffer = { 0x78 };

                            var result = await ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(Buffer,
                                pkglen, 0);
                            receivedstr += time.AddMinutes(i).ToString("dd HH: mm:ss");
                            receivedstr += ",";
                            // Record fields are single-precision floats at bytes 6, 10, 14 and 26
                            // of the reply, written in header order as Edge, Temp, nD and Brix;
                            // BitConverter uses the host's byte order.
                            receivedstr += (BitConverter.ToSingle(result, 6)).ToString();
                            receivedstr += ",";
                            receivedstr += (BitConverter.ToSingle(result, 10)).ToString();
                            receivedstr += ",";
                            receivedstr += (BitConverter.ToSingle(result, 14)).ToString();
                            receivedstr += ",";
                            receivedstr += (BitConverter.ToSingle(result, 26)).ToString();
                            if (CustomName != "")
                            {
                                receivedstr += ",";
                                receivedstr += BitConverter.ToSingle(result, 42);
                            }

                            receivedstr += "\r\n";
                        }
                        else
                        {
                            byte[] Buffer = { 0x61 };

                            if (i != input_num)
                            {
                                var result = await ModbusRtuMaster.StreamResource.WriteReadAsync(Buffer, pkglen, 0);
                                receivedstr += time.AddMinutes(i).ToString("dd HH: mm:ss");
                                receivedstr += ",";
                                receivedstr += (BitConverter.ToSingle(result, 6)).ToString();
                                receivedstr += ",";
                                receivedstr += (BitConverter.ToSingle(result, 10)).ToString();
                                receivedstr += ",";
                                receivedstr += (BitConverter.ToSingle(result, 14)).ToString();
                                receivedstr += ",";
                                receivedstr += (BitConverter.ToSingle(result, 26)).ToString();
                                if (CustomName != "")
                                {
                                    receivedstr += ",";
                                    receivedstr += BitConverter.ToSingle(result, 42);
                                }
                                receivedstr += "\r\n";
                            }
                        }

                        // Percent of passes done: with 60 records, pass 29 gives 50 and the extra
                        // last pass gives 101.
                        LogProgress = (int) ((double) (i + 1) / input_num * 100);

                    }
                    TransmissionTimeVisibility = "Hidden";
                    TransmissionTimeMessage="";
                }
                catch (Exception tce)
                {
                    // Any exception ends the loop early and keeps the rows gathered so far. The
                    // buttons come back here, while after success they stay off until GetCsvString
                    // runs.
                    myResult = RT1xxCalResult.ExportError;
                    BtnHistoryState = true;
                    BtnCCDState = true;
                }

                // Runs after both outcomes: the overlay closes, the delay returns to default and
                // sharing becomes possible.
                UserDialogs.Instance.HideLoading();
                BleCharacteristic.SetMldpDelayToDefault();
                HistoryShareEnabled = true;
                await dialogs.AlertAsync(myResult == RT1xxCalResult.Success ? Resources.Resources.RT100ExportFile_Success : Resources.Resources.UserDialog_Fail);
                // A new command is built on each export and can run while HistoryShareEnabled is
                // true; passing a null scheduler leaves ReactiveUI to pick its default.
                ShareCommand = ReactiveCommand.Create(async() =>
                    {
                        var userDialogs = Mvx.Resolve<IUserDialogs>();
                        // Checks storage permission first. If it is missing, the code shows the
                        // rationale when the platform asks for one, then requests it and takes the
                        // returned status when the result has an entry for storage.
                        PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);

                        if (status != PermissionStatus.Granted)
                        {
                           if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                            {
                                await userDialogs.AlertAsync(Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessText,Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessTitle,Resources.Resources.G_OK );
                            }
                            var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);

                            if (results.ContainsKey(Permission.Storage))
                            {
                                status = results[Permission.Storage];
                            }
                        }

                        // A granted status writes and shares the file; a denied or other known
                        // status shows the access-denied alert, and Unknown ends silently.
                        if (status == PermissionStatus.Granted)
                        {
                            try
                            {
                                var fileStore = Mvx.IoCProvider.Resolve<IMvxFileStore>();

                                // The file name is the product id plus the current day in
                                // yyyy-MM-dd, under MyDocuments, so exports on the same day target
                                // the same path.
                                var docFile = $"{ProductId}-{DateTime.Now.ToString("yyyy-MM-dd")}.csv";
                                var targetFile =
                                    $"{Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)}/{docFile}";
                                NativePathName = fileStore.NativePath(targetFile);
                                ShareTitle = Resources.Resources.LevelDatalogViewModel_WriteFile_SharetTitle;
                                // GetCsvString resets receivedstr and re-enables reading, so the
                                // file holds the data only on the first share after an export.
                                string csvString = GetCsvString();
                                fileStore.WriteFile(targetFile, csvString);
                            }
                            catch (Exception e)
                            {
                                // A failed write is only logged; the share request below still
                                // runs with whatever NativePathName holds at that point.
                                LogUtil.Info(e);
                            }

                            // The share request is not awaited, so the code below runs without
                            // waiting for the share to finish.
                            Share.RequestAsync(new ShareFileRequest
                            {
                                Title = ShareTitle,
                                File = new ShareFile(NativePathName)
                        });

                            // isiOS comes from the base class; on other platforms a toast shows
                            // where the file was saved.
                            if (!isiOS)
                            {
                                userDialogs.Toast(string.Format(Resources.Resources.LevelDatalogViewModel_Toast_DataExport, NativePathName),null);
                            }
                        }
                        else if (status != PermissionStatus.Unknown)
                        {
                            await userDialogs.AlertAsync(Resources.Resources.LevelDatalogViewModel_Dialog_AccessDenied,Resources.Resources.LevelDatalogViewModel_Dialog_AccessDeniedHeader,Resources.Resources.G_OK);
                        }
                    },
                    this.WhenAnyValue(x => x.HistoryShareEnabled),scheduler:null );
                // Reading resumes here even before the user shares; GetCsvString turns it on again
                // when the file is written.
                ToggleDeviceValueReading(true);
            }
            else
            {
                ToggleDeviceValueReading(true);
            }
            
        }
        /// <summary>
        /// Set by ResumeReading(true) and checked only at the start of each pass of
        /// ReceiveDataCommand, so a packet already in progress still finishes.
        /// </summary>
        private bool Cancel;

        /// <summary>
        /// History export for a progress dialog. It picks a count from the selected index and
        /// chooses one 48-byte record per packet or, from firmware 128, four records in 180 bytes.
        /// It then starts the export on the probe and polls packet by packet, with up to three
        /// tries each, appending CSV rows to receivedstr. It leaves reading off when done;
        /// ResumeReading or GetCsvString turns it back on.
        /// </summary>
        public async Task ReceiveDataCommand(IProgressDialog vm)
        {
            ToggleDeviceValueReading(false);
            Cancel = false;
            // An index of -1 presets 60 records; indices 0 to 5 then set both the count and the
            // estimate text.
            if (ExportItemSelectIndex == -1) input_num = 60;
            if (ExportItemSelectIndex == 0)
            {
                input_num = 60;
                EstimatedTimeStr = "Serial port: 5 second.\r\nBletooth: 30 second.";
            }
            else if (ExportItemSelectIndex == 1)
            {
                input_num = 1440;
                EstimatedTimeStr = "Serial port: 2 minutes.\r\nBletooth: 11 minutes.";
            }
            else if (ExportItemSelectIndex == 2)
            {
                input_num = 10080;
                EstimatedTimeStr = "Serial port: 15 minutes.\r\nBletooth: 80 minutes.";
            }
            else if (ExportItemSelectIndex == 3)
            {
                input_num = 21600;
                EstimatedTimeStr = "Serial port: 30 minutes.\r\nBletooth: 170 minutes.";
            }
            else if (ExportItemSelectIndex == 4)
            {
                input_num = 43200;
                EstimatedTimeStr = "Serial port: 60 minutes.\r\nBletooth: 340 minutes.";
            }
            else if(ExportItemSelectIndex==5)
            {
                input_num = DataNum;
                EstimatedTimeStr = "Depending on the total number.";
            }

            // Applies the same caps as the mobile export: at most 83000 and at most DataNum.
            if (input_num > 83000) input_num = 83000;
            if (input_num > DataNum) input_num = DataNum;
            // Nothing is sent unless the master is an RT1xxModbusBleMaster, and in that case
            // reading stays off.
            var probeModbusRtuMaster = ModbusRtuMaster as RT1xxModbusBleMaster;
            if (probeModbusRtuMaster != null)
            {
                // pkglen is the reply size, PollTime the number of records per packet and
                // singlePkglen the byte stride between records inside a packet.
                int pkglen = 48;
                int PollTime = 1;
                int singlePkglen = 44;
                if (input_num <= 83000 && input_num <= DataNum && input_num > 0)
                {
                    try
                    {
                        BtnHistoryState = false;
                        receivedstr = "";

                        List<String> received_buff = new List<String>();
                        List<byte> History_Buff = new List<byte>();
                        var tmp = await ModbusRtuMaster.ReadMultipleRegisters(43029, 6);
                        CustomName = ModbusUtility.GetString(tmp, 2, 4);
                        CustomName = ","+CustomName;
                        if ((tmp[0] & 0x200) == 0)
                            CustomName = "";
                        // Sets read and write timeouts of 1000 for each stream exchange in the
                        // loop.
                        ModbusRtuMaster.StreamResource.ReadTimeout = 1000;
                        ModbusRtuMaster.StreamResource.WriteTimeout = 1000;
                        // The firmware number is the version text after its first four characters.
                        // If that does not parse, or is below 128, the 48-byte single-record
                        // layout stays.
                        if (int.TryParse(parameter.FwVersion.Remove(0, 4), out var FwVersion))
                        {
                            if (FwVersion >= 115)
                            {
                                pkglen = 48;
                                if (FwVersion >= 128)
                                {
                                    pkglen = 180;
                                    // From here input_num counts packets, not records, and the
                                    // extra loop pass is kept for the closing reply. For example,
                                    // 1440 records gives 360, and the loop then runs 361 passes.
                                    input_num = input_num / 4;
                                    PollTime = 4;
                                    singlePkglen = 44;
                                }
                            }
                        }

                        // Drops any bytes left in the input buffer before the start request, so
                        // the first poll reads only new replies.
                        ModbusRtuMaster.StreamResource.DiscardInBuffer();
                        // Only the 180-byte layout passes this test, so the multi-record start
                        // request is used exactly when four records share a packet.
                        if (pkglen >= 136)
                        {
                            // This turns packets back into a record count, rounded down to a
                            // multiple of 4. 360 becomes 1440, and a request for 1442 records also
                            // ends up as 1440.
                            await probeModbusRtuMaster.ExportMultipleFile((input_num * 4));
                        }
                        else
                        {
                            await probeModbusRtuMaster.ExportFile(input_num);
                        }

                        // Gives the probe one second after the start request before the first
                        // poll.
                        await Task.Delay(1000);

                        // vm is used without a null check, so callers must pass a dialog.
                        vm.PercentComplete = 0;
                        TransmissionTimeVisibility = "Visible";

                        System.DateTime time = new System.DateTime(2020, 1, 1);
                        // 0x61 is sent for each new packet. After a short or unexpected reply, the
                        // retries within that pass send 0x78 instead, and the command returns to
                        // 0x61 before the next pass.
                        byte[] Buffer = {0x61};
                        DateTime dtStart = System.DateTime.Now;
                        // Runs one pass per packet plus one. The final pass waits for a 5-byte
                        // reply instead of a full packet, and a reply starting with end there
                        // stops the loop.
                        for (int i = 0; i < input_num + 1; i++)
                        {
                            // Allows up to three read tries per packet. A packet that fails all
                            // three adds no rows, but later rows keep their minute positions
                            // because timestamps come from i.
                            int timeout = 3;
                            if (i == input_num)
                                pkglen = 0x05;
                            // Cancellation is seen only here, between packets.
                            if (Cancel)
                                break;   

                            while (timeout > 0)
                            {
                                // This read can return fewer bytes than asked, so replies are
                                // gathered in History_Buff until a whole packet is there.
                                IEnumerable<byte> result = await ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(Buffer,
                                        pkglen, 0);
                                try
                                {
                                    if (result != null)
                                    {
                                        History_Buff.AddRange(result);
                                        // A full packet ends the tries for this pass; its framing
                                        // is checked after the loop.
                                        if (History_Buff.Count >= pkglen)
                                        {
                                            break;
                                        }
                                    }

                                    // With at least three bytes but no full packet, a reply
                                    // starting with the ASCII text end means the probe has nothing
                                    // more to send.
                                    if (History_Buff.Count >= 3)
                                    {
                                        if (History_Buff[0] == 'e' && History_Buff[1] == 'n' && History_Buff[2] == 'd')
                                        {
                                            // Setting i to input_num makes the for loop finish
                                            // after this pass, and progress is then computed as if
                                            // the last pass had run.
                                            i = (int)input_num;
                                            break;
                                        }
                                        else
                                        {
                                            // Otherwise the partial reply is discarded and one
                                            // immediate re-read is sent with 0x78; it is accepted
                                            // when it fills a packet or starts with end.
                                            History_Buff.Clear();
                                            Buffer = new byte[1] {0x78};
                                            var reRead =
                                                await ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(Buffer,
                                                    pkglen, 0);
                                            if (reRead != null)
                                            {
                                                History_Buff.AddRange(reRead);
                                            }

                                            if (History_Buff.Count >= 3)
                                            {
                                                if (History_Buff.Count >= pkglen ||
                                                    (History_Buff[0] == 'e' && History_Buff[1] == 'n' &&
                                                     History_Buff[2] == 'd'))
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        // Later tries in this pass keep using 0x78.
                                        Buffer = new byte[1] {0x78};
                                    } 
                                    else
                                    {
                                        Buffer = new byte[1] {0x78};
                                    }
                                    
                                    // Anything short of a full packet is dropped, so the next try
                                    // starts from an empty buffer rather than joining two partial
                                    // replies.
                                    if (History_Buff.Count != pkglen)
                                    {
                                        History_Buff.Clear();
                                    }
                                }
                                catch
                                {
                                    // The catch covers the re-read and the buffer checks. An
                                    // exception from the first read of a try bypasses it and
                                    // reaches the outer handler, which takes only
                                    // TaskCanceledException.
                                    Buffer = new byte[1] {0x78};
                                }
                                // Counts a try down; if all three pass without a break, the buffer
                                // is empty and the pass moves on.
                                --timeout;
                            }

                            if (History_Buff.Count >= pkglen)
                            {
                                // Rows are written only for a packet framed by 0xFF 0xAA at the
                                // start and 0xAA 0xFF at the end, so the 5-byte final reply never
                                // produces a row.
                                if (History_Buff[0] == 0xff && History_Buff[1] == 0xaa &&
                                    History_Buff[pkglen - 2] == 0xaa && History_Buff[pkglen - 1] == 0xff)
                                {
                                    // Each packet yields PollTime rows. Row j of packet i is
                                    // stamped i × PollTime + j minutes after the base, so packet
                                    // 3, record 2 lands at minute 14.
                                    for (int j = 0; j < PollTime; j++)
                                    {
                                        var historyBytes = History_Buff.ToArray();
                                        received_buff.Add(time.AddMinutes(i * PollTime + j).ToString("dd HH: mm:ss") +
                                                          ",");
                                       
                                        // Fields sit at the same offsets as in the one-record
                                        // layout, shifted by 44 per record: record 1 reads Edge at
                                        // byte 50, Temp at 54, nD at 58, Brix at 70 and the custom
                                        // value at 86. Each value is followed by a comma here, so
                                        // without the custom column a row ends with a comma after
                                        // Brix.
                                        received_buff.Add((BitConverter.ToSingle(historyBytes, singlePkglen * j + 6)).ToString() + ",");                                    
                                        received_buff.Add((BitConverter.ToSingle(historyBytes, singlePkglen * j + 10)).ToString() + ",");  
                                        received_buff.Add((BitConverter.ToSingle(historyBytes, singlePkglen * j + 14)).ToString() + ",");
                                        received_buff.Add((BitConverter.ToSingle(historyBytes, singlePkglen * j + 26)).ToString() + ","); 
                                        if (CustomName != "")
                                        {
                                            received_buff.Add(BitConverter.ToSingle(historyBytes, singlePkglen * j + 42)
                                                .ToString());
                                        }
                                        // The pieces for one record are appended and the list is
                                        // cleared, so the next record starts empty.
                                        foreach (String element in received_buff)
                                        {
                                            receivedstr += element;
                                        }

                                        receivedstr += "\r\n";
                                        received_buff.Clear();
                                    }
                                }

                                // On the final pass, a reply starting with end also stops the
                                // loop; this check runs only when at least pkglen bytes arrived.
                                if (i == input_num && History_Buff[0] == 'e' && History_Buff[1] == 'n' &&
                                    History_Buff[2] == 'd')
                                    break;
                            }
                            
                            // The next packet starts with the normal request again.
                            Buffer = new byte[1] {0x61};

                            History_Buff.Clear();

                            // A 40 ms pause and a buffer flush separate packets, so late bytes
                            // from this exchange are not read as the next reply.
                            await Task.Delay(40);
                            ModbusRtuMaster.StreamResource.DiscardInBuffer();
                            // Percent of passes: with 360 packets the last pass gives (int)(361 /
                            // 360 × 100) = 100, and an early end reaches at least 100 in the same
                            // way.
                            vm.PercentComplete = (int) (((double) (i + 1) / input_num) * 100);

                        }
                    }
                    catch (TaskCanceledException tce)
                    {
                    }

                    // Reached after the loop or after a TaskCanceledException; the estimate and
                    // time texts are cleared here.
                    TransmissionTimeVisibility = "Visible";
                    TransmissionTimeMessage = "";
                    EstimatedTimeStr = "";
                }
            }
        }
        
        /// <summary>
        /// Stops ReceiveDataCommand when asked and sends 0x63 to the probe without waiting for
        /// reply bytes. It then waits a second and turns value reading back on. Since Cancel is set
        /// only when IScancelTask is true, it can also be called after an export that ended
        /// normally.
        /// </summary>
        public async Task ResumeReading(bool IScancelTask)
        {
            if (IScancelTask)
            {
                Cancel = true;
            }

            byte[] Buffer = { 0x63 };

            var result = await ModbusRtuMaster.StreamResource.WriteReadAsyncNoCheckEnding(Buffer,
                0, 0);
            await Task.Delay(1000);
            ToggleDeviceValueReading(true);
        }
        
        /// <summary>
        /// Builds a three-row CSV: an Index header numbered 1 to 2500, then the LiveCCD and AirCCD
        /// values joined by commas. The header count is fixed and does not follow the array
        /// lengths. Taking the text resumes reading, re-enables both buttons, and clears
        /// receivedstr and both CCD strings.
        /// </summary>
        public string GetCCDString()
        {
            string receivedStr = "Index,";
           
            // i runs from 1 to 2500 with a comma after each number, so the header row ends with a
            // comma.
            for (int i = 1; i < 2501; i++)
            {
                receivedStr += i + ",";
            }

            receivedStr += "\n";
            receivedStr += "LiveCCD,";
            receivedStr += LiveCCDstr;
            receivedStr += "\n";
            receivedStr += "AirCCD,";
            receivedStr += AirCCDstr;

            ToggleDeviceValueReading(true);
            BtnCCDState = true;
            BtnHistoryState = true;
            receivedstr = "";
            LiveCCDstr = "";
            AirCCDstr = "";
            return  receivedStr;
        }

        /// <summary>
        /// Comma-joined CCD values from the last CCD export, filled by the two CCD methods and
        /// emptied by GetCCDString.
        /// </summary>
        String LiveCCDstr = "";
        String AirCCDstr = "";

        public ICommand ReceiveCCDMobileAsyncCommand => new MvxCommand(()=> ReceiveCCDMobileCommand());

        /// <summary>
        /// CCD export for the command binding. It asks for the live CCD and reads it, then asks for
        /// the air CCD and reads it, reporting 50 after the first and 100 after the second. It then
        /// alerts the outcome and builds CCDShareCommand.
        /// </summary>
        public async void ReceiveCCDMobileCommand()
        {
            ToggleDeviceValueReading(false);
            // Reset first, so a 100 left from an earlier export cannot count as success.
            CCDLogProgress = 0;
            var probeModbusRtuMaster = ModbusRtuMaster as RT1xxModbusBleMaster;
            if (probeModbusRtuMaster != null)
            {
                var dialogs = Mvx.Resolve<IUserDialogs>();
                try
                {
                    BtnCCDState = false;
                    BtnHistoryState = false;
                    UserDialogs.Instance.ShowLoading();
                    await probeModbusRtuMaster.ReceivedLiveCCDCommand();
                    var tmp = await probeModbusRtuMaster.ExportCCDFile();
                    LiveCCDstr = String.Join(",", tmp);
                    CCDLogProgress = 50;
                    await probeModbusRtuMaster.ReceivedAirCCDCommand();
                    tmp = await probeModbusRtuMaster.ExportCCDFile();
                    AirCCDstr = String.Join(",", tmp);
                    CCDLogProgress = 100;
                }
                catch 
                {
                }

                // Any exception in the transfer is swallowed, and success is judged only from
                // CCDLogProgress reaching 100. A failure after the live read leaves it at 50 and
                // shows the fail text.
                UserDialogs.Instance.HideLoading();
                await dialogs.AlertAsync(CCDLogProgress == 100 ? Resources.Resources.RT100ExportFile_Success : Resources.Resources.UserDialog_Fail);
                // Sharing is enabled only on success. On failure the buttons come back here, while
                // after success they stay off until GetCCDString runs.
                CCDShareEnabled = CCDLogProgress == 100;
                if (!CCDShareEnabled)
                {
                    BtnCCDState = true;
                    BtnHistoryState = true;
                }
                // Uses the same permission, write and share flow as ShareCommand and writes
                // GetCCDString output under the same yyyy-MM-dd name pattern, so a CCD export and
                // a history export on one day share a path.
                CCDShareCommand = ReactiveCommand.Create(async () =>
                    {
                        var userDialogs = Mvx.Resolve<IUserDialogs>();
                        PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);

                        if (status != PermissionStatus.Granted)
                        {
                           if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                            {
                                await userDialogs.AlertAsync(Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessText,Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessTitle,Resources.Resources.G_OK );
                            }
                            var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);

                            if (results.ContainsKey(Permission.Storage))
                            {
                                status = results[Permission.Storage];
                            }
                        }

                        if (status == PermissionStatus.Granted)
                        {
                            try
                            {
                                var fileStore = Mvx.IoCProvider.Resolve<IMvxFileStore>();

                                var docFile = $"{ProductId}-{DateTime.Now.ToString("yyyy-MM-dd")}.csv";
                                var targetFile =
                                    $"{Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)}/{docFile}";
                                NativePathName = fileStore.NativePath(targetFile);
                                ShareTitle = Resources.Resources.LevelDatalogViewModel_WriteFile_SharetTitle;
                                string csvString = GetCCDString();
                                fileStore.WriteFile(targetFile, csvString);
                            }
                            catch (Exception e)
                            {
                                LogUtil.Info(e);
                            }

                            Share.RequestAsync(new ShareFileRequest
                            {
                                Title = ShareTitle,
                                File = new ShareFile(NativePathName)
                        });

                            if (!isiOS)
                            {
                                userDialogs.Toast(string.Format(Resources.Resources.LevelDatalogViewModel_Toast_DataExport, NativePathName),null);
                            }
                        }
                        else if (status != PermissionStatus.Unknown)
                        {
                            await userDialogs.AlertAsync((Resources.Resources.LevelDatalogViewModel_Dialog_AccessDenied),Resources.Resources.LevelDatalogViewModel_Dialog_AccessDeniedHeader,Resources.Resources.G_OK);
                        }
                    },
                    this.WhenAnyValue(x => x.CCDShareEnabled),scheduler:null );
                // Reading resumes inside the branch for an RT1xxModbusBleMaster; GetCCDString
                // turns it on again when the file is written.
                ToggleDeviceValueReading(true);
            }
        } 
        /// <summary>
        /// Dialog-driven CCD export with the same live-then-air sequence, reporting 0, 50 and 100
        /// into vm. Errors are swallowed, so vm's last percent shows how far it got. It shows the
        /// loading overlay and leaves reading off; GetCCDString turns reading back on.
        /// </summary>
        public async Task ReceiveCCDCommand(IProgressDialog vm)
        {
            ToggleDeviceValueReading(false);
            // vm is used before the master check, so callers must pass a dialog.
            vm.PercentComplete = 0;
            var probeModbusRtuMaster = ModbusRtuMaster as RT1xxModbusBleMaster;
            if (probeModbusRtuMaster != null)
            {
                var dialogs = Mvx.Resolve<IUserDialogs>();
                try
                {
                    BtnCCDState = false;
                    BtnHistoryState = false;
                    UserDialogs.Instance.ShowLoading();
                    await probeModbusRtuMaster.ReceivedLiveCCDCommand();
                    var tmp = await probeModbusRtuMaster.ExportCCDFile();
                    LiveCCDstr = String.Join(",", tmp);
                    vm.PercentComplete = 50;
                    await probeModbusRtuMaster.ReceivedAirCCDCommand();
                     tmp = await probeModbusRtuMaster.ExportCCDFile();
                    AirCCDstr = String.Join(",", tmp);
                    vm.PercentComplete = 100;
                }
                catch
                {
                }
            }
        }

        public ICommand SetSaveTimeAsyncCommand => new MvxCommand(()=> SetSaveTimeAsync());


        /// <summary>
        /// Accepts 0 to 100 inclusive: 100 passes, while 100.1 and -0.5 fail, and NaN fails because
        /// every comparison with it is false.
        /// </summary>
        public bool IsValueValid(float data)
        {
            if (data <= 100 && data >= 0)
                return true;
            return false;
        }
        
        /// <summary>
        /// Prompts for a number and, on confirmation, reports a result chosen only by the master
        /// type: Success for an RT1xxModbusBleMaster, ExportError otherwise. Reading is off for the
        /// whole prompt and back on at the end.
        /// </summary>
        public async void SetSaveTimeAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var result =
                await dialogs.PromptAsync(new PromptConfig
                {
                    IsCancellable = true,
                    OkText = Resources.Resources.G_OK,
                    InputType = InputType.Password,
                    Title = Resources.Resources.RT1xxPassword_Dialog_Title,
                    Message = Resources.Resources.RT100InputTime_Text,
                    OnTextChanged = arg =>
                    {
                        if (arg.Value != null)
                        {
                            try
                            {
                                // Each change parses straight into the shared input_num, so the
                                // last valid typed value stays there even if the user cancels. -5
                                // overflows UInt32 and abc fails to parse, and both mark the text
                                // invalid.
                                input_num = Convert.ToUInt32(arg.Value);
                                // The valid range is 1 to 65534, so 65535 and 0 are rejected.
                                arg.IsValid = input_num < 65535 && input_num != 0;
                            }
                            catch (FormatException e)
                            {
                                arg.IsValid = false;
                            }
                            catch (OverflowException e)
                            {
                                arg.IsValid = false;
                            }
                        }
                        else
                        {
                            arg.IsValid = false;
                        }
                    }
                });


            if (result.Ok)
            {
                RT1xxCalResult myResult;
                try
                {
                    if (ModbusRtuMaster is RT1xxModbusBleMaster)
                    {
                        myResult = RT1xxCalResult.Success;
                    }
                    else
                        myResult = RT1xxCalResult.ExportError;
                }
                catch (TaskCanceledException tce)
                {
                    myResult = RT1xxCalResult.ExportError;
                }

                // ExportError shows the restore-factory text as both message and title; Success
                // shows myResult.ToText() with the operation-successful title.
                await dialogs.AlertAsync(myResult == RT1xxCalResult.ExportError?
                    Resources.Resources.RT100RestoreFactorySetting_Success : myResult.ToText(),myResult == RT1xxCalResult.ExportError?
                    Resources.Resources.RT100RestoreFactorySetting_Success:Resources.Resources.RT100OPerationSuccessful_title);
            }
            ToggleDeviceValueReading(true);
        }
        /// <summary>
        /// Reads four register blocks in turn and formats each value for display.
        /// ModbusUtility.GetSingle and GetUInt32 take the high word first, so in each pair the
        /// higher index is the high word and the lower index the low word. If a read throws, the
        /// properties after it keep their old values.
        /// </summary>
        public override async Task LoadDiagnosisAsync()
        {
            // BrixBias comes from indices 6 and 7 of these 21 registers and is shown with one
            // decimal.
            ushort[] tmp1 = await ModbusRtuMaster.ReadMultipleRegisters(44001, 21);

            BrixBias = ModbusUtility.GetSingle(tmp1[7], tmp1[6]).ToString("F1");

            // 32 registers from 46000 hold the edge and peak values. Each display uses its own
            // format, such as F2 for two decimals or E1 for one-digit scientific notation, where
            // 0.000123 shows as 1.2E-004.
            ushort[] tmp = await ModbusRtuMaster.ReadMultipleRegisters(46000, 32);
            Edge = ModbusUtility.GetSingle(tmp[1], tmp[0]).ToString("F2");
            FistYmax = ModbusUtility.GetSingle(tmp[15], tmp[14]).ToString("F3");
            Dysmoothmax = ModbusUtility.GetSingle(tmp[17], tmp[16]).ToString();
            SecYmax = ModbusUtility.GetSingle(tmp[19], tmp[18]).ToString("E1");
            // FirstEdg and SecEdg come from one 32-bit value. SecEdg is its upper 16 bits and
            // FirstEdg its lower 16 bits. For 0x00120034, SecEdg shows 18 and FirstEdg shows 52.
            FirstEdg = (ModbusUtility.GetUInt32(tmp[21], tmp[20]) & 0xFFFF).ToString();
            SecEdg = (ModbusUtility.GetUInt32(tmp[21], tmp[20]) >>16).ToString();
            FirstBestEdg = ModbusUtility.GetSingle(tmp[23], tmp[22]).ToString("F5");
            SecBestEdg = ModbusUtility.GetSingle(tmp[25], tmp[24]).ToString("F3");
            SpecTemp = ModbusUtility.GetSingle(tmp[27], tmp[26]).ToString("F1");
            PeakNum = ModbusUtility.GetSingle(tmp[29], tmp[28]).ToString();
            // DataNum is the stored record count, and both history exports cap their request at
            // it.
            DataNum = ModbusUtility.GetUInt32(tmp[31], tmp[30]);

            // Brix range limits come from four registers at 52000, shown with two decimals each.
            ushort[] brixRange = await ModbusRtuMaster.ReadMultipleRegisters(52000, 4);
            BrixMin = ModbusUtility.GetSingle(brixRange[1], brixRange[0]).ToString("F2");
            BrixMax = ModbusUtility.GetSingle(brixRange[3], brixRange[2]).ToString("F2");
            
            // The nD maximum comes from two registers at 43042, reusing tmp1.
            tmp1 = await ModbusRtuMaster.ReadMultipleRegisters(43042, 2);
            nDMax = (ModbusUtility.GetSingle(tmp1[1], tmp1[0])).ToString("F2");
        }

        private string[] _diagnosisConditions;

        public string[] DiagnosisConditions
        {
            get => _diagnosisConditions;
            protected set
            {
                if (Equals(DiagnosisConditions, value))
                {
                    return;
                }

                _diagnosisConditions = value;
                RaisePropertyChanged(() => DiagnosisConditions);
            }
        }

        private string _brixBias;
        public string BrixBias
        {
            get => _brixBias;
            set
            {
                if (string.Equals(_brixBias, value, StringComparison.Ordinal))
                {
                    return;
                }

                _brixBias = value;
                RaisePropertyChanged(() => BrixBias);
            }
        }

        

        /// <summary>
        /// Kept as uint so it can cap input_num directly; a value of 0 makes both history exports
        /// read nothing.
        /// </summary>
        private uint _dataNum;
        public uint DataNum
        {
            get => _dataNum;
            set
            {
                if (_dataNum == value)
                {
                    return;
                }

                _dataNum = value;
                RaisePropertyChanged(() => DataNum);
            }
        }

        private string _edge;
        public string Edge
        {
            get => _edge;
            set
            {
                if (string.Equals(_edge, value, StringComparison.Ordinal))
                {
                    return;
                }

                _edge = value;
                RaisePropertyChanged(() => Edge);
            }
        }

        private string _fistYmax;
        public string FistYmax
        {
            get => _fistYmax;
            set
            {
                if (string.Equals(_fistYmax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _fistYmax = value;
                RaisePropertyChanged(() => FistYmax);
            }
        }

        private string _secYmax;
        public string SecYmax
        {
            get => _secYmax;
            set
            {
                if (string.Equals(_secYmax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _secYmax = value;
                RaisePropertyChanged(() => SecYmax);
            }
        }

        private string _specTemp;
        public string SpecTemp
        {
            get => _specTemp;
            set
            {
                if (string.Equals(_specTemp, value, StringComparison.Ordinal))
                {
                    return;
                }

                _specTemp = value;
                RaisePropertyChanged(() => SpecTemp);
            }
        }

        private string _firstEdg;
        public string FirstEdg
        {
            get => _firstEdg;
            set
            {
                if (string.Equals(_firstEdg, value, StringComparison.Ordinal))
                {
                    return;
                }

                _firstEdg = value;
                RaisePropertyChanged(() => FirstEdg);
            }
        }

        private string _firstBestEdg;
        public string FirstBestEdg
        {
            get => _firstBestEdg;
            set
            {
                if (string.Equals(_firstBestEdg, value, StringComparison.Ordinal))
                {
                    return;
                }

                _firstBestEdg = value;
                RaisePropertyChanged(() => FirstBestEdg);
            }
        }

        private string _secEdg;
        public string SecEdg
        {
            get => _secEdg;
            set
            {
                if (string.Equals(_secEdg, value, StringComparison.Ordinal))
                {
                    return;
                }

                _secEdg = value;
                RaisePropertyChanged(() => SecEdg);
            }
        }

        private string _peakNum;
        public string PeakNum
        {
            get => _peakNum;
            set
            {
                if (string.Equals(_peakNum, value, StringComparison.Ordinal))
                {
                    return;
                }

                _peakNum = value;
                RaisePropertyChanged(() => PeakNum);
            }
        }
        
        private string _dysmoothmax;
        public string Dysmoothmax
        {
            get => _dysmoothmax;
            set
            {
                if (string.Equals(_dysmoothmax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dysmoothmax = value;
                RaisePropertyChanged(() => Dysmoothmax);
            }
        }
        
        private string _secBestEdg;
        public string SecBestEdg
        {
            get => _secBestEdg;
            set
            {
                if (string.Equals(_secBestEdg, value, StringComparison.Ordinal))
                {
                    return;
                }

                _secBestEdg = value;
                RaisePropertyChanged(() => SecBestEdg);
            }
        }
        
        private string _brixMax;
        public string BrixMax
        {
            get => _brixMax;
            set
            {
                if (string.Equals(_brixMax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _brixMax = value;
                RaisePropertyChanged(() => BrixMax);
            }
        }
        
        private string _brixMin;
        public string BrixMin
        {
            get => _brixMin;
            set
            {
                if (string.Equals(_brixMin, value, StringComparison.Ordinal))
                {
                    return;
                }

                _brixMin = value;
                RaisePropertyChanged(() => BrixMin);
            }
        }
        
        private string _nDMax;
        public string nDMax
        {
            get => _nDMax;
            set
            {
                if (string.Equals(_nDMax, value, StringComparison.Ordinal))
                {
                    return;
                }

                _nDMax = value;
                RaisePropertyChanged(() => nDMax);
            }
        }
        
        /// <summary>
        /// Re-casts the base master on every access. The cast throws if the base holds a master
        /// that is not a ProbeModbusMaster, while the export methods further test for
        /// RT1xxModbusBleMaster with as.
        /// </summary>
        public new ProbeModbusMaster ModbusRtuMaster => (ProbeModbusMaster) base.ModbusRtuMaster;
        protected override Model.Probe Probe { get; }

        /// <summary>
        /// Passes the connection and page parameter to the base and keeps the parameter for its
        /// FwVersion.
        /// </summary>
        public RT5xDiagnosisViewModel(RT1xxModbusBleMaster ble, DevicePageParameter name) : base(ble, name)
        {
            parameter = name;
        }

     

       
    }
}
