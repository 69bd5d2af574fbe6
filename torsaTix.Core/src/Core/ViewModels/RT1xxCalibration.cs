/*
 * Drives a probe calibration screen: bindable state for the selected condition, the selectable
 * condition list, button flags and range strings, and an OxyPlot chart that shows the selected
 * condition's series. The command handlers pause device reading, ask the user through
 * IUserDialogs, read or write device registers through ModbusRtuMaster, show the result, then wait
 * 4000 ms and resume reading. CaliCondition is the shared switch that the calibration, range and
 * chart code compare with fixed strings. Adding a custom fluid fits user-entered pairs, writes
 * coefficients, name and range, then appends and selects the fluid; two product IDs get a shorter
 * list and tighter limits.
 */
using System;
using Acr.UserDialogs;
using MvvmCross;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using torsaTix.Model;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MvvmCross.Commands;
using System.Collections.ObjectModel;
using torsaTix.Modbus;
using Xamarin.Forms;

namespace torsaTix.Core.ViewModels
{
    using MvvmCross;
    using System;
    using MvvmCross.ViewModels;
    using MvvmCross.Commands;
    using Acr.UserDialogs;
    using System.Windows.Input;
    using global::Modbus.Utility;
    using Xamarin.Forms;
    using OxyPlot;
    using OxyPlot.Series;
    using OxyPlot.Axes;
    using System.Text.RegularExpressions;

    /// <summary>
    /// RT1xx calibration view model built on ProbeCalibration. Preserve with AllMembers keeps every
    /// member through the Xamarin linker, which matters here because bindings reach the properties
    /// and commands only by name.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RT1xxCalibration : ProbeCalibration
    {
        /// <summary>
        /// Name of the custom fluid chosen in AddCustomFluidAsync, and the last entry it appends to
        /// CalibrationConditions. It stays null until that method runs, so while it is null the
        /// branches that compare CaliCondition with it cannot match a non-null selection.
        /// </summary>
        private string CUSTOM;
        /// <summary>
        /// Set to true once AddCustomFluidAsync has finished its register writes.
        /// </summary>
        private bool Customeexist;
        /// <summary>
        /// Kept from construction. Its ProductId selects the two-entry condition list, the ±10
        /// calibration limit and the alternate range limits and texts, and its FwVersion is parsed
        /// by GetVersionAsync.
        /// </summary>
        private DevicePageParameter deviceparameter;

        /// <summary>
        /// Items for the condition picker. Equals on two arrays compares references, so each
        /// freshly built array passes the guard and notifies even when its entries are unchanged;
        /// the change is raised through both the expression overload and the name overload.
        /// </summary>
        public string[] CalibrationConditions
        {
            get => _CalibrationConditions;
            set
            {
                if (Equals(CalibrationConditions, value))
                {
                    return;
                }

                _CalibrationConditions = value;
                RaisePropertyChanged(() => CalibrationConditions);
                RaisePropertyChanged(nameof(CalibrationConditions));
            }
        }

        /// <summary>
        /// Selected condition. The handlers read it again after each await, so changing it while
        /// one of their dialogs is open changes which branch the rest of that handler takes.
        /// Ordinal comparison means a difference only in case still counts as a change.
        /// </summary>
        public string CaliCondition
        {
            get => _caliCondition;
            set
            {
                if (string.Equals(_caliCondition, value, StringComparison.Ordinal))
                {
                    return;
                }

                _caliCondition = value;

                RaisePropertyChanged(nameof(CaliCondition));
                RaisePropertyChanged(() => CaliCondition);
            }
        }

        /// <summary>
        /// Set to true after a custom fluid is written; private, so only this class assigns it.
        /// </summary>
        private bool IsCustomChange
        {
            get => isCustomChange;
            set
            {
                if (isCustomChange == value) return;
                isCustomChange = value;
                RaisePropertyChanged(nameof(IsCustomChange));
            }
        }

        public string NdValueReadingStr
        {
            get => ndValueReadingStr;
            set
            {
                if (string.Equals(ndValueReadingStr, value, StringComparison.Ordinal))
                {
                    return;
                }

                ndValueReadingStr = value;
                RaisePropertyChanged(nameof(NdValueReadingStr));
            }
        }

        /// <summary>
        /// Unit label visibility as text ("Visible" or "Hidden"); CreateChartModel sets it per
        /// condition, and DroidUnitVisible carries the same choice as a bool.
        /// </summary>
        public string UnitVisible
        {
            get => unitVisible;
            set
            {
                if (string.Equals(unitVisible, value, StringComparison.Ordinal)) return;
                unitVisible = value;
                RaisePropertyChanged(nameof(UnitVisible));
            }
        }

        /// <summary>
        /// Range control visibility as text. It starts as "Hidden", GetVersionAsync sets it from
        /// the firmware number, and CreateChartModel reads it to decide whether GEO calibration is
        /// enabled.
        /// </summary>
        public string SetRangeVisible
        {
            get => setRangeVisible;
            set
            {
                if (string.Equals(setRangeVisible, value, StringComparison.Ordinal)) return;
                setRangeVisible = value;
                RaisePropertyChanged(nameof(SetRangeVisible));
            }
        }

        public bool DroidUnitVisible
        {
            get => droidUnitVisible;
            set
            {
                if (droidUnitVisible == value) return;
                droidUnitVisible = value;
                RaisePropertyChanged(nameof(DroidUnitVisible));
            }
        }

        public string TemperatureReadingStr
        {
            get => temperatureReadingStr;
            set
            {
                if (string.Equals(temperatureReadingStr, value, StringComparison.Ordinal))
                {
                    return;
                }

                temperatureReadingStr = value;
                RaisePropertyChanged(nameof(TemperatureReadingStr));
            }
        }

        /// <summary>
        /// Enables bias calibration. It starts false and is turned on by CreateChartModel for the
        /// conditions that allow calibration; BiasCalibrationAsync turns it off while its write
        /// runs.
        /// </summary>
        public bool BtnCalibrationState
        {
            get => btnCalibrationState;
            set
            {
                if (btnCalibrationState == value) return;
                btnCalibrationState = value;
                RaisePropertyChanged(nameof(BtnCalibrationState));
            }
        }

        public bool BtnSetRangeState
        {
            get => btnSetRangeState;
            set
            {
                if (btnSetRangeState == value) return;
                btnSetRangeState = value;
                RaisePropertyChanged(nameof(BtnSetRangeState));
            }
        }

        public bool BtnRestoreFactoryState
        {
            get => btnRestoreFactoryState;
            set
            {
                if (btnRestoreFactoryState == value) return;
                btnRestoreFactoryState = value;
                RaisePropertyChanged(nameof(BtnRestoreFactoryState));
            }
        }

        public bool BtnAirCalibrationState
        {
            get => btnAirCalibrationState;
            set
            {
                if (btnAirCalibrationState == value) return;
                btnAirCalibrationState = value;
                RaisePropertyChanged(nameof(BtnAirCalibrationState));
            }
        }

        public bool BtnAddCustomFluidState
        {
            get => btnAddCustomFluidState;
            set
            {
                if (btnAddCustomFluidState == value) return;
                btnAddCustomFluidState = value;
                RaisePropertyChanged(nameof(BtnAddCustomFluidState));
            }
        }

        public string CustomFluidStr
        {
            get => customFluidStr;
            set
            {
                if (string.Equals(customFluidStr, value, StringComparison.Ordinal)) return;
                customFluidStr = value;
                RaisePropertyChanged(nameof(CustomFluidStr));
            }
        }

        public string ConcentrationReadingStr
        {
            get => concentrationReadingStr;
            set
            {
                if (string.Equals(concentrationReadingStr, value, StringComparison.Ordinal)) return;
                concentrationReadingStr = value;
                RaisePropertyChanged(nameof(ConcentrationReadingStr));
            }
        }

        /// <summary>
        /// The protected setter means only this class and its subclasses can replace the list.
        /// </summary>
        public string[] DiagnosisConditions
        {
            get => _DiagnosisConditions;
            protected set
            {
                if (Equals(DiagnosisConditions, value))
                {
                    return;
                }

                _DiagnosisConditions = value;
                RaisePropertyChanged(nameof(DiagnosisConditions));
            }
        }

        public string NdValueUnit
        {
            get => _ndValueUnit;
            set
            {
                if (string.Equals(_ndValueUnit, value, StringComparison.Ordinal))
                {
                    return;
                }

                _ndValueUnit = value;
                RaisePropertyChanged(nameof(NdValueUnit));
            }
        }


        /// <summary>
        /// Display names from resources. They fill CalibrationConditions and the chart axis titles,
        /// while the handlers compare CaliCondition with literal strings such as "MPG", so a picker
        /// entry selects a handler branch only when its resource text equals that literal.
        /// </summary>
        private string MPG = Core.Resources.Resources.G_Mpg;
        private string MEG = Core.Resources.Resources.G_Meg;
        private string ALV = Core.Resources.Resources.G_Alv;
        private string BRIX = Core.Resources.Resources.G_Brix;
        private string Nd = Core.Resources.Resources.G_Refractometer;
        private string AlvPlus = Core.Resources.Resources.G_AlvPlus;
        private string GEO = Core.Resources.Resources.G_GEO;

        /// <summary>
        /// The two listed product IDs get only nD and Brix; every other product gets all seven
        /// built-in conditions, and the selection starts at Nd. Example: product 1_0013 gives { Nd,
        /// BRIX }, product 5 gives the seven-entry list.
        /// </summary>
        public RT1xxCalibration(RT1xxModbusBleMaster ble, DevicePageParameter param) : base(ble, param)
        {
            deviceparameter = param;
            // The single | evaluates both comparisons but yields the same result as ||.
            if ((int)param.ProductId == 1_0000_0013 | (int)param.ProductId == 1_0013)
            {
                CalibrationConditions = new string[]
                {
                    Nd, BRIX
                };
            }
            else
            {
                CalibrationConditions = new string[]
                {
                    Nd, MEG, MPG, BRIX, ALV, AlvPlus, GEO
                };
            }
                
            CaliCondition = Nd;
        }

        /// <summary>
        /// Typed view of the base master. Casting null yields null, so the null checks in the
        /// handlers still detect a missing master; a master of another type makes this cast throw
        /// InvalidCastException.
        /// </summary>
        public RT1xxModbusBleMaster ModbusRtuMaster => (RT1xxModbusBleMaster) base.ModbusRtuMaster;

        /// <summary>
        /// 按鈕是否可以使用
        /// </summary>
        /// <param name="enable">可使用bool</param>
        public void IsEnableButton(bool enable)
        {
            // Sets all five command button flags to one value; AddCustomFluidAsync turns them off
            // and on around each of its device reads so the buttons stay disabled while a read is
            // pending.
            BtnCalibrationState = enable;
            BtnSetRangeState = enable;
            BtnRestoreFactoryState = enable;
            BtnAirCalibrationState = enable;
            BtnAddCustomFluidState = enable;
        }

        #region variable

        private string _caliCondition;
        private string[] _CalibrationConditions;

        private bool isCustomChange;
        private string ndValueReadingStr;
        private string unitVisible;
        /// <summary>
        /// Starts hidden until GetVersionAsync reports firmware newer than 98.
        /// </summary>
        private string setRangeVisible = "Hidden";
        private bool droidUnitVisible;
        private string temperatureReadingStr;


        /// <summary>
        /// Calibration starts disabled while the other four buttons start enabled; CreateChartModel
        /// decides when calibration turns on.
        /// </summary>
        private bool btnCalibrationState;
        private bool btnSetRangeState = true;
        private bool btnRestoreFactoryState = true;
        private bool btnAirCalibrationState = true;
        private bool btnAddCustomFluidState = true;

        /// <summary>
        /// Label switches to "Modify Custom Fluid" after a fluid is added; restoring factory
        /// settings puts this text back.
        /// </summary>
        private string customFluidStr = "Add Custom Fluid";

        private string concentrationReadingStr;

        private string[] _DiagnosisConditions;
        private string _ndValueUnit;


        #endregion  variable

        #region command

        /// <summary>
        /// Each getter builds a new MvxCommand on every read. The handlers are async void, so
        /// Execute returns at their first await and nothing can await their completion.
        /// </summary>
        public ICommand BiasCalibrationCommand => new MvxCommand(BiasCalibrationAsync);
        public ICommand SettingParameterCommand => new MvxCommand(SettingParameterAsync);
        public ICommand AirCalibrationCommand => new MvxCommand(AirCalibrationAsync);
        public ICommand RestoreFactorySettingsCommand => new MvxCommand(RestoreFactorySettingsAsync);
        public ICommand AddCustomFluidCommand => new MvxCommand(AddCustomFluidAsync);
        public ICommand Span20mACommand => new MvxCommand(DoSpan20mAAsync);
        #endregion command

        #region function

        /// <summary>
        /// Builds the calibration value prompt. The message is chosen by separate if blocks rather
        /// than else-if, so a later match overwrites an earlier one and an unmatched condition
        /// leaves it empty. The OnTextChanged validator enables OK only for a number that
        /// IsCalibrationValid accepts, and never for nD.
        /// </summary>
        protected override PromptConfig GetPromptConfig(string param)
        {
            var message = "";
            // nD gets a fixed English message here, and the validator below always rejects its
            // input, so an nD prompt can only be cancelled.
            if (this.CaliCondition == "nD")
            {
                message = "The nD is not be allowed to Calibration";
            }
            

            if (this.CaliCondition == "MPG")
            {
                message = Core.Resources.Resources.RT1xx_Calibration_Dialog_MpgCalibrationText;
            }

            if (this.CaliCondition == "MEG")
            {
                message = Core.Resources.Resources.RT1xx_Calibration_Dialog_MegCalibrationText;
            }
            // Brix picks the RT5x text for the two product IDs and the RT1xx text for every other
            // product.
            if (this.CaliCondition == "Brix")
            {
                if ((int)deviceparameter.ProductId == 1_0000_0013 | (int)deviceparameter.ProductId == 1_0013)
                {
                    message = Core.Resources.Resources.RT5x_Calibration_Dialog_BrixCalibrationText;
                }
                else
                {
                    message = Core.Resources.Resources.RT1xx_Calibration_Dialog_BrixCalibrationText;
                }
            }

            if (this.CaliCondition == "ALV")
            {
                message = Core.Resources.Resources.RT1xx_Calibration_Dialog_AlvCalibrationText;
            }

            if (this.CaliCondition == "ALV PLUS")
            {
                message = Core.Resources.Resources.RT1xx_Calibration_Dialog_AlvPlusCalibrationText;
            }

            if (this.CaliCondition == "GEO")
            {
                message = Core.Resources.Resources.RT1xx_Calibration_Dialog_GeoCalibrationText;
            }

            // Only matches once CUSTOM holds a name; the name is inserted into the resource format
            // string through its placeholder.
            if (this.CaliCondition == CUSTOM)
            {

                message = String.Format(Core.Resources.Resources.RT1xx_Calibration_Dialog_CutomCalibrationText, CUSTOM);
            }

            var title = Core.Resources.Resources.G_SetCalibrationValue;

            return new PromptConfig
            {
                IsCancellable = true,
                OkText = Core.Resources.Resources.G_OK,
                InputType = InputType.Name,
                Title = title,
                Message = message,
                OnTextChanged = arg =>
                {
                    // Validation trace: "5" parses and passes the ±10 limit; "50" passes only for
                    // products other than the two IDs; "abc" fails TryParse; a null value is
                    // always invalid.
                    if (arg.Value != null)
                    {
                        try
                        {
                            // Single.TryParse uses the current culture, so the decimal separator
                            // accepted here follows the device locale; BiasCalibrationAsync parses
                            // the final text the same way.
                            if (Single.TryParse(arg.Value, out var outresult))
                            {
                                arg.IsValid = IsCalibrationValid(outresult, param);

                                if (this.CaliCondition == "nD")
                                {
                                    arg.IsValid = false;
                                }

                            }
                            else
                            {
                                arg.IsValid = false;
                            }
                        }
                        catch (FormatException e)
                        {
                            arg.IsValid = false;
                        }
                    }
                    else
                    {
                        arg.IsValid = false;
                    }
                },
            };
        }

        /// <summary>
        /// Accepts -100 to 100 inclusive for products other than the two IDs and -10 to 10 for
        /// every product. Trace: 50 on another product passes the first test; 50 on a listed
        /// product fails both tests; -10 passes the second test on any product.
        /// </summary>
        public bool IsCalibrationValid(float data, string param)
        {
            if (data <= 100.0 && data >= -100.0 && (int)deviceparameter.ProductId != 1_0000_0013 && (int)deviceparameter.ProductId != 1_0013)
            {
                return true;
            }
            else if (data <= 10.0 && data >= -10.0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs one bias calibration for the selected condition: pause reading, prompt for the
        /// sample value, send it through that condition's calibration call, alert the result, then
        /// re-enable the button, wait 4000 ms and resume reading. A cancelled prompt skips straight
        /// to the re-enable step.
        /// </summary>
        public async void BiasCalibrationAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var result = await dialogs.PromptAsync(GetPromptConfig(""));
            if (result.Ok)
            {
                // The nD prompt validator already keeps OK disabled, so this exit only matters if
                // the selection changed while the prompt was open.
                if (this.CaliCondition == "nD")
                {
                    ToggleDeviceValueReading(true);
                    return;
                }

                // Parses the accepted text again because the prompt result only carries the
                // string.
                if (!Single.TryParse(result.Text, out var sample))
                {
                    ToggleDeviceValueReading(true);
                    return;
                }

                // None stays as the result when no condition branch matches, and the alert then
                // shows None.ToText().
                var state = RT1xxCalResult.None;

                using (var loading = dialogs.Loading(
                    Core.Resources.Resources.RT100SetConcentration_Dialog_SetLoadingText,
                    null, null, true, MaskType.None))
                {
                    try
                    {
                        BtnCalibrationState = false;
                        UserDialogs.Instance.ShowLoading();
                        var probeModbusRtuMaster = ModbusRtuMaster;
                        if (probeModbusRtuMaster != null)
                        {
                            // Independent ifs compared by literal text, each overwriting state
                            // with its awaited result; only one runs as long as CUSTOM differs
                            // from the built-in names.
                            if (CaliCondition == "MPG")
                                state = await probeModbusRtuMaster.MpgCalibration(sample);
                            if (CaliCondition == "MEG")
                                state = await probeModbusRtuMaster.MegCalibration(sample);
                            if (CaliCondition == "Brix")
                                state = await probeModbusRtuMaster.BrixCalibration(sample);
                            if (CaliCondition == "ALV")
                                state = await probeModbusRtuMaster.AlvCalibration(sample);
                            if (CaliCondition == "ALV PLUS")
                                state = await probeModbusRtuMaster.AlvPlusCalibration(sample);
                            if (CaliCondition == "GEO")
                                state = await probeModbusRtuMaster.GeoCalibration(sample);
                            if (CaliCondition == CUSTOM)
                                state = await probeModbusRtuMaster.CustomCalibration(sample);
                        }
                        else
                        {
                            // This return re-enables the calibration button and resumes reading
                            // before leaving the method.
                            state = RT1xxCalResult.ParameterError;
                            UserDialogs.Instance.HideLoading();
                            BtnCalibrationState = true;
                            ToggleDeviceValueReading(true);
                            return;
                        }

                        UserDialogs.Instance.HideLoading();
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        state = RT1xxCalResult.ParameterError;
                    }
                }

                // Success shows the shared success text; any other result, including None, shows
                // its own ToText() description.
                await dialogs.AlertAsync(
                    state == RT1xxCalResult.Success ? Core.Resources.Resources.RT100SetCalibration_Success : state.ToText()
                    );
            }
            // Runs after both OK and cancel. The calibration button comes back before the 4000 ms
            // wait, while value reading resumes only after it.
            BtnCalibrationState = true;

            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// The Min/Max strings below hold device range values with two decimals.
        /// SettingParameterAsync fills each pair from four registers: the float from the first two
        /// registers is the 4 mA value, the float from the last two is the 20 mA value.
        /// </summary>
        private string alvMax;

        public string AlvMax
        {
            get => alvMax;
            set
            {
                if (string.Equals(alvMax, value, StringComparison.Ordinal)) return;
                alvMax = value;
                RaisePropertyChanged(nameof(AlvMax));
            }
        }

        private string alvMin;

        public string AlvMin
        {
            get => alvMin;
            set
            {
                if (string.Equals(alvMin, value, StringComparison.Ordinal)) return;
                alvMin = value;
                RaisePropertyChanged(nameof(AlvMin));
            }
        }

        private string alvPlusMax;

        public string AlvPlusMax
        {
            get => alvPlusMax;
            set
            {
                if (string.Equals(alvPlusMax, value, StringComparison.Ordinal)) return;
                alvPlusMax = value;
                RaisePropertyChanged(nameof(AlvPlusMax));
            }
        }

        private string alvPlusMin;

        public string AlvPlusMin
        {
            get => alvPlusMin;
            set
            {
                if (string.Equals(alvPlusMin, value, StringComparison.Ordinal)) return;
                alvPlusMin = value;
                RaisePropertyChanged(nameof(AlvPlusMin));
            }
        }

        private string brixMax;

        public string BrixMax
        {
            get => brixMax;
            set
            {
                if (string.Equals(brixMax, value, StringComparison.Ordinal)) return;
                brixMax = value;
                RaisePropertyChanged(nameof(BrixMax));
            }
        }

        private string brixMin;

        public string BrixMin
        {
            get => brixMin;
            set
            {
                if (string.Equals(brixMin, value, StringComparison.Ordinal)) return;
                brixMin = value;
                RaisePropertyChanged(nameof(BrixMin));
            }
        }

        private string megMax;

        public string MegMax
        {
            get => megMax;
            set
            {
                if (string.Equals(megMax, value, StringComparison.Ordinal)) return;
                megMax = value;
                RaisePropertyChanged(nameof(MegMax));
            }
        }

        private string megMin;

        public string MegMin
        {
            get => megMin;
            set
            {
                if (string.Equals(megMin, value, StringComparison.Ordinal)) return;
                megMin = value;
                RaisePropertyChanged(nameof(MegMin));
            }
        }

        private string mpgMax;

        public string MpgMax
        {
            get => mpgMax;
            set
            {
                if (string.Equals(mpgMax, value, StringComparison.Ordinal)) return;
                mpgMax = value;
                RaisePropertyChanged(nameof(MpgMax));
            }
        }

        private string mpgMin;

        public string MpgMin
        {
            get => mpgMin;
            set
            {
                if (string.Equals(mpgMin, value, StringComparison.Ordinal)) return;
                mpgMin = value;
                RaisePropertyChanged(nameof(MpgMin));
            }
        }

        /// <summary>
        /// nD keeps only a 20 mA value; its 4 mA point is fixed and shown as text.
        /// </summary>
        private string ndMax;

        public string nDMax
        {
            get => ndMax;
            set
            {
                if (string.Equals(this.ndMax, value, StringComparison.Ordinal)) return;
                ndMax = value;
                RaisePropertyChanged(nameof(nDMax));
            }
        }

        private string geoMax;

        public string GeoMax
        {
            get => geoMax;
            set
            {
                if (string.Equals(geoMax, value, StringComparison.Ordinal)) return;
                geoMax = value;
                RaisePropertyChanged(nameof(GeoMax));
            }
        }

        private string geoMin;

        public string GeoMin
        {
            get => geoMin;
            set
            {
                if (string.Equals(geoMin, value, StringComparison.Ordinal)) return;
                geoMin = value;
                RaisePropertyChanged(nameof(GeoMin));
            }
        }


        /// <summary>
        /// Sets the 4-20 mA range for the selected condition. It reads the current range, shows one
        /// of three dialogs by platform and condition, checks the entries, orders them so the
        /// smaller becomes the 4 mA value, rounds to two decimals and writes floats. Every
        /// condition but nD writes 4 mA at its block's base register and 20 mA two registers
        /// higher; nD writes one 20 mA value at 43042.
        /// </summary>
        public async void SettingParameterAsync()
        {
            ToggleDeviceValueReading(false);
            BtnSetRangeState = false;
            // Defaults for the prompt text; they stay in use when CaliCondition matches none of
            // the branches below, and the dialog then still appears with these values.
            var integration4mA = Core.Resources.Resources.RT100SettingAlvRange;
            var integration20mA = "100";
            var integration4mAMecFpga = "0";
            var mecFpgaVisibility = "Visble";
            var mecFpgaValue = "";

            if (this.CaliCondition == "ALV")
            {
                // Four registers hold two floats. GetSingle takes the high word first, so ret[1]
                // is the high half and ret[0] the low half: the low word sits at the lower
                // address. Example: reading at 52012 gives [r0, r1, r2, r3]; AlvMin comes from
                // (r1, r0) and AlvMax from (r3, r2).
                var ret = await ModbusRtuMaster.ReadMultipleRegisters(52012, 4);
                AlvMin = ModbusUtility.GetSingle(ret[1], ret[0]).ToString("F2");
                AlvMax = ModbusUtility.GetSingle(ret[3], ret[2]).ToString("F2");
                integration4mA = Core.Resources.Resources.RT100SettingAlvRange;
                integration20mA = AlvMax;
                integration4mAMecFpga = AlvMin;
                mecFpgaVisibility = "Visble";
                mecFpgaValue = "4mA";
                // The range button comes back on as soon as the read succeeds, before any dialog
                // is shown.
                BtnSetRangeState = true;
            }
            else if (this.CaliCondition == "ALV PLUS")
            {
                var ret = await ModbusRtuMaster.ReadMultipleRegisters(52016, 4);
                AlvPlusMin = ModbusUtility.GetSingle(ret[1], ret[0]).ToString("F2");
                AlvPlusMax = ModbusUtility.GetSingle(ret[3], ret[2]).ToString("F2");
                integration4mA = Core.Resources.Resources.RT100SettingAlvPlusRange;
                integration20mA = AlvPlusMax;
                integration4mAMecFpga = AlvPlusMin;
                mecFpgaVisibility = "Visble";
                mecFpgaValue = "4mA";
                BtnSetRangeState = true;
            }
            else if (this.CaliCondition == "Brix")
            {
                // Brix reads the block at 52000; the two product IDs get the RT50 range text and
                // other products the RT100 text.
                var ret = await ModbusRtuMaster.ReadMultipleRegisters(52000, 4);
                BrixMin = ModbusUtility.GetSingle(ret[1], ret[0]).ToString("F2");
                BrixMax = ModbusUtility.GetSingle(ret[3], ret[2]).ToString("F2");
                if ((int)deviceparameter.ProductId == 1_0000_0013|| (int)deviceparameter.ProductId == 1_0013)
                {
                    integration4mA = Core.Resources.Resources.RT50SettingBrixRange;
                }
                else
                {
                    integration4mA = Core.Resources.Resources.RT100SettingBrixRange;
                }
                integration20mA = BrixMax;
                integration4mAMecFpga = BrixMin;
                mecFpgaVisibility = "Visble";
                mecFpgaValue = "4mA";
                BtnSetRangeState = true;
            }
            else if (this.CaliCondition == "MEG")
            {
                var ret = await ModbusRtuMaster.ReadMultipleRegisters(52004, 4);
                MegMin = ModbusUtility.GetSingle(ret[1], ret[0]).ToString("F2");
                MegMax = ModbusUtility.GetSingle(ret[3], ret[2]).ToString("F2");
                integration4mA = Core.Resources.Resources.RT100SettingMegRange;
                integration20mA = MegMax;
                integration4mAMecFpga = MegMin;
                mecFpgaVisibility = "Visble";
                mecFpgaValue = "4mA";
                BtnSetRangeState = true;
            }
            else if (this.CaliCondition == "MPG")
            {
                var ret = await ModbusRtuMaster.ReadMultipleRegisters(52008, 4);
                MpgMin = ModbusUtility.GetSingle(ret[1], ret[0]).ToString("F2");
                MpgMax = ModbusUtility.GetSingle(ret[3], ret[2]).ToString("F2");
                integration4mA = Core.Resources.Resources.RT100SettingMpgRange;
                integration20mA = MpgMax;
                integration4mAMecFpga = MpgMin;
                mecFpgaVisibility = "Visble";
                mecFpgaValue = "4mA";
                BtnSetRangeState = true;
            }
            else if (this.CaliCondition == "nD")
            {
                // nD reads a single float (two registers) at 43042 and has no editable 4 mA field,
                // so mecFpgaVisibility becomes "Hidden" and the 4 mA label is fixed text.
                var ret = await ModbusRtuMaster.ReadMultipleRegisters(43042, 2);
                nDMax = ModbusUtility.GetSingle(ret[1], ret[0]).ToString("F2");
                if ((int)deviceparameter.ProductId == 1_0000_0013|| (int)deviceparameter.ProductId == 1_0013)
                {
                    integration4mA = Core.Resources.Resources.RT50SettingnDRange;
                }
                else
                {
                    integration4mA = Core.Resources.Resources.RT100SettingnDRange;
                }
                integration20mA = nDMax;
                mecFpgaVisibility = "Hidden";
                mecFpgaValue = "4mA:           1.30";
                BtnSetRangeState = true;
            }
            else if (this.CaliCondition == "GEO")
            {
                var ret = await ModbusRtuMaster.ReadMultipleRegisters(52020, 4);
                GeoMin = ModbusUtility.GetSingle(ret[1], ret[0]).ToString("F2");
                GeoMax = ModbusUtility.GetSingle(ret[3], ret[2]).ToString("F2");
                integration4mA = Core.Resources.Resources.RT100SettingGeoRange;
                integration20mA = GeoMax;
                integration4mAMecFpga = GeoMin;
                mecFpgaVisibility = "Visble";
                mecFpgaValue = "4mA";
                BtnSetRangeState = true;
            }
            else if (this.CaliCondition == CUSTOM)
            {
                ToggleDeviceValueReading(true);
                BtnSetRangeState = true;
                return;
            }

            var dialogs = Mvx.Resolve<IUserDialogs>();
            // Any exception from Device.RuntimePlatform leaves runtimePlatform null, which sends
            // the flow to the last LoginAsync branch, the one used for platforms other than
            // Android and iOS.
            string runtimePlatform = null;
            try
            {
                runtimePlatform = Device.RuntimePlatform;
            }
            catch (Exception)
            {
            }

            // On iOS, nD uses a single-field prompt because only the 20 mA value can change.
            // MaxLength 4 fits entries such as "1.45".
            if (runtimePlatform == "iOS" && this.CaliCondition == "nD")
            {
                if ((int)deviceparameter.ProductId == 1_0000_0013 || (int)deviceparameter.ProductId == 1_0013)
                {
                    integration4mAMecFpga = Core.Resources.Resources.RT50SettingnDRange_ios;
                }
                else
                {
                    integration4mAMecFpga = Core.Resources.Resources.RT100SettingnDRange_ios;
                }
                var result = await dialogs.PromptAsync(new PromptConfig
                {
                    OkText = Core.Resources.Resources.G_OK,
                    Title = "Setting 4-20mA Range",
                    Placeholder = $"20mA:{integration20mA}",
                    CancelText = Core.Resources.Resources.G_Cancel,
                    Message = integration4mAMecFpga,
                    MaxLength = 4
                });

                if (result.Ok)
                {
                    // An unparseable entry shows the product-specific nD failure text, then
                    // restores reading and the range button.
                    if (!float.TryParse(result.Text, out var integrationValue))
                    {
                        if (this.CaliCondition == "nD")
                        {
                            if ((int)deviceparameter.ProductId == 1_0000_0013 || (int)deviceparameter.ProductId == 1_0013)
                            {
                                await dialogs.AlertAsync(Core.Resources.Resources.RT50SettingnD_failed);
                            }
                            else
                            {
                                await dialogs.AlertAsync(Core.Resources.Resources.RT100SettingnD_failed);
                            }
                        }
                        else
                        {
                            await dialogs.AlertAsync(Core.Resources.Resources.RT100SettingParameter_failed);
                        }

                        ToggleDeviceValueReading(true);
                        BtnSetRangeState = true;
                        return;
                    }
                    // The 4 mA side is fixed at 0 on this path. A negative entry is swapped into
                    // MecFpgaValue and integrationValue becomes 0, which then fails the nD check
                    // below. Example: -1 ends as 20 mA 0 and 4 mA -1.
                    float MecFpgaValue = 0.00f;
                    if (integrationValue < MecFpgaValue)
                    {
                        var temp = integrationValue;
                        integrationValue = MecFpgaValue;
                        MecFpgaValue = temp;
                    }

                    // Rounding happens before validation on this path; the two-field path below
                    // rounds after validation.
                    MecFpgaValue = (float)Math.Round(MecFpgaValue, 2);

                    integrationValue = (float)Math.Round(integrationValue, 2);

                    if (this.CaliCondition == "nD" )
                    {
                        // The accepted 20 mA value is above 1.3 up to 1.4 for the two product IDs
                        // and above 1.3 up to 1.51 for other products. Example: 1.45 passes for
                        // other products and fails for the listed ones; 1.30 fails for both.
                        if ((int)deviceparameter.ProductId == 1_0000_0013 || (int)deviceparameter.ProductId == 1_0013)
                        {
                            if (integrationValue > 1.4 || integrationValue <= 1.3)
                            {
                                await dialogs.AlertAsync(Core.Resources.Resources.RT50SettingnD_failed);
                                ToggleDeviceValueReading(true);
                                return;
                            }
                        }
                        else
                        {
                            if (integrationValue > 1.51 || integrationValue <= 1.3)
                            {
                                await dialogs.AlertAsync(Core.Resources.Resources.RT100SettingnD_failed);
                                ToggleDeviceValueReading(true);
                                return;
                            }
                        }
                    }

                    // For nD this passes whenever the check above passed, since the value is then
                    // at most 1.51 and the 4 mA side is 0.
                    if (integrationValue > 100.0f || MecFpgaValue < 0.00f || MecFpgaValue == integrationValue)
                    {
                        await dialogs.AlertAsync(Core.Resources.Resources.RT100SettingParameter_failed);
                        ToggleDeviceValueReading(true);
                        BtnSetRangeState = true;
                        return;
                    }

                    var state = RT1xxCalResult.None;
                    using (var loading = dialogs.Loading(
                        Core.Resources.Resources.RT100SetConcentration_Dialog_SetLoadingText,
                        null, null, true, MaskType.None))
                    {
                        try
                        {
                            // Reading and the range button are switched off again for the duration
                            // of the write.
                            var probeModbusRtuMaster = ModbusRtuMaster;
                            if (probeModbusRtuMaster != null)
                            {
                                ToggleDeviceValueReading(false);
                                BtnSetRangeState = false;
                                UserDialogs.Instance.ShowLoading();

                                // On this path only the nD register is written; any other
                                // condition ends as ParameterError.
                                if (this.CaliCondition == "nD")
                                {
                                    state = await probeModbusRtuMaster.SettingParameterRange(43042, integrationValue);
                                }
                                else
                                {
                                    state = RT1xxCalResult.ParameterError;
                                }
                            }
                            else
                            {
                                state = RT1xxCalResult.ParameterError;
                            }

                            UserDialogs.Instance.HideLoading();
                        }
                        catch (TaskCanceledException e)
                        {
                            state = RT1xxCalResult.ParameterError;
                        }
                    }

                    await dialogs.AlertAsync(
                        state == RT1xxCalResult.Success
                            ? Core.Resources.Resources.RT100SettingRangeSuccess
                            : state.ToText()
                    );
                    // The range button returns after the alert; reading resumes only after the
                    // shared 4000 ms wait at the end.
                    BtnSetRangeState = true;
                }
            }
            else
            {
                // Android, iOS outside nD, and all other platforms use a two-field login dialog:
                // LoginText is parsed as the 20 mA value and Password as the 4 mA value.
                LoginResult result;

                if (runtimePlatform == "Android" || runtimePlatform == "iOS")
                {
                    // For nD the password field only shows the fixed 4 mA text; its content is not
                    // parsed below on Android or iOS.
                    if (this.CaliCondition == "nD")
                    {
                        result = await dialogs.LoginAsync(new LoginConfig
                        {
                            OkText = Core.Resources.Resources.G_OK,
                            Title = "Setting 4-20mA Range",
                            LoginPlaceholder = $"20mA:{integration20mA}",
                            PasswordPlaceholder = $"4mA:1.30(can't be set)",
                            CancelText = Core.Resources.Resources.G_Cancel,
                            Message = integration4mA,
                        });
                    }
                    else
                    {
                        result = await dialogs.LoginAsync(new LoginConfig
                        {
                            OkText = Core.Resources.Resources.G_OK,
                            Title = "Seting 4-20mA Range",
                            LoginPlaceholder = $"20mA:{integration20mA}",
                            PasswordPlaceholder = $"4mA:{integration4mAMecFpga}",
                            CancelText = Core.Resources.Resources.G_Cancel,
                            Message = integration4mA,
                        });
                    }
                }
                else
                {
                    // For other platforms the LoginConfig fields carry different content: Title
                    // gets the visibility text, the placeholders get the bare current values,
                    // CancelText is "20mA" and LoginValue is the preset 4 mA label.
                    result = await dialogs.LoginAsync(new LoginConfig
                    {
                        OkText = Core.Resources.Resources.G_OK,
                        Title = mecFpgaVisibility,
                        LoginPlaceholder = integration20mA,
                        PasswordPlaceholder = integration4mAMecFpga,
                        CancelText = "20mA",
                        LoginValue = mecFpgaValue,
                        Message = integration4mA,
                    });
                }


                if (result.Ok)
                {
                    if (!float.TryParse(result.LoginText, out var integrationValue))
                    {
                        if (this.CaliCondition == "nD")
                        {
                            if ((int)deviceparameter.ProductId == 1_0000_0013 || (int)deviceparameter.ProductId == 1_0013)
                            {
                                await dialogs.AlertAsync(Core.Resources.Resources.RT50SettingnD_failed);
                            }
                            else
                            {
                                await dialogs.AlertAsync(Core.Resources.Resources.RT100SettingnD_failed);
                            }
                        }
                        else
                        {
                            await dialogs.AlertAsync(Core.Resources.Resources.RT100SettingParameter_failed);
                        }

                        ToggleDeviceValueReading(true);
                        BtnSetRangeState = true;
                        return;
                    }

                    // On Android and iOS nD, the 4 mA side is fixed at 0 and the password is
                    // ignored; on other platforms the password must always parse, nD included.
                    float MecFpgaValue;
                    if (runtimePlatform == "Android" || runtimePlatform == "iOS")
                    {
                        if (this.CaliCondition != "nD")
                        {
                            if (!float.TryParse(result.Password, out MecFpgaValue))
                            {
                                await dialogs.AlertAsync(
                                        Core.Resources.Resources.RT100SettingParameter_failed
                                        );
                                ToggleDeviceValueReading(true);
                                BtnSetRangeState = true;
                                return;
                            }
                        }
                        else
                        {
                            MecFpgaValue = 0.00f;
                        }

                    }
                    else
                    {
                        if (!float.TryParse(result.Password, out MecFpgaValue))
                        {
                            await dialogs.AlertAsync(Core.Resources.Resources.RT100SettingParameter_failed);
                            ToggleDeviceValueReading(true);
                            BtnSetRangeState = true;
                            return;
                        }
                    }

                    // Orders the pair so the larger value is written as 20 mA. Example: 20 mA "10"
                    // and 4 mA "80" become 4 mA 10 and 20 mA 80.
                    if (integrationValue < MecFpgaValue)
                    {
                        var temp = integrationValue;
                        integrationValue = MecFpgaValue;
                        MecFpgaValue = temp;
                    }

                    // Here the lower nD bound is below 1.30999, so 1.305 fails and 1.31 passes;
                    // the iOS prompt path accepts anything above 1.3.
                    if (this.CaliCondition == "nD")
                    {
                        if ((int)deviceparameter.ProductId == 1_0000_0013 || (int)deviceparameter.ProductId == 1_0013)
                        {
                            if (integrationValue > 1.4 || integrationValue < 1.30999)
                            {
                                await dialogs.AlertAsync(Core.Resources.Resources.RT50SettingnD_failed);
                                ToggleDeviceValueReading(true);
                                return;
                            }
                        }
                        else
                        {
                            if (integrationValue > 1.51 || integrationValue < 1.30999)
                            {
                                await dialogs.AlertAsync(Core.Resources.Resources.RT100SettingnD_failed);
                                ToggleDeviceValueReading(true);
                                return;
                            }
                        }
                    }

                    // The two product IDs allow a 20 mA value up to 38 and other products up to
                    // 100; both reject a negative 4 mA value and equal ends. Example: 5 and 40
                    // fail for the listed products and pass for the others.
                    if ((int)deviceparameter.ProductId == 1_0000_0013 || (int)deviceparameter.ProductId == 1_0013)
                    {
                        if (integrationValue > 38.0f || MecFpgaValue < 0.00f ||
                        MecFpgaValue == integrationValue)
                        {
                            await dialogs.AlertAsync(
                                Core.Resources.Resources.RT50SettingParameter_failed
                            );
                            ToggleDeviceValueReading(true);
                            BtnSetRangeState = true;
                            return;
                        }
                    }
                    else
                    {
                        if (integrationValue > 100.0f || MecFpgaValue < 0.00f ||
                        MecFpgaValue == integrationValue)
                        {
                            await dialogs.AlertAsync(
                                Core.Resources.Resources.RT100SettingParameter_failed
                            );
                            ToggleDeviceValueReading(true);
                            BtnSetRangeState = true;
                            return;
                        }
                    }
                        
                    // Example: 12.3456 is written as 12.35.
                    MecFpgaValue = (float)Math.Round(MecFpgaValue, 2);
                    integrationValue = (float)Math.Round(integrationValue, 2);



                    var state = RT1xxCalResult.None;
                    using (var loading = dialogs.Loading(
                        Core.Resources.Resources.RT100SetConcentration_Dialog_SetLoadingText,
                        null, null, true, MaskType.None))
                    {
                        try
                        {
                            var probeModbusRtuMaster = ModbusRtuMaster;
                            if (probeModbusRtuMaster != null)
                            {
                                ToggleDeviceValueReading(false);
                                BtnSetRangeState = false;
                                UserDialogs.Instance.ShowLoading();

                                // Each condition writes two floats, 4 mA at the block base and 20
                                // mA two registers higher. The second call overwrites state, so
                                // the alert reports the 20 mA write only.
                                if (this.CaliCondition == "ALV")
                                {
                                    state = await probeModbusRtuMaster.SettingParameterRange(52012, MecFpgaValue);
                                    state = await probeModbusRtuMaster.SettingParameterRange(52014, integrationValue);
                                }

                                else if (this.CaliCondition == "ALV PLUS")
                                {
                                    state = await probeModbusRtuMaster.SettingParameterRange(52016, MecFpgaValue);
                                    state = await probeModbusRtuMaster.SettingParameterRange(52018, integrationValue);
                                }

                                else if (this.CaliCondition == "Brix")
                                {
                                    state = await probeModbusRtuMaster.SettingParameterRange(52000, MecFpgaValue);
                                    state = await probeModbusRtuMaster.SettingParameterRange(52002, integrationValue);
                                }

                                else if (this.CaliCondition == "MEG")
                                {
                                    state = await probeModbusRtuMaster.SettingParameterRange(52004, MecFpgaValue);
                                    state = await probeModbusRtuMaster.SettingParameterRange(52006, integrationValue);
                                }

                                else if (this.CaliCondition == "MPG")
                                {
                                    state = await probeModbusRtuMaster.SettingParameterRange(52008, MecFpgaValue);
                                    state = await probeModbusRtuMaster.SettingParameterRange(52010, integrationValue);
                                }

                                else if (this.CaliCondition == "GEO")
                                {
                                    state = await probeModbusRtuMaster.SettingParameterRange(52020, MecFpgaValue);
                                    state = await probeModbusRtuMaster.SettingParameterRange(52022, integrationValue);
                                }
                                else if(this.CaliCondition == "nD")
                                {
                                    // nD writes only the 20 mA value; the fixed 4 mA point is not
                                    // written.
                                    state = await probeModbusRtuMaster.SettingParameterRange(43042, integrationValue);
                                }
                            }
                            else
                            {
                                state = RT1xxCalResult.ParameterError;
                            }

                            UserDialogs.Instance.HideLoading();
                        }
                        catch (TaskCanceledException e)
                        {
                            state = RT1xxCalResult.ParameterError;
                        }
                    }

                    await dialogs.AlertAsync(
                        state == RT1xxCalResult.Success
                            ? Core.Resources.Resources.RT100SettingRangeSuccess
                            : state.ToText()
                    );
                    BtnSetRangeState = true;
                }
            }

            // Reached after cancel and after both write paths; the early validation returns skip
            // this wait and resume reading at once.
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }


        /// <summary>
        /// Runs the air calibration after a typed confirmation: OK is enabled only while the field
        /// text equals the fixed word in the validator. The alert then reports the result, and a
        /// cancel goes straight to the 4000 ms wait.
        /// </summary>
        public async void AirCalibrationAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var passwordPrompt = dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Core.Resources.Resources.G_OK,
                InputType = InputType.Password,
                Title = Core.Resources.Resources.RT1xxPassword_Dialog_Title,
                Message = Core.Resources.Resources.RT100InputPasswordAirCalibration_Text,
                OnTextChanged = arg =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            // Convert.ToString returns a string argument unchanged, so the
                            // comparison is on the raw field text and is case sensitive.
                            var passwordString = Convert.ToString(arg.Value);
                            arg.IsValid = passwordString == "yes";
                        }
                        catch (FormatException e)
                        {
                            arg.IsValid = false;
                        }
                    }
                    else
                    {
                        arg.IsValid = false;
                    }
                },
            });
            if ((await passwordPrompt).Ok)
            {
                var state = RT1xxCalResult.None;

                using (var loading = dialogs.Loading(
                    Core.Resources.Resources.RT100SetConcentration_Dialog_SetLoadingText,
                    null, null, true, MaskType.None))
                {
                    try
                    {
                        UserDialogs.Instance.ShowLoading();
                        var probeModbusRtuMaster = ModbusRtuMaster;
                        // Unlike bias calibration, this handler does not touch any button flag.
                        if (probeModbusRtuMaster != null)
                            state = await probeModbusRtuMaster.AirCalibration();
                        else
                            state = RT1xxCalResult.ParameterError;

                        UserDialogs.Instance.HideLoading();
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        state = RT1xxCalResult.ParameterError;
                    }
                }

                // The second argument is the alert title: failure pairs the result text plus the
                // air error text with the zero-fail title, success uses the success text for both.
                await dialogs.AlertAsync(
                    state == RT1xxCalResult.Success
                        ? Core.Resources.Resources.RT100SetCalibration_Success
                        : state.ToText() + Core.Resources.Resources.RT100SetAirConcentration_Error_Text,
                    state == RT1xxCalResult.Success
                        ? Core.Resources.Resources.RT100SetCalibration_Success
                        : Core.Resources.Resources.ST500Calibration_Alert_ZeroFail);
            }

            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Restores factory settings after the same typed confirmation. A successful restore
        /// rebuilds the condition list without any custom fluid and resets the button label; the
        /// selection returns to Nd whenever the try block finishes, success or not.
        /// </summary>
        public async void RestoreFactorySettingsAsync()
        {
            ToggleDeviceValueReading(false);
            var dialogs = Mvx.Resolve<IUserDialogs>();
            var passwordPrompt = dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = Core.Resources.Resources.G_OK,
                InputType = InputType.Password,
                Title = Core.Resources.Resources.RT1xxPassword_Dialog_Title,
                Message = Core.Resources.Resources.RT100InputPasswordRestoreFactorySettings_Text,
                OnTextChanged = arg =>
                {
                    if (arg.Value != null)
                    {
                        try
                        {
                            var passwordString = Convert.ToString(arg.Value);
                            arg.IsValid = passwordString == "yes";
                        }
                        catch (FormatException e)
                        {
                            arg.IsValid = false;
                        }
                    }
                    else
                    {
                        arg.IsValid = false;
                    }
                },
            });
            if ((await passwordPrompt).Ok)
            {
                var state = RT1xxCalResult.None;
                using (var loading = dialogs.Loading(
                    Core.Resources.Resources.RT100SetConcentration_Dialog_SetLoadingText,
                    null, null, true, MaskType.None))
                {
                    try
                    {
                        UserDialogs.Instance.ShowLoading();
                        var probeModbusRtuMaster = ModbusRtuMaster;
                        if (probeModbusRtuMaster != null)
                        {
                            state = await probeModbusRtuMaster.RestoreFactorySettings();
                            if (state == RT1xxCalResult.Success)
                            {
                                // The rebuilt full list includes GEO again; GetVersionAsync does
                                // not remove it a second time because checkversion stays true once
                                // set.
                                if ((int)deviceparameter.ProductId == 1_0000_0013 || (int)deviceparameter.ProductId == 1_0013)
                                {
                                    CalibrationConditions = new string[]
                                    {
                                        Nd, BRIX
                                    };
                                }
                                else
                                {
                                    CalibrationConditions = new string[]
                                    {
                                        Nd, MEG, MPG, BRIX, ALV, AlvPlus, GEO
                                    };
                                }
                                CustomFluidStr = "Add Custom Fluid";
                            }
                        }
                        else
                        {
                            state = RT1xxCalResult.ParameterError;
                        }

                        // Also runs when the master is missing or the restore fails, but not after
                        // a TaskCanceledException.
                        CaliCondition = Nd;
                        UserDialogs.Instance.HideLoading();
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        state = RT1xxCalResult.ParameterError;
                    }
                }

                await dialogs.AlertAsync(
                    state == RT1xxCalResult.Success
                        ? Core.Resources.Resources.RT100RestoreFactorySetting_Success
                        : state.ToText()
                );
            }

            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Defines a custom fluid in stages: read and edit its name, enter calibration pairs until
        /// the fit check passes, read and set its 4-20 mA range, confirm OLED display, then write
        /// the name, display flags, coefficients and range. Cancelling any dialog or declining the
        /// confirmation skips the remaining stages.
        /// </summary>
        public async void AddCustomFluidAsync()
        {
            ToggleDeviceValueReading(false);
            float CustomMinValue, CustomMaxValue;
            var analyteMinStr = "";
            var analyteMaxStr = "";

            var dialogs = Mvx.Resolve<IUserDialogs>();
            // Names may contain only ASCII letters, digits and underscore, with at least one
            // character.
            Regex rg = new Regex(@"^[A-Za-z0-9_]+$");

            IsEnableButton(false);
            // The current name is read from four registers at 43031 and offered as the
            // placeholder.
            var analyteNameDialog = await ((ModbusRtuMaster)ModbusRtuMaster).ReadMultipleRegisters(43031, 4);
            var analyteName = analyteNameDialog.GetString(0, 4);

            IsEnableButton(true);
            var win = await dialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                OkText = "Next",
                InputType = InputType.Name,
                Title = Core.Resources.Resources.RT1xxPassword_Dialog_Title,
                Placeholder = analyteName,
                Message = Core.Resources.Resources.RT1xxInputCustomdFluidName,
                OnTextChanged = arg =>
                {
                    try
                    {
                        // analyteName is a captured local, so each edit replaces it and the later
                        // stages use the last text the field held. Trace: "GLYCOL1" (seven
                        // characters) is valid; "GLYCOL_A" (eight) and "A-1" are not.
                        analyteName = Convert.ToString(arg.Value);
                        arg.IsValid = analyteName.Length > 7 ? false : (rg.IsMatch(analyteName) ? true : false);
                    }
                    catch (FormatException e)
                    {
                        arg.IsValid = false;
                    }
                },
            });

            if (win.Ok)
            {
                // This block only checks that a master exists; nothing is written and the flow
                // continues whatever state holds.
                var state = RT1xxCalResult.None;
                using (var loading = dialogs.Loading(
                    Core.Resources.Resources.RT100SetConcentration_Dialog_SetLoadingText,
                    null, null, true, MaskType.None))
                {
                    UserDialogs.Instance.ShowLoading();
                    try
                    {
                        var realMaster = ModbusRtuMaster;
                        if (realMaster == null)
                        {
                            state = RT1xxCalResult.ParameterError;
                        }
                    }
                    catch (TaskCanceledException e)
                    {
                        LogUtil.Info(e.ToString());
                        state = RT1xxCalResult.ParameterError;
                    }
                }

                IsEnableButton(false);
                string runtimePlatform = null;
                var redefine_dialogs = Mvx.Resolve<IUserDialogs_Redefine>();
                IsEnableButton(true);
                // The custom dialog returns a dictionary of entered pairs keyed from 1; CustomText
                // labels the percentage column with the fluid name.
                var result = await redefine_dialogs.CoefficientFormulationAsync(new CoefficientFormulationConfig
                {
                    OkText = "Next",
                    Title = "Mutiple Input",
                    Message = "Please enter at least 5 sets of data  to calculate the coefficients.",
                    CancelText = "Cancel",
                    CustomText = analyteName + "(%)",
                    FristCustomPlaceholderText = "0",
                    SecondCustomPlaceholderText = "10",
                    ThirdCustomPlaceholderText = "20",
                    FourthCustomPlaceholderText = "30",
                    FifthCustomPlaceholderText = "40",
                });

                // Each entry is "x-y" split on '-': x fills the Brix column, y the custom
                // percentage. Example: "12.5-30" gives X 12.5 and Y 30. A failed TryParse leaves
                // 0, and "-5-30" splits into three parts, giving X 0 and Y 5.
                double[] X = new double[result.dictionnary.Count];
                double[] Y = new double[result.dictionnary.Count];
                for (int i = 0; i < result.dictionnary.Count; i++)
                {
                    try
                    {
                        string[] _values = result.dictionnary[i + 1].Split('-');
                        double.TryParse(_values[0], out X[i]);
                        double.TryParse(_values[1], out Y[i]);
                    }
                    catch
                    {
                        // A missing key or an entry without '-' falls back to the next key. This
                        // loop runs before the try around the fit, so an exception from the
                        // fallback read is not caught in this method.
                        string[] _values = result.dictionnary[i + 2].Split('-');
                        double.TryParse(_values[0], out X[i]);
                        double.TryParse(_values[1], out Y[i]);
                    }
                }

                Polyfit fit = new Polyfit();
                try
                {
                    // The fit gets the pair count, both arrays and 2. The loop repeats while the
                    // user confirms and the last element of the result is below 0.8, refilling the
                    // dialog with the previous values; reading X[4] and Y[4] needs at least five
                    // pairs, otherwise the catch below reports ParameterError.
                    double[] res = fit.Polynomial(result.dictionnary.Count, X, Y, 2);
                    while (result.Ok && res[res.Count() - 1] < 0.8)
                    {
                        await dialogs.AlertAsync("The data fitting is not accurate, please re-enter the data");

                        result = await redefine_dialogs.CoefficientFormulationAsync(
                            new CoefficientFormulationConfig
                            {
                                OkText = "Next",
                                Title = "Mutiple Input",
                                Message = "Please enter at least 5 sets of data  to calculate the coefficients.",
                                CancelText = "Cancel",
                                CustomText = analyteName + "(%)",
                                FristCustomPlaceholderText = Y[0].ToString(),
                                SecondCustomPlaceholderText = Y[1].ToString(),
                                ThirdCustomPlaceholderText = Y[2].ToString(),
                                FourthCustomPlaceholderText = Y[3].ToString(),
                                FifthCustomPlaceholderText = Y[4].ToString(),
                                FristBrixPlaceholderText = X[0].ToString(),
                                SecondBrixPlaceholderText = X[1].ToString(),
                                ThirdBrixPlaceholderText = X[2].ToString(),
                                FourthBrixPlaceholderText = X[3].ToString(),
                                FifthBrixPlaceholderText = X[4].ToString(),
                            });
                        if (result.Ok)
                        {
                            X = new double[result.dictionnary.Count];
                            Y = new double[result.dictionnary.Count];
                            for (int i = 0; i < result.dictionnary.Count; i++)
                            {
                                try
                                {
                                    string[] _values = result.dictionnary[i + 1].Split('-');
                                    double.TryParse(_values[0], out X[i]);
                                    double.TryParse(_values[1], out Y[i]);
                                }
                                catch
                                {
                                    string[] _values = result.dictionnary[i + 2].Split('-');
                                    double.TryParse(_values[0], out X[i]);
                                    double.TryParse(_values[1], out Y[i]);
                                }
                            }

                            // The fit is redone only on OK; a cancel ends the loop and skips every
                            // later stage.
                            res = fit.Polynomial(result.dictionnary.Count, X, Y, 2);
                        }
                    }

                    if (result.Ok)
                    {
                        try
                        {
                            runtimePlatform = Device.RuntimePlatform;
                        }
                        catch (Exception)
                        {
                        }

                        IsEnableButton(false);
                        // Six registers at 52024 hold three floats in low-word-first order; only
                        // the first two, the current 4 mA and 20 mA values, are shown.
                        var ret = await ((ModbusRtuMaster) ModbusRtuMaster).ReadMultipleRegisters(52024, 6);
                        analyteMinStr = ModbusUtility.GetSingle(ret[1], ret[0]).ToString("F2");
                        analyteMaxStr = ModbusUtility.GetSingle(ret[3], ret[2]).ToString("F2");
                        IsEnableButton(true);

                        LoginResult span4_20mA;
                        // As in SettingParameterAsync, LoginText carries the 20 mA value and
                        // Password the 4 mA value.
                        if (runtimePlatform == "Android" || runtimePlatform == "iOS")
                        {
                            span4_20mA = await dialogs.LoginAsync(new LoginConfig
                            {
                                OkText = Core.Resources.Resources.G_OK,
                                Title = "Setting 4-20mA Range",
                                LoginPlaceholder = "20mA:" + analyteMaxStr,
                                PasswordPlaceholder = "4mA:" + analyteMinStr,
                                CancelText = Core.Resources.Resources.G_Cancel,
                                Message = "Please Setting " + analyteName + " 4-20mA Range",
                            });
                        }
                        else
                        {
                            span4_20mA = await dialogs.LoginAsync(new LoginConfig
                            {
                                OkText = Core.Resources.Resources.G_OK,
                                Title = "Visible",
                                LoginPlaceholder = analyteMaxStr,
                                PasswordPlaceholder = analyteMinStr,
                                CancelText = "20mA",
                                LoginValue = "4mA",
                                Message = "Please Setting " + analyteName + " 4-20mA Range",
                            });
                        }

                        if (span4_20mA.Ok)
                        {
                            using (var loading = dialogs.Loading(
                                Core.Resources.Resources.RT100SetConcentration_Dialog_SetLoadingText,
                                null, null, true, MaskType.None))
                            {
                                try
                                {
                                    UserDialogs.Instance.ShowLoading();
                                    var probeModbusRtuMaster = ModbusRtuMaster;
                                    if (probeModbusRtuMaster != null)
                                    {
                                        // The OLED display flags are a 32-bit value in two
                                        // registers at 43029, assembled with ret[1] as high word
                                        // and ret[0] as low word.
                                        var retDisplay = await ((ModbusRtuMaster) ModbusRtuMaster).ReadMultipleRegisters(43029,2);
                                        uint display = ModbusUtility.GetUInt32(retDisplay[1], retDisplay[0]);
                                        // Declining leaves the device unchanged; HideLoading still
                                        // runs afterwards.
                                        if (await dialogs.ConfirmAsync("Do you agree to display " + analyteName + "% on OLED?", "",
                                            Core.Resources.Resources.G_OK, Core.Resources.Resources.G_Cancel))
                                        {
                                            IsEnableButton(false);
                                            // Unparseable fields become 0. Trace: empty fields
                                            // give min 0 and max 0, and max is then forced to 100;
                                            // entries 80 and 20 are swapped to min 20, max 80; a
                                            // max of 150 becomes 100.
                                            float.TryParse(span4_20mA.Password, out CustomMinValue);
                                            float.TryParse(span4_20mA.LoginText, out CustomMaxValue);
                                            if (CustomMinValue > CustomMaxValue)
                                            {
                                                float temp = CustomMinValue;
                                                CustomMinValue = CustomMaxValue;
                                                CustomMaxValue = temp;
                                            }

                                            if (CustomMaxValue > 100.0f || CustomMaxValue <= 0.00f)
                                            {
                                                CustomMaxValue = 100.00f;
                                            }

                                            if (CustomMinValue <= 0.00f)
                                            {
                                                CustomMinValue = 0.00f;
                                            }

                                            // Six floats paired by position with addr below: 0
                                            // goes to 43035, res[2] to 44049, res[1] to 44047,
                                            // res[0] to 44045, the minimum to 52024 and the
                                            // maximum to 52026.
                                            float[] Parameter = new float[]
                                                {0.00f, (float) res[2], (float) res[1], (float) res[0], CustomMinValue, CustomMaxValue};
                                            // Four registers give room for eight characters; the
                                            // name is at most seven after validation, and
                                            // Substring caps it at eight in any case.
                                            ushort[] name = new ushort[4];
                                            name.SetString(0, 8,
                                                analyteName.Substring(0,
                                                    Math.Min(analyteName.Length, 8)));

                                            await ((ModbusRtuMaster) ModbusRtuMaster).WriteMultipleRegisters(43031, name);

                                            // Shift binds tighter than |, so this ORs in bits 0,
                                            // 3, 8 and 9, i.e. 0x309, keeping existing bits.
                                            // Products other than the two IDs also get 0x3FF, bits
                                            // 0 through 9. Example: a mask of 0 becomes 0x309 for
                                            // the listed products and 0x3FF for the rest.
                                            display = (display | (uint) 1 << 0 | (uint) 1 << 3 | (uint) 1 << 8 | (uint) 1 << 9);
                                            if ((int)deviceparameter.ProductId != 1_0000_0013 && (int)deviceparameter.ProductId != 1_0013)
                                            {
                                                display = display | 0x3FF;
                                            }
                                            await ((ModbusRtuMaster) ModbusRtuMaster).WriteMultipleRegisters(43029, display);

                                            ushort[] addr = new ushort[6]
                                                {43035, 44049, 44047, 44045, 52024, 52026};

                                            // All six values go through one call, and its result
                                            // alone decides the alert text.
                                            state = await probeModbusRtuMaster.SettingParameterRange(
                                                addr, Parameter);
                                            // The name and flags are set before the alert and
                                            // regardless of state, so the list below gains the
                                            // fluid even when the write did not succeed.
                                            CUSTOM = analyteName;
                                            IsCustomChange = true;

                                            await dialogs.AlertAsync(
                                                state == RT1xxCalResult.Success
                                                    ? Core.Resources.Resources
                                                        .RT100OPerationSuccessful_title
                                                    : state.ToText()
                                            );
                                            Customeexist = true;
                                            CustomFluidStr = "Modify Custom Fluid";
                                            // The list is rebuilt from scratch, so adding again
                                            // creates no duplicate entry; the full list includes
                                            // GEO whatever GetVersionAsync removed earlier.
                                            if ((int)deviceparameter.ProductId == 1_0000_0013 || (int)deviceparameter.ProductId == 1_0013)
                                            {
                                                CalibrationConditions = new[] { Nd, BRIX, CUSTOM };
                                            }
                                            else
                                            {
                                                CalibrationConditions = new[] { Nd, MEG, MPG, BRIX, ALV, AlvPlus, GEO, CUSTOM };
                                            }
                                            
                                            // Selecting the new fluid routes later bias
                                            // calibrations to CustomCalibration.
                                            CaliCondition = CUSTOM;
                                        }
                                    }
                                    else
                                    {
                                        state = RT1xxCalResult.ParameterError;
                                    }

                                    UserDialogs.Instance.HideLoading();
                                }
                                catch (TaskCanceledException e)
                                {
                                    LogUtil.Info(e.ToString());
                                    state = RT1xxCalResult.ParameterError;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogUtil.Info(e.ToString());
                    UserDialogs.Instance.HideLoading();
                    await dialogs.AlertAsync(RT1xxCalResult.ParameterError.ToText());
                }
            }

            // Buttons come back on every exit path, including cancel and exceptions caught
            // above.
            IsEnableButton(true);
            await Task.Delay(4000);
            ToggleDeviceValueReading(true);
        }

        /// <summary>
        /// Awaits nothing, so it completes before returning its task. It drops the first four
        /// characters of FwVersion and parses the rest: a value up to 98 hides range setting and
        /// removes GEO once; a higher value shows it. Example: "v1.0105" leaves "105", so range
        /// setting becomes visible. A version shorter than four characters makes Remove throw; an
        /// unparseable rest changes nothing.
        /// </summary>
        public async Task GetVersionAsync()
        {
            if (ModbusRtuMaster != null)
            {
                softversion = deviceparameter.FwVersion;
                softversion = softversion.Remove(0, 4);
                if (int.TryParse(softversion, out version))
                {
                    if (version <= 98)
                    {
                        SetRangeVisible = "Hidden";
                        // checkversion makes the removal happen only once.
                        if (!checkversion)
                        {
                            var list = CalibrationConditions.ToList();
                            // GEO is the seventh entry of the full list. The two-entry list has
                            // no GEO, so nothing is removed from it.
                            list.Remove(GEO);
                            CalibrationConditions = list.ToArray();
                            checkversion = true;
                        }
                    }
                    else
                    {
                        SetRangeVisible = "Visible";
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Keeps the GEO removal to a single pass; only GetVersionAsync assigns it.
        /// </summary>
        bool checkversion = false;
        int version;
        string softversion = "";
        #region chart

        public async void DoSpan20mAAsync()
        {
        }

        /// <summary>
        /// Read only when Device.RuntimePlatform throws: the first such call still builds the chart
        /// and later ones return an empty model. When the platform is available, every call
        /// rebuilds.
        /// </summary>
        private bool IsCreatChart = true;
        /// <summary>
        /// CustomValueAxis and CustomSeries are null-checked before use in CreateChartModel.
        /// </summary>
        private LinearAxis nDValueAxis, MegValueAxis, MpgValueAxis, AlvValueAxis, AlvPlusValueAxis, BrixValueAxis, GeoValueAxis, CustomValueAxis;
        private LineSeries MpgSeries, MegSeries, AlvSeries, AlvPlusSeries, BrixSeries, GeoSeries, nDSeries, CustomSeries;
        private LinearAxis TempAxis;
        private LineSeries TempSeries;

        /// <summary>
        /// Point collections bound as ItemsSource. CreateChartModel replaces each with an empty
        /// one, so points collected for a previous model are not carried over; CustomReadings gets
        /// no series in the model.
        /// </summary>
        private ObservableCollection<ReadingPoint> MegReadings,
            MpgReadings,
            AlvReadings,
            BrixReadings,
            AlvPlusReadings,
            GeoReadings,
            nDReadings,
            TempReadings,
            CustomReadings;

        private float maxTempReading;
        private float minTempReading;
        private float maxMpgReading;
        private float minMpgReading;
        private float maxMegReading;
        private float minMegReading;
        private float maxBrixReading;
        private float minBrixReading;
        private float maxAlvReading;
        private float minAlvReading;
        private float maxAlvPlusReading;
        private float minAlvPlusReading;
        private float maxGeoReading;
        private float minGeoReading;
        private float maxCustomReading;
        private float minCustomReading;

        /// <summary>
        /// Builds a fresh chart on each call: a mm:ss time axis at the bottom, one left value axis
        /// per built-in condition, a temperature axis on the right, and one line series per axis
        /// linked by YAxisKey. Condition series start hidden and only the one matching
        /// CaliCondition is shown; the same pass sets unit visibility and the calibration button.
        /// </summary>
        public override PlotModel CreateChartModel()
        {
            var model = new PlotModel();

            try
            {
                // The value is discarded; the call only serves as a probe whose failure triggers
                // the IsCreatChart check.
                string runtimePlatform = Device.RuntimePlatform;
            }
            catch (System.Exception ex)
            {
                if (!IsCreatChart)
                {
                    return model;
                }
            }

            IsCreatChart = false;

            MegReadings = new ObservableCollection<ReadingPoint>();
            MpgReadings = new ObservableCollection<ReadingPoint>();
            AlvReadings = new ObservableCollection<ReadingPoint>();
            AlvPlusReadings = new ObservableCollection<ReadingPoint>();
            BrixReadings = new ObservableCollection<ReadingPoint>();
            GeoReadings = new ObservableCollection<ReadingPoint>();
            nDReadings = new ObservableCollection<ReadingPoint>();

            TempReadings = new ObservableCollection<ReadingPoint>();

            CustomReadings = new ObservableCollection<ReadingPoint>();


            model.Title = "";
            model.Axes.Add(new DateTimeAxis
            {
                Title = Core.Resources.Resources.ProbeChartViewModel_ChartxAxisTitle,
                Position = AxisPosition.Bottom,
                IntervalType = DateTimeIntervalType.Auto,
                TickStyle = TickStyle.None,
                StringFormat = "mm:ss",
                IsZoomEnabled = false,
                IsPanEnabled = false,
                AxislineStyle = LineStyle.Solid,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot
            });

            // Maximum 101 with MajorStep 10.1 gives ten major intervals, and MinorStep 5.05 splits
            // each in two, so major ticks fall at 0, 10.1, 20.2 up to 101. The other percentage
            // axes repeat these numbers.
            BrixValueAxis = new LinearAxis()
            {
                Key = "Brix",
                Title = BRIX,
                TitleColor = OxyColors.Purple,
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = true,
                Maximum = 101,
                MajorStep = 10.1,
                MinorStep = 5.05,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F1",
            };
            model.Axes.Add(BrixValueAxis);

            AlvValueAxis = new LinearAxis()
            {

                Key = "ALV",
                Title = ALV,
                TitleColor = OxyColors.Orange,
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = true,
                Maximum = 101,
                MajorStep = 10.1,
                MinorStep = 5.05,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F1",
            };
            model.Axes.Add(AlvValueAxis);
            AlvPlusValueAxis = new LinearAxis()
            {
                Key = "ALVPlus",
                Title = AlvPlus,
                TitleColor = OxyColors.Gray,
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = true,
                Maximum = 101,
                MajorStep = 10.1,
                MinorStep = 5.05,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F1",
            };
            model.Axes.Add(AlvPlusValueAxis);
            MpgValueAxis = new LinearAxis()
            {
                Key = "MPG",
                Title = MPG,
                TitleColor = OxyColors.Blue,
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = true,
                Maximum = 101,
                MajorStep = 10.1,
                MinorStep = 5.05,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F1",
            };
            model.Axes.Add(MpgValueAxis);
            MegValueAxis = new LinearAxis()
            {
                Key = "MEG",
                Title = MEG,
                TitleColor = OxyColors.Red,
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = true,
                Maximum = 101,
                MajorStep = 10.1,
                MinorStep = 5.05,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F1",
            };
            model.Axes.Add(MegValueAxis);
            GeoValueAxis = new LinearAxis()
            {
                Key = "GEO",
                Title = GEO,
                TitleColor = OxyColors.DeepPink,
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = true,
                Maximum = 101,
                MajorStep = 10.1,
                MinorStep = 5.05,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F1",
            };
            model.Axes.Add(GeoValueAxis);

            // The nD axis spans 1.3 to 1.6 in six 0.05 steps with two-decimal labels and, unlike
            // the percentage axes, allows panning.
            nDValueAxis = new LinearAxis()
            {
                Key = "NdValue",
                Title = Nd,
                TitleColor = OxyColors.Brown,
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = true,
                IsZoomEnabled = true,
                Maximum = 1.6,
                MajorStep = 0.05,
                Minimum = 1.3,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F2",
            };
            model.Axes.Add(nDValueAxis);

            // Temperature spans -20 to 100: major ticks every 20 give six intervals, minor ticks
            // every 10.
            TempAxis = new LinearAxis()
            {
                Key = "Temp",
                Title = Core.Resources.Resources.G_Temperature,
                TitleColor = OxyColors.Green,
                AxislineColor = OxyColors.Green,
                TicklineColor = OxyColors.Green,
                MinorTicklineColor = OxyColors.Green,
                Position = AxisPosition.Right,
                TickStyle = TickStyle.None,
                IsPanEnabled = true,
                IsZoomEnabled = true,
                Maximum = 100,
                MajorStep = 20,
                MinorStep = 10,
                Minimum = -20,
                StringFormat = "F1"
            };
            model.Axes.Add(TempAxis);

            model.Series.Add(MegSeries = new LineSeries()
            {
                Color = OxyColors.Red,
                YAxisKey = "MEG",
                LineStyle = LineStyle.Automatic,
                ItemsSource = MegReadings,
                Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time),
                    (double)((ReadingPoint)item).Reading),
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "Meg: {4:F2}"
            });

            model.Series.Add(MpgSeries = new LineSeries()
            {
                Color = OxyColors.Blue,
                YAxisKey = "MPG",
                LineStyle = LineStyle.Automatic,
                ItemsSource = MpgReadings,
                Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time),
                    (double)((ReadingPoint)item).Reading),
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "Mpg: {4:F2}"
            });

            model.Series.Add(AlvSeries = new LineSeries()
            {
                Color = OxyColors.Orange,
                YAxisKey = "ALV",
                LineStyle = LineStyle.Automatic,
                ItemsSource = AlvReadings,
                Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time),
                    (double)((ReadingPoint)item).Reading),
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "Alv: {4:F2}"
            });

            model.Series.Add(AlvPlusSeries = new LineSeries()
            {
                Color = OxyColors.Gray,
                YAxisKey = "ALVPlus",
                LineStyle = LineStyle.Automatic,
                ItemsSource = AlvPlusReadings,
                Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time),
                    (double)((ReadingPoint)item).Reading),
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "AlvPlus: {4:F2}"
            });

            model.Series.Add(BrixSeries = new LineSeries()
            {
                Color = OxyColors.Purple,
                YAxisKey = "Brix",
                LineStyle = LineStyle.Automatic,
                ItemsSource = BrixReadings,
                Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time),
                    (double)((ReadingPoint)item).Reading),
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "Brix: {4:F2}"
            });

            model.Series.Add(GeoSeries = new LineSeries()
            {
                Color = OxyColors.DeepPink,
                YAxisKey = "GEO",
                LineStyle = LineStyle.Automatic,
                ItemsSource = GeoReadings,
                Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time),
                    (double)((ReadingPoint)item).Reading),
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "Geo: {4:F2}"
            });

            model.Series.Add(nDSeries = new LineSeries()
            {
                Color = OxyColors.Brown,
                YAxisKey = "NdValue",
                LineStyle = LineStyle.Automatic,
                ItemsSource = nDReadings,
                Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time),
                    (double)((ReadingPoint)item).Reading),
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "nD: {4:F2}"
            });


            // The temperature tracker also shows the y-axis title through {3}.
            model.Series.Add(TempSeries = new LineSeries()
            {
                Color = OxyColors.Green,
                YAxisKey = "Temp",
                LineStyle = LineStyle.Automatic,
                ItemsSource = TempReadings,
                Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time),
                    (double)((ReadingPoint)item).Reading),
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}"
            });

            // Temperature series and axis are left out of this reset, so they stay visible for
            // every condition.
            BrixSeries.IsVisible = false;
            BrixValueAxis.IsAxisVisible = false;
            MpgSeries.IsVisible = false;
            MpgValueAxis.IsAxisVisible = false;
            AlvSeries.IsVisible = false;
            AlvValueAxis.IsAxisVisible = false;
            AlvPlusSeries.IsVisible = false;
            AlvPlusValueAxis.IsAxisVisible = false;
            nDSeries.IsVisible = false;
            nDValueAxis.IsAxisVisible = false;
            MegValueAxis.IsAxisVisible = false;
            MegSeries.IsVisible = false;
            GeoSeries.IsVisible = false;
            GeoValueAxis.IsAxisVisible = false;

            // Built-in conditions other than GEO and nD show the unit and enable calibration
            // together with their own series.
            if (CaliCondition == "MPG")
            {
                UnitVisible = "Visible";
                DroidUnitVisible = true;
                BtnCalibrationState = true;
                MpgSeries.IsVisible = true;
                MpgValueAxis.IsAxisVisible = true;
            }
            else if (CaliCondition == "MEG")
            {
                UnitVisible = "Visible";
                DroidUnitVisible = true;
                BtnCalibrationState = true;
                MegValueAxis.IsAxisVisible = true;
                MegSeries.IsVisible = true;
            }
            else if (CaliCondition == "Brix")
            {
                UnitVisible = "Visible";
                DroidUnitVisible = true;
                BtnCalibrationState = true;
                BrixSeries.IsVisible = true;
                BrixValueAxis.IsAxisVisible = true;
            }
            else if (CaliCondition == "ALV")
            {
                UnitVisible = "Visible";
                DroidUnitVisible = true;
                BtnCalibrationState = true;
                AlvSeries.IsVisible = true;
                AlvValueAxis.IsAxisVisible = true;
            }
            else if (CaliCondition == "ALV PLUS")
            {
                UnitVisible = "Visible";
                DroidUnitVisible = true;
                BtnCalibrationState = true;
                AlvPlusSeries.IsVisible = true;
                AlvPlusValueAxis.IsAxisVisible = true;
            }
            else if(CaliCondition == CUSTOM)
            {
                // No custom series or axis is added to this model, so for a custom fluid the null
                // checks below leave only the unit and button changes.
                UnitVisible = "Visible";
                DroidUnitVisible = true;
                BtnCalibrationState = true;
                if (CustomSeries != null)
                {
                    CustomSeries.IsVisible = true;
                }
                if (CustomValueAxis != null)
                {
                    CustomValueAxis.IsAxisVisible = true;
                }
            }
            else if (CaliCondition == "GEO")
            {
                // GEO calibration follows SetRangeVisible: it is enabled only after
                // GetVersionAsync has reported a version above 98, and stays off before that call
                // or on older firmware.
                UnitVisible = "Visible";
                DroidUnitVisible = true;
                GeoSeries.IsVisible = true;
                GeoValueAxis.IsAxisVisible = true;
                if (SetRangeVisible == "Visible")
                {
                    BtnCalibrationState = true;
                }
                else
                {
                    BtnCalibrationState = false;
                }
            }
            else if (CaliCondition == "nD")
            {
                // nD hides the unit and disables calibration, in line with the prompt validator
                // that rejects every nD value. When CaliCondition matches no branch, all condition
                // series stay hidden and the button flags keep their values.
                UnitVisible = "Hidden";
                DroidUnitVisible = false;
                BtnCalibrationState = false;
                nDSeries.IsVisible = true;
                nDValueAxis.IsAxisVisible = true;
            }


            // The new model is stored in ChartModel and also returned.
            ChartModel = model;
            return model;
        }


        #endregion chart

    }
}
