/*
 * Drives calibration, 4–20 mA span setup, factory reset, register export and live charting for one
 * family of probes reached through an ST765ModbusRtuMaster. The calibration flows share one
 * sequence: CanCalibrate checks the device work mode, device polling is paused with
 * ToggleDeviceValueReading(false), IUserDialogs asks for confirmation or a value, the master call
 * runs under a loading dialog, the result is shown, and polling resumes after a 4 second wait.
 * ShareAllDataCommand first runs DoExportData to fill the csv field, then WriteAllDataFileAsync
 * writes that text to a file, which is then shared. CreateChartModel must run before UpdateAction
 * can plot, because UpdateAction only charts when ChartModel is set and it fills the collections
 * that CreateChartModel creates.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using Modbus.Utility;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.File;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ReactiveUI;
using torsaTix.Core.Resources;
using torsaTix.Model;
using torsaTix.Modbus;
using Xamarin.Essentials;
using DataPoint = OxyPlot.DataPoint;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Keeps every member through linking, since views reach these properties and commands by
    /// binding rather than by direct calls.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class ST76xCalibration : ProbeCalibration
    {
        /// <summary>
        /// Label of the main measured quantity. The constructor can replace the free-chlorine
        /// default by product id, and CreateChartModel copies it into the main axis title only when
        /// the chart is built, so a later change does not retitle an existing chart.
        /// </summary>
        public string MeasureType
        {
            get { return this._measureType; }
            set
            {
                // The ordinal comparison skips the change notification when the text is unchanged,
                // so bound views are not refreshed for nothing; the other setters below follow the
                // same pattern.
                if (string.Equals(this._measureType, value, StringComparison.Ordinal)) return;
                this._measureType = value;
                this.RaisePropertyChanged(nameof(this.MeasureType));
            }
        }
        /// <summary>
        /// Caption for the zero-calibration control; the constructor swaps it for the CL2 resource
        /// when the product id is 58444.
        /// </summary>
        public string zeroCalStr
        {
            get { return this._zeroCalStr; }
            set
            {
                if (string.Equals(this._zeroCalStr, value, StringComparison.Ordinal)) return;
                this._zeroCalStr = value;
                this.RaisePropertyChanged(nameof(this.zeroCalStr));
            }
        }
        /// <summary>
        /// Caption for the slope-calibration control; for product id 58444 it is swapped together
        /// with the zero caption.
        /// </summary>
        public string slopeCalStr
        {
            get { return this._slopeCalStr; }
            set
            {
                if (string.Equals(this._slopeCalStr, value, StringComparison.Ordinal)) return;
                this._slopeCalStr = value;
                this.RaisePropertyChanged(nameof(this.slopeCalStr));
            }
        }
        /// <summary>
        /// Caption for the main 4–20 mA span control; for product id 58444 it gets the CL2 variant.
        /// </summary>
        public string spanmAStr
        {
            get { return this._spanmAStr; }
            set
            {
                if (string.Equals(this._spanmAStr, value, StringComparison.Ordinal)) return;
                this._spanmAStr = value;
                this.RaisePropertyChanged(nameof(this.spanmAStr));
            }
        }
        /// <summary>
        /// Caption for the sulfite 4–20 mA span control; the shown code never changes it from the
        /// field default.
        /// </summary>
        public string sulSpanmAStr
        {
            get { return this._sulSpanmAStr; }
            set
            {
                if (string.Equals(this._sulSpanmAStr, value, StringComparison.Ordinal)) return;
                this._sulSpanmAStr = value;
                this.RaisePropertyChanged(nameof(this.sulSpanmAStr));
            }
        }

        /// <summary>
        /// Set once in the constructor and true only for product id 58444, so views can bind to it
        /// to decide which controls appear.
        /// </summary>
        public bool isST765SSDCL
        {
            get { return this._isST765SSDCL; }
            set
            {
                if (this._isST765SSDCL == value) return;
                this._isST765SSDCL = value;
                this.RaisePropertyChanged(nameof(this.isST765SSDCL));
            }
        }

        /// <summary>
        /// Text of the latest CL_ppm value, formatted with the product's own format string by
        /// UpdateAction.
        /// </summary>
        public string MainReadingStr
        {
            get { return this._MainReadingStr; }
            set
            {
                if (string.Equals(this._MainReadingStr, value, StringComparison.Ordinal)) return;
                this._MainReadingStr = value;
                this.RaisePropertyChanged(nameof(this.MainReadingStr));
            }
        }

        /// <summary>
        /// Only updated when a reading carries a Sulfite entry, so it keeps its last value (or
        /// null) for readings without one.
        /// </summary>
        public string SulReadingStr
        {
            get { return this._SulReadingStr; }
            set
            {
                if (string.Equals(this._SulReadingStr, value, StringComparison.Ordinal)) return;
                this._SulReadingStr = value;
                this.RaisePropertyChanged(nameof(this.SulReadingStr));
            }
        }

        /// <summary>
        /// Temperature text, always formatted by UpdateAction with one decimal place.
        /// </summary>
        public string TempReadingStr
        {
            get { return this._TempReadingStr; }
            set
            {
                if (string.Equals(this._TempReadingStr, value, StringComparison.Ordinal)) return;
                this._TempReadingStr = value;
                this.RaisePropertyChanged(nameof(this.TempReadingStr));
            }
        }

        /// <summary>
        /// pH text, formatted by UpdateAction with two decimal places.
        /// </summary>
        public string pHReadingStr
        {
            get { return this._pHReadingStr; }
            set
            {
                if (string.Equals(this._pHReadingStr, value, StringComparison.Ordinal)) return;
                this._pHReadingStr = value;
                this.RaisePropertyChanged(nameof(this.pHReadingStr));
            }
        }

        /// <summary>
        /// Written both by UpdateAction from each reading and by CanCalibrate from a direct device
        /// query, so it shows whichever of the two ran last.
        /// </summary>
        public string WorkModeStr
        {
            get { return this._WorkModeStr; }
            set
            {
                if (string.Equals(this._WorkModeStr, value, StringComparison.Ordinal)) return;
                this._WorkModeStr = value;
                this.RaisePropertyChanged(nameof(this.WorkModeStr));
            }
        }


        /// <summary>
        /// Each read of these expression-bodied properties builds a new MvxCommand; the bool
        /// parameter is the isSul flag that picks the sulfite channel instead of the main one.
        /// </summary>
        public ICommand CLZeroCommand => new MvxCommand<bool>(DoZeroCalibrationAsync);

        public ICommand CLSlopeCommand => new MvxCommand<bool>(DoSlopeCalibrationAsync);

        /// <summary>
        /// The pH commands take no parameter; the buffer value, where one is needed, comes from the
        /// prompt.
        /// </summary>
        public ICommand pH7Command => new MvxCommand(DopH7CalibrationAsync);

        public ICommand pHLowCommand => new MvxCommand(DopHLowCalibrationAsync);

        public ICommand pHHighCommand => new MvxCommand(DopHHighCalibrationAsync);

        /// <summary>
        /// Assigned once in the constructor; the setter exists so the change notification reaches
        /// views bound to it.
        /// </summary>
        public ReactiveUI.ReactiveCommand ShareAllDataCommand
        {
            get { return this._shareAllDataCommand; }
            set
            {
                if (Equals(this._shareAllDataCommand, value)) return;
                this._shareAllDataCommand = value;
                this.RaisePropertyChanged(nameof(this.ShareAllDataCommand));
            }
        }

        /// <summary>
        /// Platform path of the last file written by WriteAllDataFileAsync; the share command reads
        /// it to build the ShareFile and the toast text.
        /// </summary>
        public string NativePathName
        {
            get { return this._nativePathName; }
            protected set
            {
                if (string.Equals(this._nativePathName, value, StringComparison.Ordinal)) return;
                this._nativePathName = value;
                this.RaisePropertyChanged(nameof(this.NativePathName));
            }
        }

        /// <summary>
        /// Title for the share sheet, set by WriteAllDataFileAsync just before the file is written.
        /// </summary>
        public string ShareTitle
        {
            get { return this._shareTitle; }
            protected set
            {
                if (string.Equals(this._shareTitle, value, StringComparison.Ordinal)) return;
                this._shareTitle = value;
                this.RaisePropertyChanged(nameof(this.ShareTitle));
            }
        }


        /// <summary>
        /// Unlike the calibration commands, these three do not run the CanCalibrate work-mode check
        /// before starting.
        /// </summary>
        public ICommand Span20mACommand => new MvxCommand(DoSpan20mAAsync);
        public ICommand SulSpan20mACommand => new MvxCommand(DoSulSpan20mAAsync);
        public ICommand RestoreFatcoryCommand => new MvxCommand(DoRestoreFactoryParamAsync);

        /// <summary>
        /// Another name for the typed ModbusRtuMaster property; DoExportData reads registers
        /// through it.
        /// </summary>
        private ST765ModbusRtuMaster _st765RtuMaster => ModbusRtuMaster;

        /// <summary>
        /// Default captions; the constructor replaces some of them by product id.
        /// </summary>
        string _measureType = Resources.Resources.G_Free_Chlorine;
        string _zeroCalStr = Resources.Resources.G_ZeroCalibration;
        string _slopeCalStr = Resources.Resources.G_SlopeCalibration;
        string _spanmAStr = Resources.Resources.G_4_20mASpan;
        string _sulSpanmAStr = Resources.Resources.G_Sul_20mASpan;

        /// <summary>
        /// The product-id checks below read ProductId, so they rely on the base constructor having
        /// set it from the passed parameters.
        /// </summary>
        public ST76xCalibration(ST765ModbusRtuMaster ble, DevicePageParameter param) : base(ble, param)
        {
            // Each id listed here replaces the free-chlorine label; an id that matches none of
            // them keeps the default.
            if ((int)this.ProductId == 53624)
                MeasureType = Resources.Resources.G_Sulfite;

            if ((int)this.ProductId == 53614)
                MeasureType = Resources.Resources.G_Ozone;

            if ((int)this.ProductId == 59643)
                MeasureType = Resources.Resources.G_Bromine;

            // Product id 58444 switches three captions to their CL2 resources; the sulfite span
            // caption is left as it is.
            if ((int)this.ProductId == 58444)
            {
                this.zeroCalStr = Resources.Resources.G_CL2_ZeroCalibration;
                this.slopeCalStr = Resources.Resources.G_CL2_SlopeCalibration;
                this.spanmAStr = Resources.Resources.G_CL2_20mASpan;
            }

            this.isST765SSDCL = (int)this.ProductId == 58444;

            // The export runs first, before any permission check, so the device registers are read
            // even if storage access is later refused; only the file write and share depend on the
            // permission.
            this.ShareAllDataCommand = ReactiveUI.ReactiveCommand.Create(async () =>
            {
                var vm = Mvx.Resolve<Acr.UserDialogs.IUserDialogs>();
                await this.DoExportData(null);

                // If storage access is not granted, an optional rationale alert is shown and
                // permission is requested; the status is taken from the request result only when
                // that result contains the storage key, otherwise it keeps the earlier non-granted
                // value.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await vm.AlertAsync(Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessText, Resources.Resources.SpDatalogFileXFViewModel_Alert_AcessTitle, Resources.Resources.G_OK);
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    if (results.ContainsKey(Permission.Storage))
                        status = results[Permission.Storage];
                }
                // With access granted, the csv text is written, the share sheet is opened and a
                // toast names the path. Share.RequestAsync is not awaited here, so the toast
                // appears without waiting for the share to finish.
                if (status == PermissionStatus.Granted)
                {
                    await this.WriteAllDataFileAsync();
                    var results = new ShareFileRequest();
                    results.Title = this.ShareTitle;
                    results.File = new ShareFile(this.NativePathName);
                    Share.RequestAsync(results);
                    vm.Toast(string.Format(Resources.Resources.LevelDatalogViewModel_Toast_DataExport, this.NativePathName));
                }
                else if (status != PermissionStatus.Unknown)
                {
                    // A status of Unknown gets no alert; any other non-granted status shows the
                    // access-denied message.
                    await vm.AlertAsync(Resources.Resources.SpDatalogFileXFViewModel_Alert_DeniedText, Resources.Resources.LevelDatalogViewModel_Dialog_AccessDeniedHeader, Resources.Resources.G_OK);
                }
            });
        }

        /// <summary>
        /// Writes the csv text that DoExportData last built to the documents folder, under a name
        /// made of the product id, "-AllData-" and today's date in yyyy-MM-dd form, so every export
        /// on one day uses the same name. Any exception is logged and swallowed, so callers never
        /// see a failure, and NativePathName may already point at a file that was not written. The
        /// method contains no await, so it runs synchronously.
        /// </summary>
        public async Task WriteAllDataFileAsync()
        {

            try
            {
                var fileService = Mvx.IoCProvider.Resolve<IMvxFileStore>();

                var name = $"{this.ProductId}-AllData-{DateTime.Now.ToString("yyyy-MM-dd")}.csv";
                var path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + name;
                // The native form of the path is kept for the share request and toast, while the
                // file store writes to the plain path.
                this.NativePathName = fileService.NativePath(path);

                this.ShareTitle = Resources.Resources.LevelDatalogViewModel_WriteFile_SharetTitle;

                var vm = Mvx.Resolve<IUserDialogs>();
                // This is whatever DoExportData left in the csv field; it is null if no export has
                // ever filled it.
                var content = this.WriteCsvFile();
                fileService.WriteFile(path, content);
            }
            catch (Exception e)
            {
                LogUtil.Info(e);
            }
        }
        /// <summary>
        /// Hides the base property with a typed view. The explicit cast throws InvalidCastException
        /// if the base holds a master of another type.
        /// </summary>
        public new ST765ModbusRtuMaster ModbusRtuMaster => (ST765ModbusRtuMaster)base.ModbusRtuMaster;

        /// <summary>
        /// Builds the value prompt for one of four keys: "CL_Slope", "Sul_Slope", "pH_Low" and
        /// "pH_High". Any other key yields an empty message and placeholder under the generic slope
        /// title. Validation is delegated to IsCalibrationValid with the same key, so the ranges
        /// shown in the message and the ranges accepted there must be kept in step; for example,
        /// pH_Low shows 1.0 to 6.0 and accepts values strictly between 0.99 and 6.01.
        /// </summary>
        protected override PromptConfig GetPromptConfig(string param)
        {
            string message = "";
            string placeHolder = "";
            string title = Resources.Resources.G_SlopeCalibration;

            if (param == "CL_Slope")
            {
                // The upper bound shown is the product's upper range, except that product id 53607
                // shows 5.0, matching the same override in IsCalibrationValid.
                message = string.Format(Resources.Resources.ST76xCalibration_Prompt_SlopeMessage, this.ProductId.GetUpperRange());
                if ((int)this.ProductId == 53607)
                {
                    message = string.Format(Resources.Resources.ST76xCalibration_Prompt_SlopeMessage, 5.0);
                }
                placeHolder = "1.0";
                title = Resources.Resources.G_SlopeCalibration;

                // Only product id 58444 gets the CL2 slope title; other products keep the generic
                // one.
                if ((int)this.ProductId == 58444)
                {
                    title = Resources.Resources.G_CL2_SlopeCalibration;
                }
            }
            else if (param == "pH_Low")
            {
                message = string.Format(Resources.Resources.ST76xCalibration_Prompt_pHSlopeMessage, 1.0, 6.0);
                placeHolder = "4.0";
                title = Resources.Resources.G_acidCalibration;
            }
            else if (param == "pH_High")
            {
                message = string.Format(Resources.Resources.ST76xCalibration_Prompt_pHSlopeMessage, 8.0, 13.0);
                placeHolder = "10.0";
                title = Resources.Resources.G_baseCalibration;
            }
            else if (param == "Sul_Slope")
            {
                // The sulfite slope range is fixed at 100 regardless of product, matching the
                // 100.01 limit in IsCalibrationValid.
                message = string.Format(Resources.Resources.ST76xCalibration_Prompt_SlopeMessage, 100.0);
                placeHolder = "50.0";
                title = Resources.Resources.G_Sul_SlopeCalibration;
            }

            return new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.HM1500Calibration_Prompt_OkText,
                Placeholder = placeHolder,
                InputType = InputType.DecimalNumber,
                Title = title,
                Message = message,
                OnTextChanged = (arg) =>
                {
                    // Runs on every edit of the prompt text and sets IsValid; null text, or text
                    // that float.TryParse rejects, counts as invalid.
                    if (arg.Value != null)
                    {
                        try
                        {
                            if (float.TryParse(arg.Value, out float value))
                            {
                                arg.IsValid = this.IsCalibrationValid(value, param);
                            }
                            else
                            {
                                arg.IsValid = false;
                            }
                        }
                        catch (FormatException)
                        {
                            arg.IsValid = false;
                        }
                    }
                    else
                    {
                        arg.IsValid = false;
                    }
                }
            };
        }

        /// <summary>
        /// Checks an entered calibration value against an open range for the given key; each bound
        /// is widened by 0.01 so the printed limits themselves pass. For example, with an upper
        /// range of 10 the CL_Slope check accepts anything greater than 0.09 and less than 10.01,
        /// so 0.1 and 10.0 pass while 0.09 and 10.01 fail. An unknown key always returns false.
        /// </summary>
        public bool IsCalibrationValid(float concentration, string param)
        {
            var range = this.ProductId.GetUpperRange();
            // Product id 53607 uses a fixed upper limit of 5 instead of its stored upper range,
            // the same value the prompt message shows.
            if ((int)this.ProductId == 53607)
            {
                range = 5.0F;
            }

            if (param == "CL_Slope")
            {
                if (0.09 < concentration && concentration < range + 0.01)
                {
                    return true;
                }
                return false;
            }

            if (param == "Sul_Slope")
            {
                if (0.09 < concentration && concentration < 100.01)
                {
                    return true;
                }
                return false;
            }

            // pH acid buffer: accepts values from 1 to 6 inclusive in practice, because the bounds
            // are 0.99 and 6.01.
            if (param == "pH_Low")
            {
                if (0.99 < concentration && concentration < 6.01)
                {
                    return true;
                }
                return false;
            }

            // pH alkaline buffer: accepts values from 8 to 13 in practice, because the bounds are
            // 7.99 and 13.01.
            if (param == "pH_High")
            {
                if (7.99 < concentration && concentration < 13.01)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Reads the work mode straight from the device and returns true only for mode 0. Every
        /// other mode updates WorkModeStr, shows an alert naming the current mode and the Measuring
        /// mode needed, and returns false. Modes 2 and 3 share the self-cleaning label, and
        /// unlisted values get the unknown-mode label. Exceptions from GetworkMode are not caught
        /// here.
        /// </summary>
        public async Task<bool> CanCalibrate()
        {
            var mode = await this.ModbusRtuMaster.GetworkMode();
            switch (mode)
            {
                case 1:
                    WorkModeStr = Resources.Resources.G_PowerOnInitalizing;
                    break;
                case 2:
                    WorkModeStr = Resources.Resources.G_SelfCleaning;
                    break;
                case 3:
                    WorkModeStr = Resources.Resources.G_SelfCleaning;
                    break;
                case 0:
                    return true;
                default:
                    WorkModeStr = Resources.Resources.G_UnkonwMode;
                    break;
            }
            await Mvx.Resolve<IUserDialogs>().AlertAsync(String.Format(Resources.Resources.ST76xCalibration_Alert_CheckMode_Msg, this.WorkModeStr, Resources.Resources.G_Measuring));
            return false;
        }

        /// <summary>
        /// Zero calibration for the main or the sulfite channel, chosen by isSul. The work-mode
        /// check runs before polling is paused, so an early return leaves polling untouched. The
        /// title only varies with isSul for the ST765SSDCL product; other products always get the
        /// generic zero title.
        /// </summary>
        public async void DoZeroCalibrationAsync(bool isSul)
        {
            if (!await CanCalibrate()) return;
            this.ToggleDeviceValueReading(false);

            string zeroCalTitle = Resources.Resources.G_ZeroCalibration;
            if (this.ProductId == ProductId.ST765SSDCL)
            {
                if (isSul)
                {
                    zeroCalTitle = Resources.Resources.G_Sul_ZeroCalibration;
                }
                else
                {
                    zeroCalTitle = Resources.Resources.G_CL2_ZeroCalibration;
                }
            }

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            if (await dialogs.ConfirmAsync(Resources.Resources.ST76xCalibration_Prompt_ZeroMessage, zeroCalTitle, Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText))
            {
                ST765CalResult result;
                // The loading dialog is disposed when the using block ends, so it is gone before
                // the result alert opens. Without a master, the result is DeviceIddle and is
                // reported as a failure.
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Clear))
                {
                    if (this.ModbusRtuMaster != null)
                    {
                        if (isSul)
                        {
                            result = await this.ModbusRtuMaster.Sul_ZeroCalibrate();
                        }
                        else
                        {
                            result = await this.ModbusRtuMaster.CL_ZeroCalibrate();
                        }
                    }
                    else
                    {
                        result = ST765CalResult.DeviceIddle;
                    }
                }
                // On success, both message and title are the success text; otherwise the message
                // is the result's ToText() and the title is the failure text.
                await dialogs.AlertAsync(result == ST765CalResult.CalibrationSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : result.ToText(), result == ST765CalResult.CalibrationSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            // The 4 second wait runs whether the user confirmed or cancelled, and only then does
            // device polling resume.
            await Task.Delay(4 * 1000);
            this.ToggleDeviceValueReading(true);
        }



        /// <summary>
        /// Slope calibration: prompts for the standard concentration using the sulfite or
        /// main-channel limits, then sends the parsed value to the matching master method.
        /// </summary>
        public async void DoSlopeCalibrationAsync(bool isSul)
        {
            if (!await CanCalibrate()) return;
            this.ToggleDeviceValueReading(false);

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();

            PromptResult result;
            if (isSul)
            {
                result = await dialogs.PromptAsync(this.GetPromptConfig("Sul_Slope"));
            }
            else
            {
                result = await dialogs.PromptAsync(this.GetPromptConfig("CL_Slope"));
            }

            if (result.Ok)
            {
                if (!float.TryParse(result.Text, out float value))
                    return;

                ST765CalResult st765Result;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Clear))
                {
                    try
                    {
                        if (this.ModbusRtuMaster != null)
                        {
                            if (isSul)
                            {
                                st765Result = await this.ModbusRtuMaster.Sul_SlpoeCalibrate(value);
                            }
                            else
                            {
                                st765Result = await this.ModbusRtuMaster.CL_SlpoeCalibrate(value);
                            }
                        }
                        else
                        {
                            st765Result = ST765CalResult.DeviceIddle;
                        }
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        st765Result = ST765CalResult.DeviceIddle;
                    }
                }

                // On failure, the message here is the enum's ToString() text rather than ToText().
                await dialogs.AlertAsync(st765Result == ST765CalResult.CalibrationSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : st765Result.ToString(), st765Result == ST765CalResult.CalibrationSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4 * 1000);
            this.ToggleDeviceValueReading(true);

        }
        /// <summary>
        /// Factory reset: it pauses polling without the work-mode check, and success is judged
        /// against ST765CalResult.Success rather than CalibrationSuccess, which the calibration
        /// flows use.
        /// </summary>
        public async void DoRestoreFactoryParamAsync()
        {
            this.ToggleDeviceValueReading(false);

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            string message = Resources.Resources.G_RestoreParamMessage;

            if (await dialogs.ConfirmAsync(message, Resources.Resources.G_Restore_Factory_Param, Resources.Resources.G_OK))
            {
                ST765CalResult result;
                using (dialogs.Loading(Resources.Resources.G_Restore_Factory_Param, null, null, true, MaskType.Clear))
                {
                    if (this.ModbusRtuMaster != null)
                    {
                        result = await this.ModbusRtuMaster.RestoreFactoryParameter();
                    }
                    else
                    {
                        result = ST765CalResult.DeviceIddle;
                    }
                }
                await dialogs.AlertAsync(result == ST765CalResult.Success ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed, result == ST765CalResult.Success ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed);
            }
            await Task.Delay(4 * 1000);

            this.ToggleDeviceValueReading(true);

        }
        /// <summary>
        /// pH 7 calibration only needs confirmation; no buffer value is entered and the master call
        /// takes no argument.
        /// </summary>
        public async void DopH7CalibrationAsync()
        {
            if (!await CanCalibrate()) return;
            this.ToggleDeviceValueReading(false);

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            if (await dialogs.ConfirmAsync(Resources.Resources.ST76xCalibration_Prompt_pH7SlopeMessage, Resources.Resources.G_pH7Calibration, Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText))
            {
                ST765CalResult result;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Clear))
                {
                    if (this.ModbusRtuMaster != null)
                    {
                        result = await this.ModbusRtuMaster.pH_7Calibrate();
                    }
                    else
                    {
                        result = ST765CalResult.DeviceIddle;
                    }
                }
                await dialogs.AlertAsync(result == ST765CalResult.CalibrationSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : result.ToText(), result == ST765CalResult.CalibrationSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4 * 1000);
            this.ToggleDeviceValueReading(true);
        }
        /// <summary>
        /// Acid-side pH calibration: the prompt uses the "pH_Low" key, so only values from about 1
        /// to 6 can be confirmed, and the parsed value goes to pH_AcidCalibrate.
        /// </summary>
        public async void DopHLowCalibrationAsync()
        {
            if (!await CanCalibrate()) return;
            this.ToggleDeviceValueReading(false);

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();

            PromptResult result = await dialogs.PromptAsync(this.GetPromptConfig("pH_Low"));
            if (result.Ok)
            {
                if (!float.TryParse(result.Text, out float value))
                    return;

                ST765CalResult ST765Result;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Clear))
                {
                    try
                    {
                        if (this.ModbusRtuMaster != null)
                        {
                            ST765Result = await this.ModbusRtuMaster.pH_AcidCalibrate(value);
                        }
                        else
                        {
                            ST765Result = ST765CalResult.DeviceIddle;
                        }
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        ST765Result = ST765CalResult.DeviceIddle;
                    }
                }
                await dialogs.AlertAsync(ST765Result == ST765CalResult.CalibrationSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : ST765Result.ToString(), ST765Result == ST765CalResult.CalibrationSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4 * 1000);
            this.ToggleDeviceValueReading(true);
        }
        /// <summary>
        /// Alkaline-side pH calibration: the prompt uses the "pH_High" key, so only values from
        /// about 8 to 13 can be confirmed, and the parsed value goes to pH_AlkalineCalibrate.
        /// </summary>
        public async void DopHHighCalibrationAsync()
        {
            if (!await CanCalibrate()) return;
            this.ToggleDeviceValueReading(false);

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();

            PromptResult result = await dialogs.PromptAsync(this.GetPromptConfig("pH_High"));
            if (result.Ok)
            {
                if (!float.TryParse(result.Text, out float value))
                    return;

                ST765CalResult ST765Result;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Clear))
                {
                    try
                    {

                        if (this.ModbusRtuMaster != null)
                        {
                            ST765Result = await this.ModbusRtuMaster.pH_AlkalineCalibrate(value);
                        }
                        else
                        {
                            ST765Result = ST765CalResult.DeviceIddle;
                        }
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        ST765Result = ST765CalResult.DeviceIddle;
                    }
                }
                await dialogs.AlertAsync(ST765Result == ST765CalResult.CalibrationSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : ST765Result.ToString(), ST765Result == ST765CalResult.CalibrationSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4 * 1000);
            this.ToggleDeviceValueReading(true);
        }
        /// <summary>
        /// Sets the concentration that maps to 20 mA on the main output. The upper limit is the
        /// product's upper range cast to int, which drops any fraction (an upper range of 20.0
        /// gives 20, and 2.5 would give 2); product id 53614 uses 100 instead.
        /// </summary>
        public async void DoSpan20mAAsync()
        {
            this.ToggleDeviceValueReading(false);
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            int maxValue = (int)this.ProductId.GetUpperRange();
            if ((int)this.ProductId == 53614)
            {
                maxValue = 100;
            }
            var result = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanTitle, this.ProductId.GetUnit()),
                Message = string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanMessage, maxValue, this.ProductId.GetUnit()),
                OnTextChanged = (arg) =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            var val = Convert.ToDouble(arg.Value);
                            arg.IsValid = val > this.ProductId.GetLowerRange() && val <= maxValue;
                        }
                        catch (FormatException)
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
                bool workResult = true;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText, null, null, true, MaskType.Clear))
                {
                    // The && short-circuits, so with no master the device is not called and the
                    // result is false.
                    workResult = this.ModbusRtuMaster != null && await this.ModbusRtuMaster.CL_Set4To20mAValue(Convert.ToSingle(result.Value));
                }

                // This alert passes only a message, so unlike the calibration alerts it has no
                // title.
                await dialogs.AlertAsync(workResult ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4 * 1000);
            this.ToggleDeviceValueReading(true);
        }
        /// <summary>
        /// Sets the sulfite 20 mA span with a fixed upper limit of 100, while the lower bound and
        /// the unit still come from the product's own range and unit.
        /// </summary>
        public async void DoSulSpan20mAAsync()
        {
            this.ToggleDeviceValueReading(false);
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            int maxValue = 100;

            var result = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = string.Format(Resources.Resources.G_Sul_20mASpan, this.ProductId.GetUnit()),
                Message = string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanMessage, maxValue, this.ProductId.GetUnit()),
                OnTextChanged = (arg) =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            var val = Convert.ToDouble(arg.Value);
                            arg.IsValid = val > this.ProductId.GetLowerRange() && val <= maxValue;
                        }
                        catch (FormatException)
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
                bool workResult = true;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText, null, null, true, MaskType.Clear))
                {
                    // Same short-circuit as the main span: a missing master gives false without a
                    // device call.
                    workResult = this.ModbusRtuMaster != null && await this.ModbusRtuMaster.Sul_Set4To20mAValue(Convert.ToSingle(result.Value));
                }

                await dialogs.AlertAsync(workResult ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4 * 1000);
            this.ToggleDeviceValueReading(true);
        }


        /// <summary>
        /// Opens the file read-only, detects its encoding from the whole contents and closes it
        /// again.
        /// </summary>
        public static Encoding GetType(string FILE_NAME)
        {
            FileStream fs = new FileStream(FILE_NAME, FileMode.Open, FileAccess.Read);
            Encoding r = GetType(fs);
            fs.Close();
            return r;
        }

        /// <summary>
        /// Reads the entire stream into memory and checks it for UTF-8 first, then for the
        /// leading-byte patterns that select big-endian or little-endian UTF-16, falling back to
        /// Encoding.Default. Because IsUTF8Bytes runs first, any file of only bytes below 0x80
        /// (plain ASCII) reports UTF8. Exceptions thrown by IsUTF8Bytes pass through to the caller.
        /// </summary>
        public static Encoding GetType(FileStream fs)
        {
            Encoding reVal = Encoding.Default;

            BinaryReader r = new BinaryReader(fs, Encoding.Default);
            // The length goes through a string and int.TryParse; if parsing fails, i stays 0 and
            // no bytes are read.
            int.TryParse(fs.Length.ToString(), out int i);
            byte[] ss = r.ReadBytes(i);
            if (IsUTF8Bytes(ss) || (ss[0] == 0xEF && ss[1] == 0xBB && ss[2] == 0xBF))
            {
                reVal = Encoding.UTF8;
            }
            else if (ss[0] == 0xFE && ss[1] == 0xFF && ss[2] == 0x00)
            {
                reVal = Encoding.BigEndianUnicode;
            }
            else if (ss[0] == 0xFF && ss[1] == 0xFE && ss[2] == 0x41)
            {
                reVal = Encoding.Unicode;
            }
            r.Close();
            return reVal;
        }

        /// <summary>
        /// Scans the bytes as UTF-8 sequences. The counter holds how many bytes the current
        /// character still needs, counting the lead byte; at 1, the next byte is read as a new
        /// lead.
        /// </summary>
        private static bool IsUTF8Bytes(byte[] data)
        {
            int charByteCounter = 1; //计算当前正分析的字符应还有的字节数
            foreach (byte curByte in data)
            {
                if (charByteCounter == 1)
                {
                    // The number of leading 1 bits in a lead byte sets the sequence length. For
                    // example, 0xE4 shifts to 0xC8 (counter 2), then to 0x90 (counter 3), then to
                    // 0x20, which stops the loop, so two continuation bytes must follow. A byte of
                    // the form 10xxxxxx leaves the counter at 1 and is rejected as a lead byte.
                    if (curByte >= 0x80)
                    {
                        //判断当前
                        byte shiftedByte = curByte;
                        while (((shiftedByte = (byte)(shiftedByte << 1)) & 0x80) == 0x80)//去掉开头的1
                        {
                            charByteCounter++;
                        }
                        //标记数应该在2-6之间
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    //若是UTF-8 此时第一位必须为1
                    if ((curByte & 0xC0) != 0x80)
                    {
                        return false;
                    }
                    // Each accepted continuation byte lowers the count; once it is back to 1, the
                    // next byte is treated as a lead byte again.
                    charByteCounter--;
                }
            }
            // If the data ends partway through a sequence, an exception is thrown rather than
            // false being returned, so GetType callers see an exception for such input.
            if (charByteCounter > 1)
            {
                throw new Exception(@"非预期的byte格式");
            }
            return true;
        }



        /// <summary>
        /// Writes nothing itself: it returns the text cached by the last DoExportData, or null if
        /// none has been built.
        /// </summary>
        public string WriteCsvFile()
        {
            return this.csv;
        }
        /// <summary>
        /// Rebuilt from the header line at the start of every export that finds the embedded
        /// resource.
        /// </summary>
        string csv;
        /// <summary>
        /// Builds a CSV dump of device registers. It reads the embedded ST76x.csv resource, where
        /// each comma-separated line gives a name, a register address, a type and a method, and
        /// appends the value read from the device for that line. If the resource is missing, the
        /// csv field keeps its previous contents. The progress dialog is optional; the share
        /// command passes null. Read errors are not caught, but the loading dialog is still
        /// disposed by the using block.
        /// </summary>
        public async Task DoExportData(IProgressDialog vm)
        {

            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            using (dialogs.Loading(Resources.Resources.SpDatalogFileXFViewModel_Dialog_DisplayRecordLoadingText, null, null, true, MaskType.Clear))
            {
                string resourceName = "torsaTix.Core.Resources.ST76x.csv";

                var m_assembly = this.GetType().Assembly;

                if (Array.IndexOf(m_assembly.GetManifestResourceNames(), resourceName) != -1)
                {
                    Stream fs = (Stream)m_assembly.GetManifestResourceStream(resourceName);
                    TextReader tr = new StreamReader(fs);
                    string tr_line = "";

                    ArrayList csvStringList = new ArrayList();
                    while (((tr_line = tr.ReadLine()) != null))
                    {
                        // Every line is split and kept, so the loop below expects each line to
                        // have at least four columns, with a numeric address in the second.
                        csvStringList.Add(tr_line.Split(','));
                    }

                    // Step added to the progress bar per row, rounded up. For example, 30 rows
                    // give ceil(3.33) = 4 per row, so the running total can pass 100 before the
                    // final assignment sets it to exactly 100.
                    double interval = Math.Ceiling(100.0 / Convert.ToDouble(csvStringList.Count));

                    this.csv = "Name,Register Address,Type,Method,Data\n";
                    foreach (string[] scvString in csvStringList)
                    {
                        this.csv += $"{scvString[0]},";
                        this.csv += $"{scvString[1]},";
                        this.csv += $"{scvString[2]},";
                        this.csv += $"{scvString[3]},";
                        // uint16 rows read one register and print its raw value.
                        if (scvString[2].ToString() == "uint16")
                        {
                            var result = await this._st765RtuMaster.ReadMultipleRegisters(Convert.ToUInt16(scvString[1]), 1);
                            this.csv += $"{result[0].ToString()},\n";
                        }
                        else if (scvString[2].ToString() == "uint32")
                        {
                            var resultBuf = await this._st765RtuMaster.ReadMultipleRegisters(Convert.ToUInt16(scvString[1]), 2);
                            // ModbusUtility.GetUInt32 takes the high word first, so the second
                            // register is the high half. For example, registers [0x0001, 0x0002]
                            // give 0x00020001, which is 131073.
                            var result = ModbusUtility.GetUInt32(resultBuf[1], resultBuf[0]);
                            this.csv += $"{result.ToString()},\n";
                        }
                        else if (scvString[2].ToString() == "float")
                        {
                            // float rows read one float value through the master's float helper.
                            var result = await this._st765RtuMaster.ReadMultipleFloats(Convert.ToUInt16(scvString[1]), 1);
                            this.csv += $"{result[0].ToString()},\n";
                        }
                        else
                        {
                            // Any other type name, including unknown ones, reads eight registers
                            // and turns them into text with ModbusUtility.GetString.
                            var resultBuf = await this._st765RtuMaster.ReadMultipleRegisters(Convert.ToUInt16(scvString[1]), 8);
                            var result = ModbusUtility.GetString(resultBuf, 0, 8);
                            this.csv += $"{result},\n";
                        }

                        // Leaves a 10 ms gap between register reads, so an export of N rows takes
                        // at least N × 10 ms on top of the reads.
                        await Task.Delay(10);
                        if (vm != null) vm.PercentComplete += Convert.ToUInt16(interval);
                    }

                    if (vm != null) vm.PercentComplete = 100;
                    // Closing the reader also closes the resource stream beneath it.
                    tr.Close();
                }
            }
        }

        /// <summary>
        /// Builds the reading chart and makes it current. It replaces the three point collections,
        /// so points from any earlier chart are dropped. The main axis, on the left and titled with
        /// MeasureType, runs from 0 to the product's upper range; the pH axis on the right runs
        /// from 0 to 14. The sulfite axis and series are added only for the ST765SSDCL product.
        /// Each series draws straight from its ObservableCollection through ItemsSource and
        /// Mapping, so UpdateAction only has to add points and invalidate.
        /// </summary>
        public override PlotModel CreateChartModel()
        {
            // Observable sets for chart
            this.MainReadings = new ObservableCollection<ReadingPoint>();
            // UpdateAction adds points to these collections, so they must exist before the first
            // reading is charted.
            this.pHReadings = new ObservableCollection<ReadingPoint>();
            this.SulReadings = new ObservableCollection<ReadingPoint>();

            PlotModel chartModel = new PlotModel { Title = Resources.Resources.G_Reading };

            var dateTimeAxis = new DateTimeAxis
            {
                Title = torsaTix.Core.Resources.Resources.ProbeChartViewModel_ChartxAxisTitle,
                Position = AxisPosition.Bottom,
                IntervalType = DateTimeIntervalType.Auto,
                TickStyle = TickStyle.None,
                StringFormat = "mm:ss",
                IsZoomEnabled = false,
                IsPanEnabled = false,
                AxislineStyle = LineStyle.Solid,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot
            };
            chartModel.Axes.Add(dateTimeAxis);

            //Mian Reading
            this.MainReadingAxis = new LinearAxis
            {
                Key = "Main",
                Title = this.MeasureType,
                TitleColor = OxyColors.Blue,
                AxislineColor = OxyColors.Blue,
                TicklineColor = OxyColors.Blue,
                MinorTicklineColor = OxyColors.Blue,
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = this.ProductId.GetUpperRange(),
                MajorStep = 20.0,
                MinorStep = 10.0,
                Minimum = 0.0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F2"
            };
            chartModel.Axes.Add(this.MainReadingAxis);

            //pH
            this.pHAxis = new LinearAxis
            {
                Key = "pH",
                Title = Resources.Resources.G_pH,
                TitleColor = OxyColors.Green,
                AxislineColor = OxyColors.Green,
                TicklineColor = OxyColors.Green,
                MinorTicklineColor = OxyColors.Green,
                Position = AxisPosition.Right,
                TickStyle = TickStyle.None,
                IsPanEnabled = false,
                IsZoomEnabled = false,

                Maximum = 14.0,
                MajorStep = 10.0,
                MinorStep = 5.0,
                Minimum = 0.0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None,


                StringFormat = "F2"
            };
            chartModel.Axes.Add(this.pHAxis);

            this.MainReadingSeries = new LineSeries
            {
                LineStyle = LineStyle.Automatic,
                Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time), ((ReadingPoint)item).Reading),
                ItemsSource = this.MainReadings,
                YAxisKey = "Main",
                Color = OxyColors.Blue,
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}"
            };
            chartModel.Series.Add(this.MainReadingSeries);

            this.TempSeries = new LineSeries
            {
                LineStyle = LineStyle.Automatic,
                Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time), ((ReadingPoint)item).Reading),
                ItemsSource = this.pHReadings,
                YAxisKey = "pH",
                Color = OxyColors.Green,
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}"
            };
            chartModel.Series.Add(this.TempSeries);

            // For other products, SulReadingAxis and SulReadingSeries stay null and SulReadings
            // stays empty.
            if (this.ProductId == ProductId.ST765SSDCL)
            {
                this.SulReadingAxis = new LinearAxis
                {
                    Key = "Sul",
                    Title = Resources.Resources.G_Sulfite,
                    TitleColor = OxyColors.Orange,
                    AxislineColor = OxyColors.Orange,
                    TicklineColor = OxyColors.Orange,
                    MinorTicklineColor = OxyColors.Orange,
                    Position = AxisPosition.Left,
                    TickStyle = TickStyle.None,
                    AxislineStyle = LineStyle.Solid,
                    PositionTier = 10,
                    IsPanEnabled = false,
                    IsZoomEnabled = false,

                    Maximum = 100.0,
                    MajorStep = 100.0,
                    MinorStep = 50.0,
                    Minimum = 0.0,
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineStyle = LineStyle.Dot,


                    StringFormat = "F2"
                };
                chartModel.Axes.Add(this.SulReadingAxis);

                this.SulReadingSeries = new LineSeries
                {
                    LineStyle = LineStyle.Automatic,
                    Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time), ((ReadingPoint)item).Reading),
                    ItemsSource = this.SulReadings,
                    YAxisKey = "Sul",
                    Color = OxyColors.Orange,
                    TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}"
                };
                chartModel.Series.Add(this.SulReadingSeries);


            }


            // Setting ChartModel is what enables charting in UpdateAction; the model is also added
            // to the ChartModels list.
            this.ChartModel = chartModel;
            this.ChartModels.Add(chartModel);
            return chartModel;
        }

        /// <summary>
        /// Passed to AutoScaleChart for every main reading.
        /// </summary>
        private OxyPlot.Axes.LinearAxis MainReadingAxis;

        /// <summary>
        /// Null unless CreateChartModel ran for the ST765SSDCL product.
        /// </summary>
        private OxyPlot.Axes.LinearAxis SulReadingAxis;

        private OxyPlot.Series.LineSeries MainReadingSeries;

        private OxyPlot.Series.LineSeries SulReadingSeries;

        /// <summary>
        /// The pH axis for chart plotting
        /// </summary>
        OxyPlot.Axes.LinearAxis pHAxis;
        /// <summary>
        /// The pH series for chart plotting
        /// </summary>
        OxyPlot.Series.LineSeries TempSeries;

        /// <summary>
        /// Points for the main series; UpdateAction caps it at 10000 by dropping the oldest point.
        /// </summary>
        private ObservableCollection<ReadingPoint> MainReadings;


        private ObservableCollection<ReadingPoint> pHReadings;


        /// <summary>
        /// Points for the sulfite series; only filled when readings carry a Sulfite entry.
        /// </summary>
        private ObservableCollection<ReadingPoint> SulReadings;

        private string _MainReadingStr;

        private string _SulReadingStr;

        private string _TempReadingStr;

        private string _pHReadingStr;

        private string _WorkModeStr;
        private ReactiveUI.ReactiveCommand _shareAllDataCommand;
        private string _nativePathName;
        private string _shareTitle;
        private bool _isST765SSDCL;

        /// <summary>
        /// Updates the text properties from each reading and, once a chart exists, appends points
        /// to it. CL_ppm, Temperature and pH are indexed directly, while Sulfite is read only when
        /// present. The chart part is done separately for each channel: a NaN value is skipped, a
        /// default time is replaced with now, the axis is autoscaled, the point is added under the
        /// chart's SyncRoot lock, and a redraw is requested on the main thread.
        /// </summary>
        public override void UpdateAction(ProbeReading reading, DateTime time)
        {

            this.MainReadingStr = reading.Data["CL_ppm"].ToString(this.ProductId.GetFormatString());
            if (reading.Data.ContainsKey("Sulfite"))
            {
                this.SulReadingStr = reading.Data["Sulfite"].ToString(this.ProductId.GetFormatString());
            }
            this.TempReadingStr = reading.Data["Temperature"].ToString("F1");
            this.pHReadingStr = reading.Data["pH"].ToString("F2");

            // Uses the same mode numbering as CanCalibrate, with mode 0 shown as Measuring.
            switch (reading.WorkMode)
            {
                case 0:
                    this.WorkModeStr = Resources.Resources.G_Measuring;
                    break;
                case 1:
                    this.WorkModeStr = Resources.Resources.G_PowerOnInitalizing;
                    break;
                case 2:
                    this.WorkModeStr = Resources.Resources.G_SelfCleaning;
                    break;
                case 3:
                    this.WorkModeStr = Resources.Resources.G_SelfCleaning;
                    break;
                default:
                    this.WorkModeStr = Resources.Resources.G_UnkonwMode;
                    break;
            }



            Action mainThreadAction1;
            Action mainThreadAction2;
            Action mainThreadAction3;
            if (this.ChartModel != null)
            {
                // A NaN main value adds no point and requests no redraw for this channel.
                if (!float.IsNaN(reading.Data["CL_ppm"]))
                {
                    // Assume that if the time is not set, it should be the current date/time.
                    if (time == default(DateTime))
                        time = DateTime.Now;

                    // Autoscale the axis to the current reading before adding the point.
                    this.AutoScaleChart(this.MainReadingAxis, reading.Data["CL_ppm"], ref this.MaxReading, this.ProductId.GetUpperRange());

                    // Changing the collection under the PlotModel SyncRoot keeps a render pass
                    // from reading the series while a point is being removed or added.
                    lock (this.ChartModel.SyncRoot)
                    {
                        // Removing the oldest point first keeps the collection at no more than
                        // 10000 entries; for example, at 10000 points, one is removed and the new
                        // one is added, leaving 10000.
                        if (this.MainReadings.Count >= 10000)
                            this.MainReadings.RemoveAt(0);

                        // Points dated in the year 2000 or earlier are not added, although the
                        // axis was already autoscaled for this value.
                        if (time.Year > 2000)
                        {
                            this.MainReadings.Add(new ReadingPoint
                            {
                                Time = time,
                                ValueUnit = new ValueUnit { Value = reading.Data["CL_ppm"] }
                            });
                    }
                    }

                    // Add the current time and reading value to the chart
                    mainThreadAction1 = () => {
                        // Perform these actions on the main thread.
                        this.ChartModel.InvalidatePlot(true);
                    };

                    // InvalidatePlot(true) makes OxyPlot re-read the ItemsSource before redrawing,
                    // which is how the newly added point appears.
                    MvvmCross.Mvx.Resolve<MvvmCross.Base.IMvxMainThreadDispatcher>().RequestMainThreadAction(mainThreadAction1, shouldSkipInvokeRequiredCheck: true);
                }
                // The key check comes first, so readings without a Sulfite entry skip this block
                // instead of failing on the lookup.
                if (reading.Data.ContainsKey("Sulfite") && !float.IsNaN(reading.Data["Sulfite"]))
                {
                    // Assume that if the time is not set, it should be the current date/time.
                    if (time == default(DateTime))
                        time = DateTime.Now;

                    // Autoscale the axis to the current reading before adding the point.
                    this.AutoScaleChart(this.SulReadingAxis, Convert.ToSingle(reading.Data["Sulfite"]), ref this.MaxReading, 100);

                    lock (this.ChartModel.SyncRoot)
                    {
                        if (this.SulReadings.Count >= 10000)
                            this.SulReadings.RemoveAt(0);

                        if (time.Year > 2000)
                        {
                            this.SulReadings.Add(new ReadingPoint
                            {
                                Time = time,
                                ValueUnit = new ValueUnit { Value = reading.Data["Sulfite"] }
                            });
                    }
                    }

                    // Add the current time and reading value to the chart
                    mainThreadAction2 = () => {
                        // Perform these actions on the main thread.
                        this.ChartModel.InvalidatePlot(true);
                    };

                    // A separate redraw is queued for each channel that added a point, so one
                    // reading can queue up to three redraws.
                    MvvmCross.Mvx.Resolve<MvvmCross.Base.IMvxMainThreadDispatcher>().RequestMainThreadAction(mainThreadAction2, shouldSkipInvokeRequiredCheck: true);
                }
                // pH points autoscale against a fixed maximum of 14, matching the pH axis range
                // set in CreateChartModel.
                if (!float.IsNaN(reading.Data["pH"]))
                {
                    // Assume that if the time is not set, it should be the current date/time.
                    if (time == default(DateTime))
                        time = DateTime.Now;

                    // Autoscale the axis to the current reading before adding the point.
                    this.AutoScaleChart(this.pHAxis, reading.Data["pH"], ref this.MaxReading, 14);

                    lock (this.ChartModel.SyncRoot)
                    {
                        if (this.pHReadings.Count >= 10000)
                            this.pHReadings.RemoveAt(0);

                        if (time.Year > 2000)
                        {
                            this.pHReadings.Add(new ReadingPoint
                            {
                                Time = time,
                                ValueUnit = new ValueUnit { Value = reading.Data["pH"] }
                            });
                    }
                    }

                    // Add the current time and reading value to the chart
                    mainThreadAction3 = () => {
                        // Perform these actions on the main thread.
                        this.ChartModel.InvalidatePlot(true);
                    };

                    MvvmCross.Mvx.Resolve<MvvmCross.Base.IMvxMainThreadDispatcher>().RequestMainThreadAction(mainThreadAction3, shouldSkipInvokeRequiredCheck: true);
                }

            }



        }
    }
}
