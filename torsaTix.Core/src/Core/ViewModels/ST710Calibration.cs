/*
 * Runs the pH calibration page of an ST710-type probe on top of the shared ST71x calibration base.
 * Each action pauses device value reading, asks the user through a dialog, and sends the request
 * through the cast Modbus master behind a loading overlay. It then shows the result and waits four
 * seconds before reading resumes, whether or not the user confirmed. The buffer value for
 * one-point calibration comes from LoadPhMode, which the constructor starts without awaiting, so
 * the button title and ph_mode keep their defaults until the device answers. The 20 mA span
 * prompts validate input as it is typed.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using OxyPlot;
using torsaTix.Model;
using torsaTix.Modbus;
using MvvmCross.Commands;
using System.Runtime;
using MvvmCross.ViewModels;
using torsaTix.Core.Resources;
using System.Windows.Input;
using System.Globalization;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.PreserveAttribute(AllMembers = true)]

    public class ST710Calibration : ST71XCalibration
    {
        public ST710Calibration(ProbeModbusMaster ble, DevicePageParameter param) : base(ble, param)
        {

            // This runs after the ST71X base constructor, so Cond723Enable is cleared a second
            // time here, and only the pH section ends up enabled.
            PhEnabled = true;
            OrpEnabled = false;
            CondEnabled = false;
            Cond723Enable = false;
            // This call is fire-and-forget: the constructor returns before the pH mode has been
            // read from the device.
            LoadPhMode();
        }

        /// <summary>
        /// The base master is cast to ST720ModbusBleMaster, and the calibration, restore and span
        /// requests below all go through this property.
        /// </summary>
        public ST720ModbusBleMaster ModbusRtuMaster => (ST720ModbusBleMaster)base.ModbusRtuMaster;

        /// <summary>
        /// Holds the buffer value used by one-point calibration, 6.865 or 7 as chosen by
        /// LoadPhMode. It stays 0 until that method completes.
        /// </summary>
        double ph_mode;

        string title = torsaTix.Core.Resources.Resources.ST710Calibration_Prompt_Title7Message;
        public string Title
        {
            get => title; set
            {
                if (string.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// This is shown until LoadPhMode finishes and is then replaced by "pH" plus ph_mode, such
        /// as "pH7".
        /// </summary>
        string _btnTitle = "7pH";
        public string btnTitle
        {
            get => _btnTitle; set
            {
                if (string.Equals(_btnTitle, value, StringComparison.Ordinal)) return;
                _btnTitle = value;
                RaisePropertyChanged(() => btnTitle);

            }

        }

        /// <summary>
        /// Set to true only once LoadPhMode has read the mode.
        /// </summary>
        bool _ifClick;
        public bool ifClick
        {
            get => _ifClick; set
            {
                if (_ifClick != value)
                {
                    _ifClick = value;
                    RaisePropertyChanged(() => ifClick);
                }

            }
        }
        /// <summary>
        /// Each get builds a new command, and the command parameter is handed to PhCalibrationAsync
        /// as the low/high selector.
        /// </summary>
        public ICommand PhCalCommand
        {
            get { return new MvxCommand<string>(PhCalibrationAsync); }
        }

        /// <summary>
        /// The parameter reaches PhCalibrateAsync unchanged, with ph_mode as the sample value
        /// instead of user input.
        /// </summary>
        public ICommand Ph7CalCommand
        {
            get { return new MvxCommand<string>(Ph7CalibrationAsync); }
        }

        public ICommand RestoreFatcoryCommand
        {
            get { return new MvxCommand(DoRestoreFactoryParamAsync); }
        }

        public ICommand Ph20mACommand
        {
            get { return new MvxCommand(DoSpan20mAAsyncPH); }
        }

        public ICommand Orp20mACommand
        {
            get { return new MvxCommand(DoSpan20mAAsyncORP); }
        }

        public async void DoRestoreFactoryParamAsync()
        {
            // Reading stays paused during the confirmation, the request and the result alert, and
            // for four seconds after them.
            ToggleDeviceValueReading(false);
            var dialogs = MvvmCross.Mvx.Resolve<IUserDialogs>();
            var confirm = await dialogs.ConfirmAsync(Resources.Resources.G_RestoreParamMessage, Resources.Resources.G_Restore_Factory_Param, Resources.Resources.G_OK);
            if (confirm)
            {
                ST710CalResult result;
                using (dialogs.Loading(Resources.Resources.G_Restore_Factory_Param, null, null, true, MaskType.Gradient))
                {
                    // A null master yields UnExpectedError without sending a request, and the
                    // alert then reports a failure.
                    result = ModbusRtuMaster != null ? await ModbusRtuMaster.RestoreFactoryParameter() : ST710CalResult.UnExpectedError;
                }
                // The same success or failure text is used as both the message and the title.
                await dialogs.AlertAsync(result == ST710CalResult.Success ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed, result == ST710CalResult.Success ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);

        }

        /// <summary>
        /// Builds the prompt for a calibration step. "low" selects the acid title and message,
        /// "high" the base ones, and any other value the pH7 texts. Input is limited to five
        /// characters.
        /// </summary>
        protected override PromptConfig GetPromptConfig(string param)
        {

            return new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText,
                InputType = InputType.DecimalNumber,
                Title = param == "low" ? Resources.Resources.G_acidCalibration : param == "high" ? Resources.Resources.G_baseCalibration : Resources.Resources.ST710Calibration_Prompt_Title7Cal,
                Message = param == "low" ? Resources.Resources.ST710Calibration_Prompt_TitleAcidMessage : param == "high" ? Resources.Resources.ST710Calibration_Prompt_TitleBaseMessage : Resources.Resources.ST710Calibration_Prompt_Title7Message,
                MaxLength = 5,
                OnTextChanged = (arg) =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            // Parsed with the invariant culture, accepting either a dot or a comma
                            // as the decimal separator.
                            var cond = Convert.ToSingle(arg.Value.Replace(',', '.'), CultureInfo.InvariantCulture);
                            // Example with param "low": "4,01" becomes 4.01 and is valid, while
                            // "7" fails both ranges. A parse failure clears IsValid through the
                            // catch.
                            arg.IsValid = IsCalibrationValid(cond, param);
                        }
                        catch (FormatException)
                        {
                            // Invalid format
                            arg.IsValid = false;
                        }
                    }
                    else
                    {
                        // Value is null
                        arg.IsValid = false;
                    }

                },
            };
        }

        protected ConfirmConfig GetConfirmConfig()
        {
            return new ConfirmConfig
            {
                OkText = Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText,
                CancelText = Resources.Resources.G_Cancel,
                Title = Resources.Resources.ST710Calibration_Prompt_Title7Cal,
                Message = Resources.Resources.ST710Calibration_Prompt_Title7Message
            };
        }

        /// <summary>
        /// The acid step ("low") accepts values from 0 up to but not including 7. Every other
        /// param, "high" included, accepts values above 7 up to 14. So 7.0 is valid for neither,
        /// and 14 is valid only for the second range.
        /// </summary>
        public bool IsCalibrationValid(float cond, string param)
        {
            if (param == "low")
            {
                return cond >= 0 && cond < 7;
            }
            else
            {
                return cond > 7 && cond <= 14;
            }
        }

        public async void PhCalibrationAsync(string lowHigh)
        {
            //如果点击了ph校准按钮，显示输入框，进行校准
            ToggleDeviceValueReading(false);
            var dialogs = MvvmCross.Mvx.Resolve<IUserDialogs>();
            // The prompt from GetPromptConfig validates while the user types. On OK the text is
            // parsed the same way, with comma or dot and the invariant culture.
            var result = await dialogs.PromptAsync(GetPromptConfig(lowHigh));
            if (result.Ok)
            {
                float sample = Convert.ToSingle(result.Text.Replace(',', '.'), CultureInfo.InvariantCulture);
                CalibrationResult calResult;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Gradient))
                {

                    try
                    {
                        // Only a cancelled task is turned into a failure result here, and the
                        // result's message and status then drive the alert.
                        calResult = await ModbusRtuMaster.PhCalibrateAsync(lowHigh, sample);
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        calResult = CalibrationResult.Fail();
                    }
                }
                await dialogs.AlertAsync(calResult.Message, calResult.CalResult == CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        public async void DoSpan20mAAsyncPH()
        {
            ToggleDeviceValueReading(false);
            var dialogs = MvvmCross.Mvx.Resolve<IUserDialogs>();
            // The product's upper range is truncated to an integer, so a fractional upper range
            // such as 14.5 limits input to 14.
            var upper = (int)ProductId.GetUpperRange();

            var result = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = String.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanTitle, ""),
                Message = String.Format(Resources.Resources.ST71xCalibration_Dialog_PH_20mA),
                OnTextChanged = (arg) =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            var value = Convert.ToDouble(arg.Value);
                            // Accepted values are above 0 up to the truncated upper range; with an
                            // upper range of 14, "0" is rejected and "14" accepted. Parsing uses
                            // the current culture, unlike the calibration prompts.
                            arg.IsValid = value > 0 && value <= upper;
                        }
                        catch (FormatException)
                        {
                            // Invalid format
                            arg.IsValid = false;
                        }
                    }
                    else
                    {
                        // Value is null
                        arg.IsValid = false;
                    }

                },
            });
            if (result.Ok)
            {
                var ret = true;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText, null, null, true, MaskType.Gradient))
                {
                    // The entered text is converted again with the current culture and sent as a
                    // float.
                    ret = await ModbusRtuMaster.PH_Set4To20mAValue(Convert.ToSingle(result.Value));
                }
                await dialogs.AlertAsync(ret ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);

        }

        public async void DoSpan20mAAsyncORP()
        {
            ToggleDeviceValueReading(false);
            var dialogs = MvvmCross.Mvx.Resolve<IUserDialogs>();
            var result = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.DecimalNumber,
                Title = String.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanTitle, ""),
                Message = String.Format(Resources.Resources.ST71xCalibration_Dialog_ORP_20mA),
                OnTextChanged = (arg) =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            var value = Convert.ToDouble(arg.Value);
                            // The ORP span accepts values above -1500 up to 1500, so -1500 itself
                            // is rejected and 1500 is accepted.
                            arg.IsValid = value > -1500 && value <= 1500;
                        }
                        catch (FormatException)
                        {
                            // Invalid format
                            arg.IsValid = false;
                        }
                    }
                    else
                    {
                        // Value is null
                        arg.IsValid = false;
                    }

                },
            });
            if (result.Ok)
            {
                var ret = true;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText, null, null, true, MaskType.Gradient))
                {
                    ret = await ModbusRtuMaster.ORP_Set4To20mAValue(Convert.ToSingle(result.Value));
                }
                await dialogs.AlertAsync(ret ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Reads the pH mode from the device: a first byte of 0x01 selects 6.865 and any other
        /// value selects 7. The one-point calibration title is then formatted with the resulting
        /// button text, and ifClick is set.
        /// </summary>
        public async void LoadPhMode()
        {
            {
                if ((await this.PhMode())[0] == 0x01)
                {
                    ph_mode = 6.865;
                }
                else
                {
                    ph_mode = 7;
                }
                // ToString uses the current culture, so 6.865 may appear as "pH6,865" where the
                // comma is the decimal separator.
                btnTitle = "pH" + ph_mode.ToString();
                Title = String.Format(Resources.Resources.ST710Calibration_Prompt_Title7Message, btnTitle);
                ifClick = true;
            }
        }

        public async void Ph7CalibrationAsync(string lowHigh)
        {
            ToggleDeviceValueReading(false);
            var dialogs = MvvmCross.Mvx.Resolve<IUserDialogs>();
            // Title holds the text that LoadPhMode formatted, so the question names the buffer
            // value in use.
            if (await dialogs.ConfirmAsync(Title, Resources.Resources.ST710Calibration_Dialog_ph7calibration ))
            {
                // The stored ph_mode replaces user input and is converted to float, for example
                // 6.865 to 6.865f.
                float sample = Convert.ToSingle(ph_mode);
                CalibrationResult calResult;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Gradient))
                {

                    try
                    {
                        calResult = await ModbusRtuMaster.PhCalibrateAsync(lowHigh, sample);
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        calResult = CalibrationResult.Fail();
                    }
                }
                await dialogs.AlertAsync(calResult.Message, calResult.CalResult == CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        public override PlotModel CreateChartModel()
        {
            var chartModel = base.CreateChartModel();
            if (ProductId== Model.ProductId.ST723_03001|| ProductId == Model.ProductId.ST723_12411)//ST724有两条曲线，屏蔽校准的图表。
            {
                // For these two products the base model is kept in ChartModel and null is returned
                // instead. Every other product gets the base model back unchanged.
                ChartModel = chartModel;
                return null;
            }
            return chartModel;
        }
    }
}
