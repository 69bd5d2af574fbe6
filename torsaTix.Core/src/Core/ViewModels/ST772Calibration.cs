/*
 * Runs the ST772 probe calibration screen. The constructor turns calibration options on or off
 * from the product id and firmware version. Bound commands start dialog-driven calibration
 * routines on the ST772ModbusBleMaster. UpdateAction writes live DO, temperature and pressure
 * readings into display strings and into a two-axis OxyPlot chart built by CreateChartModel. On
 * their normal path, the handlers stop device value reading, prompt or confirm through
 * IUserDialogs, run Modbus calls under a loading overlay, show the outcome in an alert, then wait
 * four seconds and resume reading. CreateChartModel must run before UpdateAction can plot, because
 * it creates the axes, series and collections that UpdateAction writes to.
 */
using ProductID = torsaTix.Model.ProductId;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Logging;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Preserve(AllMembers) keeps every member through linking, so MvvmCross bindings and commands
    /// can still find them by reflection.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class ST772Calibration : ProbeCalibration
    {
        #region Variables
        private string _DOReadingStr;
        private string _TempReadingStr;
        private string _PressReadingStr;
        /// <summary>
        /// Backs isPressureCal, which the constructor sets true for one product id only.
        /// </summary>
        private bool _isPressureCal;
        private string _Unit;
        /// <summary>
        /// These three flags are computed once in the constructor and exposed through their
        /// bindable properties below.
        /// </summary>
        private bool _IsHighPointCalEnabled;
        private bool _IsAirCalEnabled;
        private bool _IsHighRangeCalEnabled;
        private ValueUnit MaxST500 = new ValueUnit();

        /// <summary>
        /// Created by CreateChartModel and used by UpdateAction to rescale and plot; they stay null
        /// until the chart is built.
        /// </summary>
        LinearAxis DOAxis;
        LineSeries DOSeries;
        LinearAxis TempAxis;
        LineSeries TempSeries;

        /// <summary>
        /// Item sources for the two series. UpdateAction appends to them under ChartModel.SyncRoot
        /// and caps each at 10000 points; CreateChartModel replaces them with empty collections.
        /// </summary>
        ObservableCollection<ReadingPoint> DOReadings;
        ObservableCollection<ReadingPoint> TempReadings;
        #endregion

        #region Constructor
        /// <summary>
        /// Derives the option flags from the product id and the firmware version in param.
        /// High-range calibration needs both product support and firmware at or above 5.0r18, as
        /// judged by VersionNum.GreaterOrEqual.
        /// </summary>
        public ST772Calibration(ST772ModbusBleMaster ble, DevicePageParameter param) : base(ble, param) 
        {
            
            bool NewHighRange = false;
            VersionNum VersionUtil = new VersionNum(param.FwVersion);
            NewHighRange = VersionUtil.GreaterOrEqual("5.0r18");
            

            DOUnit = ProductIdExtension.GetUnit(ProductId);
            IsHighPointCalEnabled = Model.ProductIdExtension.HasHighPointCalibration(ProductId);
            IsAirCalEnabled = Model.ProductIdExtension.HasAirCalibration(ProductId);

            // Pressure calibration is offered for this single product id only.
            isPressureCal = ProductId == (ProductID)0xD1CD;
            // The non-short-circuit & on two bools gives the same result as && here, because both
            // operands are plain values already computed.
            IsHighRangeCalEnabled = (Model.ProductIdExtension.HasHighRangeCalibration(ProductId) & NewHighRange);
        }
        #endregion

        #region Properies
        /// <summary>
        /// Hides the base property and returns the typed ST772 master. A null base value casts to
        /// null, and every handler below checks for that before any Modbus call.
        /// </summary>
        public new ST772ModbusBleMaster ModbusRtuMaster
        {
            get { return (ST772ModbusBleMaster)base.ModbusRtuMaster; }
        }

        /// <summary>
        /// Display string for the latest DO reading, set in UpdateAction. The equality check
        /// suppresses redundant PropertyChanged events, and the other bound properties below follow
        /// the same pattern.
        /// </summary>
        public string DOReadingStr
        {
            get { return _DOReadingStr; }
            set
            {
                if (string.Equals(_DOReadingStr, value))
                {
                    return;
                }
                _DOReadingStr = value;
                RaisePropertyChanged(() => DOReadingStr);
            }
        }
        public string TemperatureReadingStr
        {
            get { return _TempReadingStr; }
            set
            {
                if (string.Equals(_TempReadingStr, value))
                {
                    return;
                }
                _TempReadingStr = value;
                RaisePropertyChanged(() => TemperatureReadingStr);
            }
        }
        public string PressureReadingStr
        {
            get { return _PressReadingStr; }
            set
            {
                if (string.Equals(_PressReadingStr, value))
                {
                    return;
                }
                _PressReadingStr = value;
                RaisePropertyChanged(() => PressureReadingStr);
            }
        }
        public bool isPressureCal
        {
            get { return _isPressureCal; }
            set
            {
                if (_isPressureCal == value)
                {
                    return;
                }
                _isPressureCal = value;
                RaisePropertyChanged(() => isPressureCal);
            }
        }
        public string DOUnit
        {
            get { return _Unit; }
            set
            {
                if (string.Equals(_Unit, value))
                {
                    return;
                }
                _Unit = value;
                RaisePropertyChanged(() => DOUnit);
            }
        }

        public bool IsHighPointCalEnabled
        {
            get { return _IsHighPointCalEnabled; }
            set
            {
                if (_IsHighPointCalEnabled == value)
                {
                    return;
                }
                _IsHighPointCalEnabled = value;
                RaisePropertyChanged(() => IsHighPointCalEnabled);
            }
        }

        public bool IsAirCalEnabled
        {
            get { return _IsAirCalEnabled; }
            set
            {
                if (_IsAirCalEnabled == value)
                {
                    return;
                }
                _IsAirCalEnabled = value;
                RaisePropertyChanged(() => IsAirCalEnabled);
            }
        }

        public bool IsHighRangeCalEnabled
        {
            get { return _IsHighRangeCalEnabled; }
            set
            {
                if (_IsHighRangeCalEnabled == value)
                {
                    return;
                }
                _IsHighRangeCalEnabled = value;
                RaisePropertyChanged(() => IsHighRangeCalEnabled);
            }
        }
        #endregion
        #region Command
        /// <summary>
        /// Each getter returns a new MvxCommand wrapping one async void handler. The handler runs
        /// fire-and-forget, and the command itself never reports the calibration outcome.
        /// </summary>
        public ICommand ZeroCommand
        {
            get
            {
                return new MvxCommand(DoZeroCalibrationAsync);
            }
        }

        public ICommand AirCommand
        {
            get
            {
                return new MvxCommand(DoAirCalibrationAsync);
            }
        }

        public ICommand HighPointCommand
        {
            get
            {
                return new MvxCommand(DoSlopeCalibrationAsync);
            }
        }

        public ICommand HighRangeCommand
        {
            get
            {
                return new MvxCommand(DoHighRangeCalibrationAsync);
            }
        }

        public ICommand Span20mACommand
        {
            get
            {
                return new MvxCommand(DoSpan20mAAsync);
            }
        }

        public ICommand PressureCalibrationCommand
        {
            get
            {
                return new MvxCommand(DoPressureCalibrationAsync);
            }
        }

        public ICommand RestoreFatcoryCommand
        {
            get
            {
                return new MvxCommand(DoRestoreFactoryParamAsync);
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Builds the numeric input dialog for a calibration type, named by CalibrationParam's
        /// ToString. Any other string, including the "" that DoAirCalibrationAsync passes, gets the
        /// air dialog. The branches differ only in texts and default value, and each checks the
        /// typed text with IsCalibrationValid.
        /// </summary>
        protected override PromptConfig GetPromptConfig(string param)
        {
            if(param == CalibrationParam.HighRange.ToString())
            {
                var message = Resources.Resources.ST772Calibration_Dialog_HighRangeConfirmText;
                var title = Resources.Resources.G_HighPointCalibrate;


                // The default of 30 lies inside the high-range window (19, 40.1), so the dialog
                // opens with an acceptable value.
                return new PromptConfig
                {
                    IsCancellable = true,
                    OkText = Resources.Resources.G_HighPointCalibrate,
                    Placeholder = "30",
                    Text = "30",
                    InputType = InputType.Decimal,
                    Title = title,
                    Message = message,
                    OnTextChanged = arg =>
                    {
                        // Runs on each text change. Null or unparsable text marks the input
                        // invalid; otherwise the range check in IsCalibrationValid decides. The
                        // other three branches repeat this logic.
                        if (arg.Value != null)
                        {
                            try
                            {

                                if (float.TryParse(arg.Value, out float data))
                                {
                                    arg.IsValid = IsCalibrationValid(data,param);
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
            else if (param == CalibrationParam.High.ToString())
            {
                var message = Resources.Resources.ST774Calibration_Dialog_HighPointConfirmText;
                var title = Resources.Resources.G_HighPointCalibrate;


                // The default of 0.1 sits just inside the high-point window (0.09, 0.51).
                return new PromptConfig
                {
                    IsCancellable = true,
                    OkText = Resources.Resources.G_HighPointCalibrate,
                    Placeholder = "0.1",
                    Text = "0.1",
                    InputType = InputType.Decimal,
                    Title = title,
                    Message = message,
                    OnTextChanged = arg =>
                    {
                        if (arg.Value != null)
                        {
                            try
                            {

                                if (float.TryParse(arg.Value, out float data))
                                {
                                    arg.IsValid = IsCalibrationValid(data, param);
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
            else if (param == CalibrationParam.Pressure.ToString())
            {
                var message = Resources.Resources.ST773Calibration_Prompt_PressureMessage;
                var title = Resources.Resources.G_PressureCalibrate;


                // IsCalibrationValid sets no range for pressure, so any parsable number is
                // accepted, including 0 or a negative value.
                return new PromptConfig
                {
                    IsCancellable = true,
                    OkText = Resources.Resources.G_PressureCalibrate,
                    Placeholder = "1000.0",
                    Text = "1000.0",
                    InputType = InputType.Decimal,
                    Title = title,
                    Message = message,
                    OnTextChanged = arg =>
                    {
                        if (arg.Value != null)
                        {
                            try
                            {

                                if (float.TryParse(arg.Value, out float data))
                                {
                                    arg.IsValid = IsCalibrationValid(data, param);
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
            else //Air
            {
                var message = Resources.Resources.ST772Calibration_Prompt_AirMessage;
                var title = Resources.Resources.G_AirCalibrate;


                // The default of 1.0 is inside the air window (0.01, 1.01).
                return new PromptConfig
                {
                    IsCancellable = true,
                    OkText = Resources.Resources.G_AirCalibrate,
                    Placeholder = "1.0",
                    Text = "1.0",
                    InputType = InputType.Decimal,
                    Title = title,
                    Message = message,
                    OnTextChanged = arg =>
                    {
                        if (arg.Value != null)
                        {
                            try
                            {

                                if (float.TryParse(arg.Value, out float data))
                                {
                                    arg.IsValid = IsCalibrationValid(data, param);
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
        }

        /// <summary>
        /// Range check used by the prompt dialogs. All bounds are strict and compare the float
        /// against double literals. High range accepts 19 &lt; data &lt; 40.1, so 30 passes while
        /// 19 and 40.1 fail. High point accepts 0.09 &lt; data &lt; 0.51. Pressure accepts
        /// anything. Every other param uses the air window 0.01 &lt; data &lt; 1.01, so 1.0 passes
        /// and 0.01 fails.
        /// </summary>
        public bool IsCalibrationValid(float data,string param)
        {
            if (param == CalibrationParam.HighRange.ToString())
            {
                if (data < 40.1 && data > 19)
                {
                    return true;
                }
                return false;
            }
            else if (param == CalibrationParam.High.ToString())
            {
                if (data < 0.51 && data > 0.09)
                {
                    return true;
                }
                return false;
            }
            else if (param == CalibrationParam.Pressure.ToString())
            {
                return true;
            }
            else
            {
                if (data < 1.01 && data > 0.01)
                {
                    return true;
                }
                return false;
            }
        }

        #region ModbusCommad

        /// <summary>
        /// Zero-point calibration. It pauses live reading and asks for confirmation, with the text
        /// chosen by whether the product reports ppm DO. It then runs DOCalibrateDI under a loading
        /// overlay. Only ZeroOK counts as success.
        /// </summary>
        public async void DoZeroCalibrationAsync()
        {
            ToggleDeviceValueReading(false);

            var dialogs = Mvx.Resolve<IUserDialogs>();

            var confirmMessageText = Model.ProductIdExtension.IsppmDO(ProductId) ? Resources.Resources.ST722Calibration_Dialog_ZeroConfirmText : Resources.Resources.ST774Calibration_Dialog_ZeroConfirmText;
            
            
            // ConfirmAsync yields true only for the confirm button. A cancel skips the calibration
            // but still reaches the delay and resume at the end.
            if (await dialogs.ConfirmAsync(confirmMessageText, Resources.Resources.G_ZeroCalibration, Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText))
            {
                ST772CalResult result;

                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Gradient))
                {
                    if (ModbusRtuMaster != null)
                    {
                        result = await ModbusRtuMaster.DOCalibrateDI(); //0受到環境影響，不能納入。只要零點飽和就可以。
                    }
                    else
                    {
                        // A missing master is reported as Timeout, so the alert below handles it
                        // like any other failed result.
                        result = ST772CalResult.Timeout;
                    }
                }

                // On ZeroOK the success text fills both message and title. Otherwise the message
                // comes from result.ToText and the title is the failure text.
                await dialogs.AlertAsync((result == ST772CalResult.ZeroOK) ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : result.ToText()
                                        , (result == ST772CalResult.ZeroOK) ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail
                                        );
            }

            // Reading resumes only after this four-second pause, and the pause also runs when the
            // user declined.
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Follows the same flow as the zero routine but calls RestoreFactoryParameter. Success
        /// requires RestoreOK, and title and message both use the same restore text.
        /// </summary>
        public async void DoRestoreFactoryParamAsync()
        {
            ToggleDeviceValueReading(false);

            var dialogs = Mvx.Resolve<IUserDialogs>();
            var msg = Resources.Resources.G_RestoreParamMessage;

            if (await dialogs.ConfirmAsync(msg, Resources.Resources.G_Restore_Factory_Param, Resources.Resources.G_OK))
            {
                ST772CalResult result;

                using (dialogs.Loading(Resources.Resources.G_Restore_Factory_Param, null, null, true, MaskType.Gradient))
                {
                    if (ModbusRtuMaster != null)
                    {
                        result = await ModbusRtuMaster.RestoreFactoryParameter();
                    }
                    else
                    {
                        result = ST772CalResult.Timeout;
                    }
                }

                await dialogs.AlertAsync((result == ST772CalResult.RestoreOK) ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed
                        , (result == ST772CalResult.RestoreOK) ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed
                        );
            }

            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Air calibration in two Modbus steps. The value the user types is written with
        /// DOSetHumidityValue, and DOCalibrateAir runs only if that write returns true. A false
        /// write, a null master or a cancelled task all become Timeout; success requires
        /// ST772CalResult.OK.
        /// </summary>
        public async void DoAirCalibrationAsync()
        {
            ToggleDeviceValueReading(false);


            var dialogs = Mvx.Resolve<IUserDialogs>();
            var promptConfig = GetPromptConfig("");

            // PromptAsync completes when the user confirms or cancels; only Ok leads to
            // calibration.
            var promptResult = await dialogs.PromptAsync(promptConfig);

            if (promptResult.Ok)
            {
                if (float.TryParse(promptResult.Text, out float reading) == false)
                {
                    return;
                }

                ST772CalResult result;

                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Gradient))
                {
                    ST772ModbusBleMaster mbusMaster = ModbusRtuMaster;
                    try
                    {
                        if (mbusMaster != null)
                        {
                            if (await mbusMaster.DOSetHumidityValue(reading))
                            {
                                result = await mbusMaster.DOCalibrateAir();
                            }
                            else
                            {
                                result = ST772CalResult.Timeout;
                            }
                        }
                        else
                        {
                            result = ST772CalResult.Timeout;
                        }
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        result = ST772CalResult.Timeout;
                    }
                }

                await dialogs.AlertAsync(
                    (result == ST772CalResult.OK) ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : result.ToText()
                    , (result == ST772CalResult.OK) ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail
                    );
            }


            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// High-range calibration. It converts the user's sample value into CP using the probe
        /// temperature, shows temperature, sample and CP in an information alert, then sends CP to
        /// the device. The temperature read runs before the loading overlay and outside the try
        /// block.
        /// </summary>
        public async void DoHighRangeCalibrationAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var promptConfig = GetPromptConfig(CalibrationParam.HighRange.ToString());

            var promptResult = await dialogs.PromptAsync(promptConfig);

            if (promptResult.Ok)
            {
                if (float.TryParse(promptResult.Text, out var sample) == false)
                {
                    return;
                }

                ST772CalResult result;
                float temp;
                ST772ModbusBleMaster tempMaster = ModbusRtuMaster;
                float CP;

                if (tempMaster != null)
                {
                    temp = await tempMaster.ReadDOTemperature();

                    //PO2
                    double X = Math.Log((298.15 - temp) / (273.15 + temp));
                    // X is ln((298.15 − T)/(273.15 + T)) with T in °C, and PPO1 is 1.42905 times e
                    // raised to a fifth-degree polynomial in X. At T = 25 this gives X ≈ −0.0876,
                    // a polynomial value of about 1.7548 and PPO1 ≈ 1.42905 × 5.782 ≈ 8.26.
                    double PPO1 = 1.42905 * Math.Exp(2.00907 + (3.22014 * X) + (4.0501 * X * X) + (4.94457 * X * X * X) -
                                (0.256847 * X * X * X * X) + (3.88767 * X * X * X * X * X));

                    // Scales the sample by 20.95 over PPO1. For example, sample 30 at 25 °C gives
                    // CP ≈ 30 × 20.95 / 8.26 ≈ 76.1.
                    CP = (float)(sample * 20.95 / PPO1);

                    // The same resource serves as the high-range prompt message in
                    // GetPromptConfig. Here it is used as a format string filled with temp, sample
                    // and CP, in that order.
                    await dialogs.AlertAsync(string.Format(Resources.Resources.ST772Calibration_Dialog_HighRangeConfirmText, temp, sample, CP), "Information");
                }
                else
                {
                    // Without a master no temperature can be read, so the timeout is reported and
                    // the method returns at once.
                    result = ST772CalResult.Timeout;
                    await dialogs.AlertAsync(result.ToText(), Resources.Resources.ST500Calibration_Alert_ZeroFail);
                    return;
                }

                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Gradient))
                {
                    ST772ModbusBleMaster mbusMaster = ModbusRtuMaster;
                    try
                    {
                        if (mbusMaster != null)
                        {
                            // Writes 50 through SetDOErrorAndPO2Error first. DOCalibrateHighRange
                            // runs after that call completes, and its result alone decides the
                            // alert.
                            await mbusMaster.SetDOErrorAndPO2Error(50);
                            result = await mbusMaster.DOCalibrateHighRange(CP);

                        }
                        else
                        {
                            result = ST772CalResult.Timeout;
                        }
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        result = ST772CalResult.Timeout;
                    }
                }

                await dialogs.AlertAsync(
                    (result == ST772CalResult.OK) ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : result.ToText()
                    , (result == ST772CalResult.OK) ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail
                    );
            }

            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// High-point (slope) calibration. It writes the user's PO value with DOSetPOValue and runs
        /// DOCalibrateSlope only if that write returns true. Success requires SlopeOK; a false
        /// write, a null master or a cancellation becomes Timeout.
        /// </summary>
        public async void DoSlopeCalibrationAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var promptCfg = GetPromptConfig(CalibrationParam.High.ToString());

            var promptResult = await dialogs.PromptAsync(promptCfg);

            if (promptResult.Ok)
            {
                if (float.TryParse(promptResult.Text, out var po) == false)
                {
                    return;
                }

                ST772CalResult result;

                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Gradient))
                {
                    ST772ModbusBleMaster mbusMaster = ModbusRtuMaster;
                    try
                    {
                        if (mbusMaster != null)
                        {
                           
                            if (await mbusMaster.DOSetPOValue(po))
                            {
                                result = await mbusMaster.DOCalibrateSlope();
                            }
                            else
                            {
                                result = ST772CalResult.Timeout;
                            }
                        }
                        else
                        {
                            result = ST772CalResult.Timeout;
                        }
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        result = ST772CalResult.Timeout;
                    }
                }

                await dialogs.AlertAsync(
                    (result == ST772CalResult.SlopeOK) ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : result.ToText()
                    , (result == ST772CalResult.SlopeOK) ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail
                    );
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Pressure calibration writes the entered value as a float to register 44037 via
        /// WriteMultipleRegisters. No calibration result is read back from the device.
        /// </summary>
        public async void DoPressureCalibrationAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var promptCfg = GetPromptConfig(CalibrationParam.Pressure.ToString());

            var promptResult = await dialogs.PromptAsync(promptCfg);

            if (promptResult.Ok)
            {
                if (float.TryParse(promptResult.Text, out var pressure) == false)
                {
                    return;
                }

                // Starts as SlopeOK, so the success alert appears unless the master is null or the
                // write is cancelled.
                ST772CalResult result = ST772CalResult.SlopeOK;

                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.Gradient))
                {
                    ST772ModbusBleMaster mbusMaster = ModbusRtuMaster;
                    try
                    {
                        if (mbusMaster != null)
                        {
                            await mbusMaster.WriteMultipleRegisters((ushort)44037, pressure);

                        }
                        else
                        {
                            result = ST772CalResult.Timeout;
                        }
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        result = ST772CalResult.Timeout;
                    }
                }

                await dialogs.AlertAsync(
                    (result == ST772CalResult.SlopeOK) ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : result.ToText()
                    , (result == ST772CalResult.SlopeOK) ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail
                    );
            }
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        #endregion

        #region SenorGraph

        /// <summary>
        /// Builds the live chart: a mm:ss time axis at the bottom, a blue DO axis on the left and a
        /// green temperature axis on the right. Each series is bound to its own collection and tied
        /// to its axis by key. It replaces DOReadings and TempReadings, dropping earlier points,
        /// and stores the model in ChartModel, which UpdateAction needs before it plots.
        /// </summary>
        public override PlotModel CreateChartModel()
        {
            DOReadings = new ObservableCollection<ReadingPoint>();
            TempReadings = new ObservableCollection<ReadingPoint>();

            // Creating a plot model
            var plotModel = new PlotModel { Title = "" };

            // Creating an x-axis
            var timeAxis = new DateTimeAxis
            {
                Title = Resources.Resources.ProbeChartViewModel_ChartxAxisTitle,
                Position = AxisPosition.Bottom,
                IntervalType = DateTimeIntervalType.Auto,
                TickStyle = TickStyle.None,
                StringFormat = "mm:ss",
                IsZoomEnabled = false,
                IsPanEnabled = false,
                AxislineStyle = LineStyle.Solid,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
            };
            // Zoom and pan are disabled on this axis and on both value axes, so the view follows
            // only what AutoScaleChart sets.
            plotModel.Axes.Add(timeAxis);

            //Creating an y-axis for DO
            DOAxis = new LinearAxis
            {
                Key = "DO",
                Title = Resources.Resources.G_DO,
                TitleColor = OxyColors.Blue,
                AxislineColor = OxyColors.Blue,
                TicklineColor = OxyColors.Blue,
                MinorTicklineColor = OxyColors.Blue,
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = 300,
                MajorStep = 20,
                MinorStep = 10,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F2"
            };
            // Both value axes start at 0 to 300 with a major step of 20. UpdateAction passes them
            // to AutoScaleChart as readings arrive.
            plotModel.Axes.Add(DOAxis);

            //Creating an y-axis for Temperature
            TempAxis = new LinearAxis
            {
                Key = "Temp",
                Title = Resources.Resources.G_Temperature,
                TitleColor = OxyColors.Green,
                AxislineColor = OxyColors.Green,
                TicklineColor = OxyColors.Green,
                MinorTicklineColor = OxyColors.Green,
                Position = AxisPosition.Right,
                TickStyle = TickStyle.None,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = 300,
                MajorStep = 20,
                MinorStep = 10,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None,
                StringFormat = "F1",
            };
            plotModel.Axes.Add(TempAxis);

            // Mapping turns each ReadingPoint into a DataPoint, with the time converted to an
            // OxyPlot double on X and the point's Reading on Y. YAxisKey "DO" attaches the series
            // to DOAxis rather than the default axis.
            DOSeries = new LineSeries
            {
                LineStyle = LineStyle.Automatic,
                Mapping = (item) => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time), ((ReadingPoint)item).Reading),
                ItemsSource = DOReadings,
                YAxisKey = "DO",
                Color = OxyColors.Blue,
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}",
            };

            plotModel.Series.Add(DOSeries);


            // Uses the same mapping for temperature, plotted against the axis keyed "Temp".
            TempSeries = new LineSeries
            {
                LineStyle = LineStyle.Automatic,
                Mapping = (item) => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time), ((ReadingPoint)item).Reading),
                ItemsSource = TempReadings,
                YAxisKey = "Temp",
                Color = OxyColors.Green,
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}"
            };
            plotModel.Series.Add(TempSeries);

            // Set Model
            ChartModel = plotModel;

            return plotModel;
        }

        /// <summary>
        /// Called for each new probe reading. It first updates the three display strings, then
        /// appends DO and temperature points if the chart exists. A NaN value skips only that
        /// series. A default time is replaced by DateTime.Now, and that same time then serves both
        /// series.
        /// </summary>
        public override void UpdateAction(ProbeReading reading,DateTime time = default(DateTime))
        {
            // DO uses the product's own format string. Temperature and pressure always show one
            // decimal, so 24.567 becomes "24.6".
            DOReadingStr = reading.Data["DOReading"].ToString(ProductId.GetFormatString());
            TemperatureReadingStr = reading.Data["Temperature"].ToString("F1");
            PressureReadingStr = reading.Data["PresValue"].ToString("F1");

            // Before CreateChartModel has run, only the strings are updated.
            if (ChartModel == null)
            {
                return;
            }

            // Get Datasource
            if (!float.IsNaN(reading.Data["DOReading"]))
            {
                if (time == default(DateTime)) time = DateTime.Now;
                // MaxReading is passed by reference, so AutoScaleChart can change it along with
                // the axis for the value 100.
                AutoScaleChart(DOAxis, reading.Data["DOReading"], ref MaxReading, 100);

                // Trimming and appending happen under the plot's SyncRoot, so the series is not
                // rendered mid-change. At 10000 points the oldest is removed before the new one is
                // added, keeping the count at 10000.
                lock (ChartModel.SyncRoot)
                {
                    if (DOReadings.Count >= 10000)
                    {
                        DOReadings.RemoveAt(0);
                }

                // Points dated in or before the year 2000 are not added to the series.
                if (time.Year > 2000)
                {
                    var valueData = new ValueUnit { Value = reading.Data["DOReading"] };
                    DOReadings.Add(new ReadingPoint
                    {
                        Time = time,
                        ValueUnit = valueData
                    });
                }
                }

                // Invalidation is posted to the main thread. Passing true makes OxyPlot re-read
                // the item sources before redrawing.
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
                {
                    ChartModel.InvalidatePlot(true);
                }, true);
            }

            if (!float.IsNaN(reading.Data["Temperature"]))
            {
                if (time == default(DateTime)) time = DateTime.Now;
                // Temperature goes through the same steps as DO, on TempAxis and TempReadings.
                AutoScaleChart(TempAxis, reading.Data["Temperature"], ref MaxReading, 100);

                lock (ChartModel.SyncRoot)
                {
                    if (TempReadings.Count >= 10000)
                    {
                        TempReadings.RemoveAt(0);
                }

                if (time.Year > 2000)
                {
                    var valueData = new ValueUnit { Value = reading.Data["Temperature"] };
                    TempReadings.Add(new ReadingPoint
                    {
                        Time = time,
                        ValueUnit = valueData
                    });
                }
                }

                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
                {
                    ChartModel.InvalidatePlot(true);
                }, true);
            }
        }

        #endregion

        #region FindMe4_20mASpan

        /// <summary>
        /// Sets the 20 mA end of the 4–20 mA output. It asks for a value above the product's lower
        /// range and at most its upper range, then writes it with DOSet4To20mAValue.
        /// </summary>
        public async void DoSpan20mAAsync()
        {
            ToggleDeviceValueReading(false);

            var dialogs = Mvx.Resolve<IUserDialogs>();
            // The upper range is truncated to an int for the message text only, so 20.5 would show
            // as 20. Validation uses the untruncated limits.
            int max = (int)ProductIdExtension.GetUpperRange(ProductId);

            var promptConfig = new PromptConfig
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_Set20mASpanOkText,
                InputType = InputType.Decimal,
                Title = String.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanTitle, Model.ProductIdExtension.GetUnit((ProductID)ProductId)),
                Message = String.Format(Resources.Resources.ST500Calibration_Dialog_Set20mASpanMessage, max, Model.ProductIdExtension.GetUnit((ProductID)ProductId)),
                OnTextChanged = arg =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            var num = Convert.ToDouble(arg.Value);
                            arg.IsValid = (num > Model.ProductIdExtension.GetLowerRange((ProductID)ProductId) && num <= Model.ProductIdExtension.GetUpperRange((ProductID)ProductId));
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

            var promResult = await dialogs.PromptAsync(promptConfig);

            if (promResult.Ok)
            {
                bool result;
                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_Set20mASpanLoadingText, null, null, true, MaskType.Gradient))
                {
                    // The confirmed text is converted again here. For one product id the value is
                    // divided by 1000 before writing, so 2000 becomes 2.
                    var input = Convert.ToSingle(promResult.Value);
                    if (ProductId == (ProductID)0xD1D3)
                        input /= 1000;

                    // Like the other handlers, this one checks ModbusRtuMaster for null first.
                    ST772ModbusBleMaster mbusMaster = ModbusRtuMaster;
                    // && skips the write entirely when the master is null, leaving result false.
                    result = mbusMaster != null && await mbusMaster.DOSet4To20mAValue(input);
                }
                // The alert carries only a message, either the success or the failure text, with
                // no title.
                await dialogs.AlertAsync(result ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
            // Reading resumes after four seconds whether or not the prompt was confirmed.
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        #endregion


        #endregion
    }
}
