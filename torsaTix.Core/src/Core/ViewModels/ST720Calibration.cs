/*
 * Drives the calibration screen for ST720-family probes. The constructor casts the shared probe
 * master to its ST720 type and sets which calibration features are on, based on the product id. It
 * also supplies a numeric calibration prompt whose accepted range depends on the hardware version.
 * Two commands restore factory parameters or set the 20 mA span. Both pause device value reading,
 * ask the user through dialogs, run the Modbus operation behind a loading indicator, report the
 * outcome, then wait four seconds before reading resumes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross.Commands;
using torsaTix.Core.Resources;
using torsaTix.Modbus;
using MvvmCross;
using torsaTix.Model;

namespace torsaTix.Core.ViewModels
{
    [Preserve(AllMembers = true)]
    public class ST720Calibration : ST71XCalibration
    {
        /// <summary>
        /// Same object as the base class master, typed as ST720ModbusBleMaster so HardVer and
        /// RestoreFactoryParameter can be reached.
        /// </summary>
        private readonly ST720ModbusBleMaster St720probeModbusMaster;

        public ST720Calibration(ProbeModbusMaster ble, DevicePageParameter param)
            : base(ble, param)
        {
            // An explicit cast, so construction throws InvalidCastException when ble is a non-null
            // master of another type.
            St720probeModbusMaster = (ST720ModbusBleMaster)ble;
            PhEnabled = false;
            PhEnabled = false;
            OrpEnabled = false;
            // Of the measurement modes, only conductivity calibration is enabled for this model.
            CondEnabled = true;
            Span20mAEnable = true;

            // Checks the original product id from the system parameters, not ProductId, and
            // overrides the Span20mAEnable set just above for the two C variants.
            if (ble.system.OriginalProductId == ProductId.ID_STD720_C || ble.system.OriginalProductId == ProductId.ID_STD762_C)
            {
                Span20mAEnable = false;
            }
            if (ProductId == ProductId.ID_STD723_C)
            {
                Cond723Enable = true;
            }
        }

        /// <summary>
        /// The prompt message changes at hardware version 31, matching the upper limit that
        /// IsCalibrationValid applies.
        /// </summary>
        protected override PromptConfig GetPromptConfig(string param)
        {
            return new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText,
                InputType = InputType.Number,
                Title = Resources.Resources.G_Calibration,
                Message = St720probeModbusMaster.HardVer >= 31
                    ? Resources.Resources.ST720NewCalibration_Prompt_Message
                    : Resources.Resources.ST720Calibration_Prompt_Message,
                OnTextChanged = arg =>
                {
                    // A null value counts as invalid; the string is never converted in that case.
                    if (arg.Value == null)
                    {
                        arg.IsValid = false;
                    }
                    else
                    {
                        try
                        {
                            // Non-numeric, negative or decimal input throws FormatException or
                            // OverflowException. Both are caught here, so "-5" or a value above
                            // uint.MaxValue is marked invalid by this handler.
                            var cond = Convert.ToUInt32(arg.Value);
                            arg.IsValid = IsCalibrationValid(cond);
                        }
                        catch (FormatException)
                        {
                            arg.IsValid = false;
                        }
                        catch (OverflowException)
                        {
                            arg.IsValid = false;
                        }
                    }
                }
            };
        }

        /// <summary>
        /// The accepted range is 1 to 10000 below hardware version 31, and 1 to 100000 from 31 on.
        /// For example, 50000 fails on version 30 but passes on version 31; 0 fails on every
        /// version.
        /// </summary>
        public bool IsCalibrationValid(uint cond)
        {
            return cond >= 1 &&
                   cond <= (St720probeModbusMaster.HardVer < 31 ? 10000 : 100000);
        }

        /// <summary>
        /// The base model is kept in ChartModel, and callers of this method receive null.
        /// </summary>
        public override OxyPlot.PlotModel CreateChartModel()
        {
            var model = base.CreateChartModel();
            ChartModel = model;
            return null;
        }

        /// <summary>
        /// Each read of these properties builds a new MvxCommand around the handler.
        /// </summary>
        public ICommand Span20mACommand => new MvxCommand(DoSpan20mAAsync);

        public ICommand RestoreFatcoryCommand => new MvxCommand(DoRestoreFactoryParamAsync);

        /// <summary>
        /// Value reading stays paused from the start until after the final delay, whether the user
        /// confirms or cancels.
        /// </summary>
        public async void DoRestoreFactoryParamAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = MvvmCross.Mvx.Resolve<IUserDialogs>();
            //show dialog
            if (await dialogs.ConfirmAsync(Resources.Resources.G_RestoreParamMessage,
                Resources.Resources.G_Restore_Factory_Param, Resources.Resources.G_OK))
            {
                ST710CalResult result;
                // The loading indicator is disposed when this block ends, so it is gone before the
                // result alert appears.
                using (dialogs.Loading(Resources.Resources.G_Restore_Factory_Param, maskType: MaskType.Gradient))
                {
                    // A null master gives ST710CalParamRresultEnd, which is reported as failure,
                    // since only the success value shows the success text.
                    result = St720probeModbusMaster != null
                        ? await St720probeModbusMaster.RestoreFactoryParameter()
                        : ST710CalResult.ST710CalParamRresultEnd;
                }
                await dialogs.AlertAsync(result == ST710CalResult.ST710CalParamRresultSucess
                    ? Resources.Resources.G_Restore_Succeed
                    : Resources.Resources.G_Restore_Failed, result == ST710CalResult.ST710CalParamRresultSucess
                    ? Resources.Resources.G_Restore_Succeed
                    : Resources.Resources.G_Restore_Failed);
            }

            // This four-second wait also runs when the user declines the confirmation.
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }
        
        public async void DoSpan20mAAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = MvvmCross.Mvx.Resolve<IUserDialogs>();
            // Only the lower range is used below, as the exclusive minimum in input validation.
            var low = ProductId.GetLowerRange();
            var up = ProductId.GetUpperRange();
            var result = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanTitle, ProductId.GetUnit()),
                Message =
                    string.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanMessage,
                        St720probeModbusMaster.HardVer < 30 ? 10000.ToString() : 100000.ToString(), ProductId.GetUnit()),
                OnTextChanged = arg =>
                {
                    if (arg.Value == null)
                    {
                        arg.IsValid = false;
                    }
                    else
                    {
                        try
                        {
                            // Valid input is above low and at most max. With low 0 and HardVer 29:
                            // 0 fails, 10000 passes, 10001 fails.
                            float max = St720probeModbusMaster.HardVer < 30 ? 10000 : 100000;
                            var value = Convert.ToDouble(arg.Value);
                            arg.IsValid = (value > low) && (value <= max);
                        }
                        catch (FormatException)
                        {
                            arg.IsValid = false;
                        }
                    }
                }
            });
            if (result.Ok)
            {
                bool isSucessful;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText, maskType: MaskType.Gradient))
                {
                    try
                    {
                        // Below version 30 the value is parsed as an integer ushort for register
                        // 45002, so decimal input such as "12.5" throws FormatException and is
                        // reported as failure.
                        if (St720probeModbusMaster.HardVer < 30)
                        {
                            var span = Convert.ToUInt16(result.Value);
                            await ModbusRtuMaster.WriteMultipleRegisters((ushort)45002, span);
                        }
                        else
                        {
                            var resultValue = Convert.ToSingle(result.Value);
                            // Newer hardware writes to register 45003. The float is truncated to
                            // uint, so 12.7 becomes 12. Values up to 100000, as the prompt
                            // accepts, fit in a uint.
                            var valueConvert = (uint) resultValue;
                            uint span = valueConvert;
                            await ModbusRtuMaster.WriteMultipleRegisters((ushort)45003, span);
                        }
                        isSucessful = true;
                    }
                    catch (Exception e)
                    {
                        isSucessful = false;
                        LogUtil.Info(e.Message);
                    }
                }
                await dialogs.AlertAsync(isSucessful
                    ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess
                    : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
            // Runs after both cancel and OK, so reading always resumes four seconds later.
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }
    }
}
