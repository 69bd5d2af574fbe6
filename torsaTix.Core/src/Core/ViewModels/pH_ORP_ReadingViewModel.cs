/*
 * Drives a pH/ORP probe through a BLE Modbus master: it polls readings, runs pH and ORP
 * calibrations and exposes the results as bindable strings. MeasureTask toggles measuring; to
 * start, it calls ResetState and launches the MeasurepH loop without awaiting it, and the loop
 * polls every two seconds until Running is cleared. The toggle, either calibration or a failed
 * read clears it. Both calibrations stop measuring, send the target value, then take one
 * measurement to check the temperature status before showing a result dialog. Float values arrive
 * as register pairs decoded with ModbusUtility.GetSingle, with the higher-index register passed
 * first.
 */
using System;
using MvvmCross;
using MvvmCross.ViewModels;
using ReactiveUI;
using torsaTix.Core.Helpers;
using System.Threading.Tasks;
using torsaTix.Model;
using torsaTix.Modbus;
using System.Runtime.Serialization.Json;
using System.Reactive.Threading.Tasks;
using Acr.UserDialogs;
using torsaTix.Core.Resources;
using SQLite;
using torsaTix.Core.ViewModels.Probe;
using Modbus.Utility;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Keeps every member from being stripped by the linker, since the view binds to these
    /// properties and commands by name.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class pH_ORP_ReadingViewModel : ProbeChartViewModel
    {
        private string pHReadingField;
        public string pHReading
        {
            get { return pHReadingField; }
            set
            {
                // These string setters raise a change notification only when the text differs
                // ordinally, so assigning the same text again causes no UI refresh.
                if (!string.Equals(pHReadingField, value, StringComparison.Ordinal))
                {
                    pHReadingField = value;
                    RaisePropertyChanged(() => pHReading);
                }
            }
        }

        private string ORPReadingField;

        public string ORPReading
        {
            get { return ORPReadingField; }
            set
            {
                if (!string.Equals(ORPReadingField, value, StringComparison.Ordinal))
                {
                    ORPReadingField = value;
                    RaisePropertyChanged(() => ORPReading);
                }
            }
        }

        private string TempFReadingField;

        public string TempFReading
        {
            get { return TempFReadingField; }
            set
            {
                if (!string.Equals(TempFReadingField, value, StringComparison.Ordinal))
                {
                    TempFReadingField = value;
                    RaisePropertyChanged(() => TempFReading);
                }
            }
        }

        private string TempCReadingField;

        public string TempCReading
        {
            get { return TempCReadingField; }
            set
            {
                if (!string.Equals(TempCReadingField, value, StringComparison.Ordinal))
                {
                    TempCReadingField = value;
                    RaisePropertyChanged(() => TempCReading);
                }
            }
        }

        private string messageField;

        public string Message
        {
            get { return messageField; }
            set
            {
                if (!string.Equals(messageField, value, StringComparison.Ordinal))
                {
                    messageField = value;
                    RaisePropertyChanged(() => Message);
                }
            }
        }

        private string buttonTextField;

        public string ButtonText
        {
            get { return buttonTextField; }
            set
            {
                if (!string.Equals(buttonTextField, value, StringComparison.Ordinal))
                {
                    buttonTextField = value;
                    RaisePropertyChanged(() => ButtonText);
                }
            }
        }

        /// <summary>
        /// Colour names are plain strings: "Default" after ResetState, and "Blue" on "White" in the
        /// branch that marks a locked reading.
        /// </summary>
        private string TextBackgroundColorField;

        public string TextBackgroundColor
        {
            get { return TextBackgroundColorField; }
            set
            {
                if (!string.Equals(TextBackgroundColorField, value, StringComparison.Ordinal))
                {
                    TextBackgroundColorField = value;
                    RaisePropertyChanged(() => TextBackgroundColor);
                }
            }
        }

        private string TextForegroundColorField;

        public string TextForegroundColor
        {
            get { return TextForegroundColorField; }
            set
            {
                if (!string.Equals(TextForegroundColorField, value, StringComparison.Ordinal))
                {
                    TextForegroundColorField = value;
                    RaisePropertyChanged(() => TextForegroundColor);
                }
            }
        }

        private bool LockedField;

        /// <summary>
        /// Cleared by MeasureTask and MeasurepH before polling starts, and set on each poll from
        /// the pH stability check.
        /// </summary>
        public bool Locked
        {
            get { return LockedField; }
            set
            {
                if (LockedField == value)
                    return;
                LockedField = value;
                RaisePropertyChanged(() => Locked);
            }
        }

        private bool running = false;

        public bool Running
        {
            get { return running; }
            set
            {
                if (running == value)
                    return;
                // Setting Running also swaps ButtonText between the stop and start captions, so
                // the button label always follows the flag whenever the setter is used.
                ButtonText = value ? CoreTranslateHelper.GetString("G_StopMeasure") : CoreTranslateHelper.GetString("G_StartMeasure");
                running = value;
                RaisePropertyChanged(() => Running);
            }
        }

        private ReactiveUI.ReactiveCommand MeasureCommandField;

        public ReactiveUI.ReactiveCommand MeasureCommand
        {
            get { return MeasureCommandField; }
            set
            {
                if (Equals(MeasureCommandField, value))
                    return;
                MeasureCommandField = value;
                RaisePropertyChanged(() => MeasureCommand);
            }
        }

        private ReactiveUI.ReactiveCommand pHCalibrationCommandField;

        public ReactiveUI.ReactiveCommand pHCalibrationCommand
        {
            get { return pHCalibrationCommandField; }
            set
            {
                if (Equals(pHCalibrationCommandField, value))
                    return;
                pHCalibrationCommandField = value;
                RaisePropertyChanged(() => pHCalibrationCommand);
            }
        }

        private ReactiveUI.ReactiveCommand PHCalibrationCommand4Field;

        public ReactiveUI.ReactiveCommand PHCalibrationCommand4
        {
            get { return PHCalibrationCommand4Field; }
            set
            {
                if (Equals(PHCalibrationCommand4Field, value))
                    return;
                PHCalibrationCommand4Field = value;
                RaisePropertyChanged(() => PHCalibrationCommand4);
            }
        }

        private ReactiveUI.ReactiveCommand PHCalibrationCommand7Field;

        public ReactiveUI.ReactiveCommand PHCalibrationCommand7
        {
            get { return PHCalibrationCommand7Field; }
            set
            {
                if (Equals(PHCalibrationCommand7Field, value))
                    return;
                PHCalibrationCommand7Field = value;
                RaisePropertyChanged(() => PHCalibrationCommand7);
            }
        }

        private ReactiveUI.ReactiveCommand PHCalibrationCommand10Field;

        public ReactiveUI.ReactiveCommand PHCalibrationCommand10
        {
            get { return PHCalibrationCommand10Field; }
            set
            {
                if (Equals(PHCalibrationCommand10Field, value))
                    return;
                PHCalibrationCommand10Field = value;
                RaisePropertyChanged(() => PHCalibrationCommand10);
            }
        }

        private ReactiveUI.ReactiveCommand ORPCalibrationCommandField;

        public ReactiveUI.ReactiveCommand ORPCalibrationCommand
        {
            get { return ORPCalibrationCommandField; }
            set
            {
                if (Equals(ORPCalibrationCommandField, value))
                    return;
                ORPCalibrationCommandField = value;
                RaisePropertyChanged(() => ORPCalibrationCommand);
            }
        }

        /// <summary>
        /// Size of the window of recent pH electrode voltages used by the stability check in
        /// pH_StorepHVoltage.
        /// </summary>
        private const int pHRowSize = 5;

        /// <summary>
        /// gpHVoltages holds the last pHRowSize voltages; gpHVoltagePoint counts filled slots up to
        /// pHRowSize, gpHRamping is the latest spread around the mean, and gpHLocked counts
        /// consecutive polls whose spread stayed small.
        /// </summary>
        private float[] gpHVoltages;
        private float gpHRamping;
        private int gpHLocked;
        private int gpHVoltagePoint;

        public pH_ORP_ReadingViewModel(pH_ORP_ModbusBleMaster master, DevicePageParameter param) : base(master, param, true)
        {
            Header = CoreTranslateHelper.GetString("G_Reading");
            // Any Reading text from the base class that parses as a double is mirrored into
            // pHReading; non-numeric text is ignored and the last shown value stays.
            this.WhenAnyValue(x => x.Reading).Subscribe(t =>
            {
                double a;
                if (double.TryParse(t, out a))
                {
                    pHReading = t;
                }
            });

            MeasureCommand = ReactiveUI.ReactiveCommand.CreateFromTask(MeasureTask);
            // This command takes the pH value as a string parameter; the 4, 7 and 10 commands
            // below call the same method with fixed values.
            pHCalibrationCommand = ReactiveUI.ReactiveCommand.CreateFromTask<string>(pHCalibration);
            ORPCalibrationCommand = ReactiveUI.ReactiveCommand.CreateFromTask(ORPCalibration);

            PHCalibrationCommand4 = ReactiveUI.ReactiveCommand.CreateFromTask(PHCalibration4);
            PHCalibrationCommand7 = ReactiveUI.ReactiveCommand.CreateFromTask(PHCalibration7);
            PHCalibrationCommand10 = ReactiveUI.ReactiveCommand.CreateFromTask(PHCalibration10);
            // The array must exist before ResetState, which writes into all five slots.
            gpHVoltages = new float[pHRowSize];
            ResetState();
        }

        /// <summary>
        /// Clears the stability window and every displayed reading. It writes the running field
        /// directly, bypassing the Running setter, so no change notification is raised for Running
        /// and ButtonText is set here instead.
        /// </summary>
        private void ResetState()
        {
            this.gpHVoltages[0] = 0;
            this.gpHVoltages[1] = 0;
            this.gpHVoltages[2] = 0;
            this.gpHVoltages[3] = 0;
            this.gpHVoltages[4] = 0;
            this.gpHRamping = 0;
            this.gpHLocked = 0;
            this.gpHVoltagePoint = 0;
            running = false;
            Locked = false;
            TextBackgroundColor = "Default";
            TextForegroundColor = "Default";
            // "__" is the placeholder text shown until the first poll fills in a value.
            pHReading = "__";
            ORPReading = "__";
            TempFReading = "__";
            TempCReading = "__";
            ButtonText = CoreTranslateHelper.GetString("G_StartMeasure");
        }

        /// <summary>
        /// Stores a voltage and returns true once the window has looked settled for five calls in a
        /// row. Below pHRowSize values it appends; after that it shifts. The spread is the larger
        /// of max minus mean and mean minus min, with Max and Min seeded from slot 0 as it was
        /// before this value was stored. Example: stored 1.0000 and 1.0002, new 1.0001 gives mean
        /// 1.0001 and spread 0.0001, so gpHLocked goes up by one.
        /// </summary>
        private bool pH_StorepHVoltage(float v)
        {
            float Max = gpHVoltages[0];
            float Min = gpHVoltages[0];
            float sum = 0.0f;
            float ave;

            if (gpHVoltagePoint < pHRowSize)
            {
                this.gpHVoltages[gpHVoltagePoint] = v;
                this.gpHVoltagePoint++;
            }
            else
            {
                // With the window full, every value moves one slot toward index 0, dropping the
                // oldest, so the newest always lands in the last slot.
                for (int i = 0; i < pHRowSize - 1; i++)
                {
                    this.gpHVoltages[i] = gpHVoltages[i + 1];
                }

                gpHVoltages[pHRowSize - 1] = v;
            }

            for (int i = 0; i < gpHVoltagePoint; i++)
            {
                if (Max < gpHVoltages[i])
                {
                    Max = gpHVoltages[i];
                }

                if (Min > gpHVoltages[i])
                {
                    Min = gpHVoltages[i];
                }

                sum += gpHVoltages[i];
            }

            // gpHVoltagePoint is at least 1 here, because the branch above either incremented it
            // or found it already at pHRowSize, so the mean never divides by zero.
            ave = sum / this.gpHVoltagePoint;
            if ((Max - ave) > (ave - Min))
            {
                gpHRamping = (Max - ave);
            }
            else
            {
                gpHRamping = (ave - Min);
            }

            // A spread above 0.0003 restarts the run of stable polls at zero; a spread at or below
            // it extends the run.
            if (gpHRamping > 0.0003f)
            {
                this.gpHLocked = 0;
            }
            else
            {
                gpHLocked++;
            }

            // gpHLocked keeps growing past 5, so once settled this keeps returning true until a
            // wider spread or ResetState clears the count.
            if (gpHLocked >= 5)
            {
                return true;
            }

            return false;
        }

        public async Task PHCalibration4()
        {
            await pHCalibration("4");
        }

        public async Task PHCalibration7()
        {
            await pHCalibration("7");
        }

        public async Task PHCalibration10()
        {
            await pHCalibration("10");
        }

        /// <summary>
        /// Calibrates against a buffer of the given pH. It stops any measuring, sends the value
        /// parsed as a float, and if the device accepts, waits 100 ms and takes one reading to
        /// check temperature. float.Parse throws on text that is not a number; the fixed "4", "7"
        /// and "10" callers always parse. The closing dialog uses the success text as both message
        /// and title, or shows the collected failure text.
        /// </summary>
        public async Task pHCalibration(string pHValue)
        {
            var isSucceed = true;
            // Clearing Running makes the MeasurepH loop end the next time it checks the flag.
            if (Running)
            {
                this.Message = CoreTranslateHelper.GetString("G_MeasureStopped");

                Running = false;
            }
            string CalFailMsg = "";
            var master = this.ModbusRtuMaster as pH_ORP_ModbusBleMaster;

            var result = await master.pHOrpModuleCalibpH(float.Parse(pHValue));
            // A null reply is reported as a failed calibration naming pHValue; otherwise result[0]
            // carries the device status for the request.
            if (result != null)
            {
                // Status 0 means the device accepted the value; in the follow-up reading, code
                // 0x06 or 0x08 marks a temperature problem and any other code leaves the
                // calibration counted as a success.
                if (result[0] == 0)
                {
                    await Task.Delay(100);
                    var values = await master.MeasurepHOrpModule();
                    if (values == null)
                    {
                        CalFailMsg = Resources.Resources.pHORPReadingViewModel_MeasureFailed;
                        isSucceed = false;
                    }
                    else if (values[0] == 0) //success
                    {
                        ushort code = values[1];
                        float temperature = ModbusUtility.GetSingle(values[3], values[2]);
                        if (code == 0x06)
                        {
                            CalFailMsg = Resources.Resources.pHORPReadingViewModel_TempOverRange + string.Format(Resources.Resources.pHORPReadingViewModel_TempRes, temperature);
                            isSucceed = false;

                        }
                        else if (code == 0x08)
                        {
                            CalFailMsg = Resources.Resources.pHORPReadingViewModel_TempNAN + string.Format(Resources.Resources.pHORPReadingViewModel_TempRes, temperature);
                            isSucceed = false;
                        }
                    }
                    else
                    {
                        CalFailMsg = Resources.Resources.pHORPReadingViewModel_MeasureFailed;
                        isSucceed = false;
                    }
                }
                else
                {
                    // For a nonzero status, registers 1 and 2 hold the measured electrode voltage
                    // as a float; 0x01 and 0x02 report the solution as too high or too low, and
                    // any other nonzero status leaves isSucceed true.
                    var voltage = ModbusUtility.GetSingle(result[2], result[1]);
                    if (result[0] == 0x01)
                    {
                        CalFailMsg = Resources.Resources.pHORPReadingViewModel_SolutionTooHigh + string.Format(Resources.Resources.pHORPReadingViewModel_pHVot, voltage);
                        isSucceed = false;
                    }
                    else if (result[0] == 0x02)
                    {
                        CalFailMsg = Resources.Resources.pHORPReadingViewModel_SolutionTooLow + string.Format(Resources.Resources.pHORPReadingViewModel_pHVot, voltage);
                        isSucceed = false;
                    }

                }

            }
            else
            {
                CalFailMsg = string.Format(Resources.Resources.pHORPReadingViewModel_CalibpHFailed, pHValue);
                isSucceed = false;
            }
            var dialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
            await dialogs.AlertAsync(isSucceed? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : CalFailMsg, isSucceed? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);

        }

        /// <summary>
        /// Accepts ORP values strictly between -1500 and 1500, so both -1500 and 1500 themselves
        /// are rejected.
        /// </summary>
        private bool IsOrpCalibrationValid(short orp)
        {
            return (orp > -1500 && orp < 1500);
        }

        /// <summary>
        /// Asks the user for an ORP target, checking the text as it is typed, then calibrates with
        /// it. The result is checked as in pHCalibration, but with a 200 ms settle delay and ORP
        /// voltage text. Running is cleared before the prompt appears, so cancelling leaves
        /// measuring stopped and shows no dialog.
        /// </summary>
        public async Task ORPCalibration()
        {
            // The dialog service is resolved up front because both the prompt and the result alert
            // use it.
            var dialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
            var isSucceed = true;

            if (Running)
            {
                this.Message = CoreTranslateHelper.GetString("G_MeasureStopped");

                Running = false;
            }
            var master = this.ModbusRtuMaster as pH_ORP_ModbusBleMaster;
            PromptConfig config = new PromptConfig()
            {
                IsCancellable = true,
                OkText = Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText,
                InputType = InputType.Number,
                Title = Resources.Resources.G_Calibration,
                Message = Resources.Resources.ProductIdExtension_Prompt_Message,
                OnTextChanged = (PromptTextChangedArgs arg) =>
                {
                    // The OK button is enabled only while the text converts to a short inside the
                    // ORP range: "1200" is valid, while "1500", "40000" (overflow) and "abc"
                    // (format) are not.
                    if (arg.Value != null)
                    {
                        try
                        {
                            // Convert.ToInt16 throws OverflowException for values outside the
                            // short range. Both FormatException and OverflowException are caught here.
                            var serial = Convert.ToInt16(arg.Value);
                            arg.IsValid = IsOrpCalibrationValid(serial);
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
                    else
                    {
                        arg.IsValid = false;
                    }
                }
            };
            var calibrate = await dialogs.PromptAsync(config);
            if (calibrate.Ok)
            {

                float ORP;
                try
                {
                    // The prompt already validated the text, but parsing is guarded again; text
                    // that fails to parse ends the method with no dialog.
                    ORP = float.Parse(calibrate.Text);
                }
                catch (Exception)
                {
                    return;
                }
                string CalFailMsg = "";

                var result = await master.pHOrpModuleCalibORP(ORP);
                if (result != null)
                {
                    if (result[0] == 0)
                    {
                        await Task.Delay(200);
                        var values = await master.MeasurepHOrpModule();
                        if (values == null)
                        {
                            CalFailMsg = Resources.Resources.pHORPReadingViewModel_MeasureFailed;
                            isSucceed = false;
                        }
                        else if (values[0] == 0) //success
                        {
                            ushort code = values[1];
                            float temperature = ModbusUtility.GetSingle(values[3], values[2]);
                            if (code == 0x06)
                            {
                                CalFailMsg = Resources.Resources.pHORPReadingViewModel_TempOverRange + string.Format(Resources.Resources.pHORPReadingViewModel_TempRes, temperature);
                                isSucceed = false;
                            }
                            else if (code == 0x08)
                            {
                                CalFailMsg = Resources.Resources.pHORPReadingViewModel_TempNAN + string.Format(Resources.Resources.pHORPReadingViewModel_TempRes, temperature);
                                isSucceed = false;
                            }
                        }
                        else
                        {
                            CalFailMsg = Resources.Resources.pHORPReadingViewModel_MeasureFailed;
                            isSucceed = false;
                        }
                    }
                    else
                    {
                        var voltage = ModbusUtility.GetSingle(result[2], result[1]);
                        if (result[0] == 0x01)
                        {
                            CalFailMsg = Resources.Resources.pHORPReadingViewModel_SolutionTooHigh + string.Format(Resources.Resources.pHORPReadingViewModel_OrpVot, voltage);
                            isSucceed = false;
                        }
                        else if (result[0] == 0x02)
                        {
                            CalFailMsg = Resources.Resources.pHORPReadingViewModel_SolutionTooLow + string.Format(Resources.Resources.pHORPReadingViewModel_OrpVot, voltage);
                            isSucceed = false;
                        }

                    }

                }
                else
                {
                    // On a null reply the failure message repeats the text the user entered.
                    CalFailMsg = string.Format(Resources.Resources.pHORPReadingViewModel_CalibORPFailed, calibrate.Text);
                    isSucceed = false;
                }
                await dialogs.AlertAsync(isSucceed ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : CalFailMsg, isSucceed ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }
        }

        /// <summary>
        /// Works as a start/stop toggle. While measuring, it only clears Running, which ends the
        /// loop at its next check. Otherwise it resets the display and starts MeasurepH without
        /// awaiting it, so the command completes at once while polling goes on.
        /// </summary>
        public async Task MeasureTask()
        {
            if (Running)
            {
                this.Message = CoreTranslateHelper.GetString("G_MeasureStopped");
                Running = false;

                return;
            }

            var master = this.ModbusRtuMaster as pH_ORP_ModbusBleMaster;
            Locked = false;

            // With no pH/ORP master, nothing starts and the current readings stay on screen, since
            // ResetState is not called.
            if (master != null)
            {
                ResetState();
                _ = MeasurepH();

            }
        }

        /// <summary>
        /// Polls the module about every two seconds while Running is true, refreshing the
        /// temperature, pH and ORP text on each pass. A null reply or a nonzero status clears
        /// Running and ends the loop; only the nonzero status also sets a failure message.
        /// </summary>
        public async Task MeasurepH()
        {
            var master = this.ModbusRtuMaster as pH_ORP_ModbusBleMaster;
            Locked = false;
            this.Message = "";

            if (master != null)
            {
                Running = true;
                ButtonText = CoreTranslateHelper.GetString("G_StopMeasure");

                while (Running)
                {
                    var values = await master.MeasurepHOrpModule();

                    if (values == null)
                    {
                        Running = false;
                        return;
                    }
                    // On success the reply is decoded as: code in register 1, temperature in °C
                    // from 4–5, pH electrode voltage from 6–7, pH from 8–9 and ORP from 12–13.
                    if (values[0] == 0) //success
                    {
                        ushort code = values[1];
                        // Codes 0x06 and 0x08 only set a warning message; the readings are still
                        // shown and polling carries on.
                        if (code == 0x06)
                        {
                            this.Message = CoreTranslateHelper.GetString("G_MeasureTemperatureOver");
                        }
                        else if (code == 0x08)
                        {
                            this.Message = CoreTranslateHelper.GetString("G_MeasureTemperatureNaN");
                        }
                        var voltageInt = ModbusUtility.GetSingle(values[3], values[2]);
                        var temperature = ModbusUtility.GetSingle(values[5], values[4]);
                        TempCReading = temperature.ToString("F1") + "℃";
                        // voltageInt is reused as scratch here to hold the Fahrenheit value
                        // returned by Metrics.C2F before it is formatted.
                        voltageInt = (float)Metrics.C2F(temperature);
                        TempFReading = voltageInt.ToString("F1") + "℉";
                        voltageInt = ModbusUtility.GetSingle(values[7], values[6]);
                        var pH = ModbusUtility.GetSingle(values[9], values[8]);
                        // F2 shows two decimals, so a pH of 7.0123 is displayed as 7.01.
                        pHReading = pH.ToString("F2");
                        // The pH electrode voltage from every poll is fed into the stability
                        // window, which updates its settled count each time.
                        Locked = pH_StorepHVoltage(voltageInt);
                        voltageInt = ModbusUtility.GetSingle(values[11], values[10]);
                        var ORP = ModbusUtility.GetSingle(values[13], values[12]);
                        ORPReading = ORP.ToString("F1");
                        Locked = false;
                        if (Locked)
                        {
                            TextBackgroundColor = "Blue";
                            TextForegroundColor = "White";
                            this.Message = CoreTranslateHelper.GetString("G_MeasureSuccessed");
                            return;
                        }

                        // The delay paces the polls; a stop request made during it takes effect
                        // when the while condition is next checked.
                        await Task.Delay(2000);
                    }
                    else
                    {
                        this.Running = false;
                        this.Message = CoreTranslateHelper.GetString("G_MeasurepHOrpFailed");
                        return;
                    }
                }

            }
            // Reached when the loop ends because Running was cleared, or when there is no master;
            // in both cases measuring finishes in the stopped state.
            this.Running = false;

        }

        public override async Task StartTab()
        {
            await base.StartTab();
        }

        /// <summary>
        /// Readings pushed through the base probe class replace pHReading with the value's default
        /// ToString text, not the F2 format used by the polling loop.
        /// </summary>
        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            pHReading = reading.Reading.ToString();
        }

        public override OxyPlot.PlotModel CreateChartModel()
        {
            return null;
        }

    }
}
