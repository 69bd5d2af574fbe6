/*
 * Runs the calibration and maintenance dialogs of an ST711 probe page: factory-parameter restore,
 * 20 mA output spans for pH and ORP, and pH buffer calibration. Each handler switches device value
 * reading off and asks the user through IUserDialogs. It then sends one request through the base
 * view model's master, cast to ST720ModbusBleMaster, while a loading mask is shown. It reports the
 * outcome in an alert, waits four seconds and switches reading back on. The handlers are async
 * void and are reached through the command properties, so callers cannot await them or observe
 * their exceptions.
 */
using Acr.UserDialogs;
using CsvHelper;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using torsaTix.Core.Resources;
using torsaTix.Core.Services;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.PreserveAttribute(AllMembers = true)]
    public class ST711Calibration : ST71XCalibration
    {
        /// <summary>
        /// Keeps the master passed to the constructor; the handlers below reach the device through
        /// st720ModbusRtuMaster instead.
        /// </summary>
        private ProbeModbusMaster St711probeModbusMaster;
        public ST711Calibration(ProbeModbusMaster ble,DevicePageParameter param):base(ble,param)
        {
            St711probeModbusMaster = ble;
            // Of these section flags, only ORP is switched on for this probe.
            PhEnabled = false;
            OrpEnabled = true;
            CondEnabled = false;
            Cond723Enable = false;
        }

        /// <summary>
        /// Explicit cast of the base master: a null master stays null, and a master of another type
        /// throws InvalidCastException when this property is read. The restore and 20 mA handlers
        /// test it for null before use.
        /// </summary>
        public ST720ModbusBleMaster st720ModbusRtuMaster => (ST720ModbusBleMaster)ModbusRtuMaster;

        

        #region Commands

        /// <summary>
        /// Each getter returns a new MvxCommand wrapping its handler; PhCalCommand passes its
        /// command parameter to PhCalibrationAsync as lowHigh.
        /// </summary>
        public ICommand Ph20mACommand
        {
            get { return new MvxCommand(DoSpan20mAAsyncPH); }
        }
        public ICommand Orp20mACommand
        {
            get { return new MvxCommand(DoSpan20mAAsyncORP); }
        }
        public ICommand PhCalCommand
        {
            get { return new MvxCommand<string>(PhCalibrationAsync); }
        }
        public ICommand RestoreFatcoryCommand
        {
            get { return new MvxCommand(DoRestoreFactoryParamAsync); }
        }
        #endregion

        /// <summary>
        /// Asks for confirmation, then runs the restore under a loading mask. A null master counts
        /// as NoResponse, and only RestoreSucceed yields the success text, which the alert uses as
        /// both message and title.
        /// </summary>
        public async void DoRestoreFactoryParamAsync()
        {
            // Reading stays off for the whole dialog and comes back only after the closing
            // four-second delay, on both the confirmed and the cancelled path.
            ToggleDeviceValueReading(false);
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            if (await dialogs.ConfirmAsync(Resources.Resources.G_RestoreParamMessage, Resources.Resources.G_Restore_Factory_Param, Resources.Resources.G_OK))
            {
                ST710CalResult res;
                using (dialogs.Loading(Resources.Resources.G_Restore_Factory_Param, maskType: MaskType.Black))
                {
                    if (st720ModbusRtuMaster != null)
                    {
                        res = await st720ModbusRtuMaster.RestoreFactoryParameter();
                    }
                    else {
                        res = ST710CalResult.NoResponse;
                    }
                }
                string restoreMessage = res == ST710CalResult.RestoreSucceed ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed;
                await dialogs.AlertAsync(restoreMessage
                  , res == ST710CalResult.RestoreSucceed ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Prompts for the pH value the 20 mA output should stand for and sends it as a float. The
        /// validator accepts text that parses to a value above 0 and up to the upper range. With an
        /// upper range of 14, "14" passes, "0" and "14.1" fail, and "abc" fails through the caught
        /// FormatException.
        /// </summary>
        public async void DoSpan20mAAsyncPH()
        {
            ToggleDeviceValueReading(false);
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            // Upper limit for the prompt, taken from the product's range and truncated to int.
            int upperRange = (int)ProductId.GetUpperRange();
            PromptResult result = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanTitle, ""),
                Message = string.Format(Resources.Resources.ST71xCalibration_Dialog_PH_20mA),
                OnTextChanged = (arg) =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            double value = Convert.ToDouble(arg.Value);
                            arg.IsValid = (value > 0 && value <= upperRange);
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
                bool successFlag = true;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText, maskType: MaskType.Black))
                {
                    // The && short-circuits, so with no master the write is skipped and the flag
                    // is false. Otherwise the flag is the write's own bool reply for text the
                    // validator already accepted.
                    successFlag = st720ModbusRtuMaster != null && await st720ModbusRtuMaster.PH_Set4To20mAValue(Convert.ToSingle(result.Value));
                }
                // Success and failure reuse the zero-calibration alert strings.
                await dialogs.AlertAsync(successFlag ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }
        /// <summary>
        /// Same flow as the pH span, but with a fixed range: above -1500 up to 1500 inclusive, so
        /// "1500" passes and "-1500" fails.
        /// </summary>
        public async void DoSpan20mAAsyncORP()
        {
            ToggleDeviceValueReading(false);
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();
            PromptResult result = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanTitle, ""),
                Message = string.Format(Resources.Resources.ST71xCalibration_Dialog_ORP_20mA),
                OnTextChanged = (arg) =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            double value = Convert.ToDouble(arg.Value);
                            arg.IsValid = (value > -1500 && value <= 1500);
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
                bool successFlag = true;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText, maskType: MaskType.Black))
                {
                    successFlag = st720ModbusRtuMaster != null && await st720ModbusRtuMaster.ORP_Set4To20mAValue(Convert.ToSingle(result.Value));
                }
                await dialogs.AlertAsync(successFlag ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }
        
        /// <summary>
        /// lowHigh picks the prompt through GetPromptConfig and is forwarded unchanged to
        /// PhCalibrateAsync together with the entered buffer value.
        /// </summary>
        public async void PhCalibrationAsync(string lowHigh)
        {
            ToggleDeviceValueReading(false);
            IUserDialogs dialogs = Mvx.Resolve<IUserDialogs>();

            PromptResult promptResults = await dialogs.PromptAsync(GetPromptConfig(lowHigh));
            if (promptResults.Ok)
            {
                string text = promptResults.Text;
                // Parses the confirmed text; which text can be confirmed is decided by the
                // validator given to the prompt config.
                float buffersol = Convert.ToSingle(text);
                CalibrationResult _result;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, maskType: MaskType.Black))
                {
                    // A TaskCanceledException is logged and turned into a failed result so the
                    // alert still appears; other exceptions are not caught here.
                    try
                    {
                        _result = await st720ModbusRtuMaster.PhCalibrateAsync(lowHigh, buffersol);
                    }
                    catch (TaskCanceledException te)
                    {
                        LogUtil.Info($"{te}");
                        _result = CalibrationResult.Fail();
                    }
                }
                // The alert body is the result's own message, and the title depends only on
                // whether CalResult is Success.
                await dialogs.AlertAsync(_result.Message, _result.CalResult == CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess
                    : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }
        
        /// <summary>
        /// Builds the prompt from the product's own configuration, with IsCalibrationValid as the
        /// value check.
        /// </summary>
        protected override PromptConfig GetPromptConfig(string param)
        {

            return ProductId.GetPromptConfig(param, IsCalibrationValid);
        }

        /// <summary>
        /// Accepts -1499 to 1499 because both ends are exclusive, so -1500 and 1500 fail.
        /// </summary>
        public bool IsCalibrationValid(short cond)
        {
            return cond > -1500 && cond < 1500;
        }

        /// <summary>
        /// Stores the base chart in ChartModel but returns null, so callers must read ChartModel
        /// instead of the return value.
        /// </summary>
        public override PlotModel CreateChartModel()
        {
            PlotModel chartModel = base.CreateChartModel();
            ChartModel = chartModel;
            return null;
        }
    }
}
