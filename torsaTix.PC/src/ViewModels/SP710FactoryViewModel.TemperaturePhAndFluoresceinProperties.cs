/*
 * Holds the bindable state behind the temperature, pH/ORP and fluorescein sections of this view
 * model. That state is ReactiveCommand objects the view can invoke, plus numeric and text values
 * it shows or edits. Every property uses one pattern: the getter returns its backing field, and
 * the setter compares the incoming value with the stored one. A matching value makes the setter
 * return early; otherwise it stores the value and calls RaisePropertyChanged so bound controls
 * refresh. No member here talks to a device or computes anything, and assigning a backing field
 * directly skips the notification that bindings depend on.
 */
using MvvmCross.ViewModels;
using System;
using System.Reactive;
using torsaTix.PC.Helpers;
using System.Reactive.Subjects;
using torsaTix.Rn4020;
using MvvmCross.Plugin.File;
using torsaTix.Modbus;
using System.Timers;
using ReactiveUI;

namespace torsaTix.PC.ViewModels
{
    partial class SP710FactoryViewModel : ModebusDeviceTabCsvViewModel
    {
        #region Temperature Calibration

        /// <summary>
        /// Command slot for a temperature write action. The getter gives bindings whatever instance
        /// was last stored, or null if nothing has been assigned yet. A binding that reads it
        /// before assignment gets no command to execute.
        /// </summary>
        public ReactiveCommand TemperatureWriteCommand
        {
            get { return this.temperatureWriteCommand; }
            set
            {
                // The static Object.Equals first checks for identical references and for null on
                // either side before calling the instance Equals. Assigning null over null, or the
                // same command again, returns here without a notification, and a null value cannot
                // throw a null-reference exception.
                if (Object.Equals(this.temperatureWriteCommand, value))
                    return;
                this.temperatureWriteCommand = value;
                // The lambda form lets MvvmCross read the member name from the expression tree, so
                // the notified name is "TemperatureWriteCommand". A rename through refactoring
                // keeps the notification in step, which a hand-written string would not.
                this.RaisePropertyChanged(()=>this.TemperatureWriteCommand);
            }
        }

        /// <summary>
        /// Same guarded pattern as the write command. Replacing one command instance with a
        /// different one counts as a change and raises a notification, so a bound button rebinds to
        /// the new command and its executability.
        /// </summary>
        public ReactiveCommand TemperatureCalCommand
        {
            get { return this.temperatureCalCommand; }
            set
            {
                if (Object.Equals(this.temperatureCalCommand, value))
                    return;
                this.temperatureCalCommand = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalCommand);
            }
        }

        /// <summary>
        /// Bindings must use this exact member name. The notification carries the name produced by
        /// the lambda, and a mismatch in the view's binding path would leave the control unbound
        /// without any exception from this setter.
        /// </summary>
        public ReactiveCommand TemperatureCalCaculateCommand
        {
            get { return this.temperatureCalCaculateCommand; }
            set
            {
                if (Object.Equals(this.temperatureCalCaculateCommand, value))
                    return;
                this.temperatureCalCaculateCommand = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalCaculateCommand);
            }
        }

        public ReactiveCommand TemperatureCalResultWriteCommand
        {
            get { return this.temperatureCalResultWriteCommand; }
            set
            {
                if (Object.Equals(this.temperatureCalResultWriteCommand, value))
                    return;
                this.temperatureCalResultWriteCommand = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalResultWriteCommand);
            }
        }

        /// <summary>
        /// Each command property notifies only its own name. Setting this one does not raise
        /// anything for the other temperature commands, even when they are assigned together.
        /// </summary>
        public ReactiveCommand TemperatureCalSaveInfoCommand
        {
            get { return this.temperatureCalSaveInfoCommand; }
            set
            {
                if (Object.Equals(this.temperatureCalSaveInfoCommand, value))
                    return;
                this.temperatureCalSaveInfoCommand = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalSaveInfoCommand);
            }
        }

        /// <summary>
        /// Floats are compared with == exactly, so 1.0f followed by 1.0000001f counts as a change
        /// and notifies. NaN never equals itself, so storing NaN when NaN is already held still
        /// stores it and raises a notification on every assignment.
        /// </summary>
        public float TemperatureTempK
        {
            get { return this.temperatureTempK; }
            set
            {
                // Positive and negative zero compare equal under ==. Assigning -0.0f while 0.0f is
                // stored returns here, so the field keeps the earlier zero and no notification
                // goes out.
                if (this.temperatureTempK == value)
                    return;
                this.temperatureTempK = value;
                this.RaisePropertyChanged(()=>this.TemperatureTempK);
            }
        }

        /// <summary>
        /// Held independently of TemperatureTempK. Nothing here combines the two or checks them
        /// against each other, so any relation between them must be kept by the code that assigns
        /// them.
        /// </summary>
        public float TemperatureTempB
        {
            get { return this.temperatureTempB; }
            set
            {
                if (this.temperatureTempB == value)
                    return;
                this.temperatureTempB = value;
                this.RaisePropertyChanged(()=>this.TemperatureTempB);
            }
        }

        /// <summary>
        /// Raw stored value with no range check. Negative, zero or infinite floats are all accepted
        /// and shown as given.
        /// </summary>
        public float TemperatureRx
        {
            get { return this.temperatureRx; }
            set
            {
                if (this.temperatureRx == value)
                    return;
                this.temperatureRx = value;
                this.RaisePropertyChanged(()=>this.TemperatureRx);
            }
        }

        /// <summary>
        /// Distinct from TemperatureCalR0 further down. Each has its own backing field and
        /// notification, so updating one leaves the other, and anything bound to it, unchanged.
        /// </summary>
        public float TemperatureR0
        {
            get { return this.temperatureR0; }
            set
            {
                if (this.temperatureR0 == value)
                    return;
                this.temperatureR0 = value;
                this.RaisePropertyChanged(()=>this.TemperatureR0);
            }
        }

        public float TemperatureRtda
        {
            get { return this.temperatureRtda; }
            set
            {
                if (this.temperatureRtda == value)
                    return;
                this.temperatureRtda = value;
                this.RaisePropertyChanged(()=>this.TemperatureRtda);
            }
        }

        /// <summary>
        /// As a ushort this can only hold 0 to 65535. Any narrowing or validation of wider input
        /// has to happen before the setter, which compares with == and stores whatever arrives.
        /// </summary>
        public ushort TemperatureUnit
        {
            get { return this.temperatureUnit; }
            set
            {
                if (this.temperatureUnit == value)
                    return;
                this.temperatureUnit = value;
                this.RaisePropertyChanged(()=>this.TemperatureUnit);
            }
        }

        /// <summary>
        /// Same exact-float rule as the other temperature values. A value differing only in the
        /// last bit still counts as new and refreshes bindings.
        /// </summary>
        public float TemperatureFactor
        {
            get { return this.temperatureFactor; }
            set
            {
                if (this.temperatureFactor == value)
                    return;
                this.temperatureFactor = value;
                this.RaisePropertyChanged(()=>this.TemperatureFactor);
            }
        }

        /// <summary>
        /// The temperature calibration inputs (this one, TemperatureCalR1, TemperatureCalRtda and
        /// TemperatureCalT1) are independent fields. None of these setters reads or updates another
        /// property.
        /// </summary>
        public float TemperatureCalR0
        {
            get { return this.temperatureCalR0; }
            set
            {
                if (this.temperatureCalR0 == value)
                    return;
                this.temperatureCalR0 = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalR0);
            }
        }

        /// <summary>
        /// Stored exactly as assigned. Setting 100.5f then 100.5f again notifies only once, because
        /// the second call returns at the equality check.
        /// </summary>
        public float TemperatureCalR1
        {
            get { return this.temperatureCalR1; }
            set
            {
                if (this.temperatureCalR1 == value)
                    return;
                this.temperatureCalR1 = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalR1);
            }
        }

        /// <summary>
        /// Separate from TemperatureRtda. Two fields with similar names mean a view bound to one
        /// will not see changes made to the other.
        /// </summary>
        public float TemperatureCalRtda
        {
            get { return this.temperatureCalRtda; }
            set
            {
                if (this.temperatureCalRtda == value)
                    return;
                this.temperatureCalRtda = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalRtda);
            }
        }

        /// <summary>
        /// Last member of the temperature group. Like the rest it raises a change notification only
        /// for its own name.
        /// </summary>
        public float TemperatureCalT1
        {
            get { return this.temperatureCalT1; }
            set
            {
                if (this.temperatureCalT1 == value)
                    return;
                this.temperatureCalT1 = value;
                this.RaisePropertyChanged(()=>this.TemperatureCalT1);
            }
        }
        #endregion

        #region 指标数据校准

        /// <summary>
        /// The member name begins with a lower-case letter, and the lambda produces exactly
        /// "pHORPReadCommand". Binding paths must match that case, since MvvmCross matches property
        /// names case-sensitively.
        /// </summary>
        public ReactiveCommand pHORPReadCommand
        {
            get { return this._pHORPReadCommand; }
            set
            {
                if (Object.Equals(this._pHORPReadCommand, value))
                    return;
                this._pHORPReadCommand = value;
                this.RaisePropertyChanged(()=>this.pHORPReadCommand);
            }
        }

        public ReactiveCommand pHORPWriteCommand
        {
            get { return this._pHORPWriteCommand; }
            set
            {
                if (Object.Equals(this._pHORPWriteCommand, value))
                    return;
                this._pHORPWriteCommand = value;
                this.RaisePropertyChanged(()=>this.pHORPWriteCommand);
            }
        }

        /// <summary>
        /// Guarded command slot like the others. Assigning the same instance twice raises nothing,
        /// which keeps bound controls from re-evaluating needlessly.
        /// </summary>
        public ReactiveCommand pHORPRestoreParaCommand
        {
            get { return this._pHORPRestoreParaCommand; }
            set
            {
                if (Object.Equals(this._pHORPRestoreParaCommand, value))
                    return;
                this._pHORPRestoreParaCommand = value;
                this.RaisePropertyChanged(()=>this.pHORPRestoreParaCommand);
            }
        }

        public ReactiveCommand pHORPReadTestDataCommand
        {
            get { return this._pHORPReadTestDataCommand; }
            set
            {
                if (Object.Equals(this._pHORPReadTestDataCommand, value))
                    return;
                this._pHORPReadTestDataCommand = value;
                this.RaisePropertyChanged(()=>this.pHORPReadTestDataCommand);
            }
        }

        /// <summary>
        /// Command slot kept apart from pHORModelPN. Nothing here links this command to that value;
        /// whatever executes it must read the property itself.
        /// </summary>
        public ReactiveCommand pHORPWritePNCommand
        {
            get { return this._pHORPWritePNCommand; }
            set
            {
                if (Object.Equals(this._pHORPWritePNCommand, value))
                    return;
                this._pHORPWritePNCommand = value;
                this.RaisePropertyChanged(()=>this.pHORPWritePNCommand);
            }
        }

        /// <summary>
        /// A uint holds 0 to 4294967295 with no further range check here. For example, 12345 is
        /// stored and notified as-is.
        /// </summary>
        public uint pHORModelPN
        {
            get { return this._pHORModelPN; }
            set
            {
                if (this._pHORModelPN == value)
                    return;
                this._pHORModelPN = value;
                this.RaisePropertyChanged(()=>this.pHORModelPN);
            }
        }

        /// <summary>
        /// The acid and base slope and intercept values are four independent floats. Setting one
        /// does not touch the others or recompute anything.
        /// </summary>
        public float pHAcidSlope
        {
            get { return this._pHAcidSlope; }
            set
            {
                if (this._pHAcidSlope == value)
                    return;
                this._pHAcidSlope = value;
                this.RaisePropertyChanged(()=>this.pHAcidSlope);
            }
        }

        public float pHAcidIntercept
        {
            get { return this._pHAcidIntercept; }
            set
            {
                if (this._pHAcidIntercept == value)
                    return;
                this._pHAcidIntercept = value;
                this.RaisePropertyChanged(()=>this.pHAcidIntercept);
            }
        }

        public float pHBaseSlope
        {
            get { return this._pHBaseSlope; }
            set
            {
                if (this._pHBaseSlope == value)
                    return;
                this._pHBaseSlope = value;
                this.RaisePropertyChanged(()=>this.pHBaseSlope);
            }
        }

        public float pHBaseIntercept
        {
            get { return this._pHBaseIntercept; }
            set
            {
                if (this._pHBaseIntercept == value)
                    return;
                this._pHBaseIntercept = value;
                this.RaisePropertyChanged(()=>this.pHBaseIntercept);
            }
        }

        /// <summary>
        /// Independent of OrpSolution and of pHModuleOrpSlope. Each keeps its own field, so values
        /// shown for one group do not move when the other is updated.
        /// </summary>
        public float OrpSlope
        {
            get { return this.orpSlope; }
            set
            {
                if (this.orpSlope == value)
                    return;
                this.orpSlope = value;
                this.RaisePropertyChanged(()=>this.OrpSlope);
            }
        }

        /// <summary>
        /// A float, whereas OrpCalibSolution below is a ushort. The two are not converted or
        /// synchronised in this code.
        /// </summary>
        public float OrpSolution
        {
            get { return this.orpSolution; }
            set
            {
                if (this.orpSolution == value)
                    return;
                this.orpSolution = value;
                this.RaisePropertyChanged(()=>this.OrpSolution);
            }
        }

        /// <summary>
        /// Exact float equality again. A value read back with tiny rounding differences, say
        /// 0.4140f versus 0.41400003f, still counts as a change and notifies.
        /// </summary>
        public float pH7Voltage
        {
            get { return this._pH7Voltage; }
            set
            {
                if (this._pH7Voltage == value)
                    return;
                this._pH7Voltage = value;
                this.RaisePropertyChanged(()=>this.pH7Voltage);
            }
        }

        /// <summary>
        /// Strings are compared ordinally, so text differing only in letter case, such as "ab1"
        /// versus "AB1", counts as a change. Null compared with any non-null string is also a
        /// change, while null over null returns early.
        /// </summary>
        public string pHORPSerial
        {
            get { return this._pHORPSerial; }
            set
            {
                if (string.Equals(this._pHORPSerial, value, StringComparison.Ordinal))
                    return;
                this._pHORPSerial = value;
                this.RaisePropertyChanged(()=>this.pHORPSerial);
            }
        }

        /// <summary>
        /// Same ordinal, case-sensitive comparison as pHORPSerial. No trimming or normalising
        /// happens, so leading or trailing spaces make a value differ from the stored one.
        /// </summary>
        public string WirelessBaundMac
        {
            get { return this.wirelessBaundMac; }
            set
            {
                if (string.Equals(this.wirelessBaundMac, value, StringComparison.Ordinal))
                    return;
                this.wirelessBaundMac = value;
                this.RaisePropertyChanged(()=>this.WirelessBaundMac);
            }
        }

        /// <summary>
        /// Plain stored float. This property performs no comparison against live readings; it only
        /// keeps and announces the value.
        /// </summary>
        public float pHStableLimit
        {
            get { return this._pHStableLimit; }
            set
            {
                if (this._pHStableLimit == value)
                    return;
                this._pHStableLimit = value;
                this.RaisePropertyChanged(()=>this.pHStableLimit);
            }
        }

        /// <summary>
        /// Command slot. Its executability and behaviour come entirely from the instance assigned,
        /// since the setter only stores the instance and notifies.
        /// </summary>
        public ReactiveCommand CalibratepHCommand
        {
            get { return this.calibratepHCommand; }
            set
            {
                if (Object.Equals(this.calibratepHCommand, value))
                    return;
                this.calibratepHCommand = value;
                this.RaisePropertyChanged(()=>this.CalibratepHCommand);
            }
        }

        public ReactiveCommand MeasurepHCommand
        {
            get { return this.measurepHCommand; }
            set
            {
                if (Object.Equals(this.measurepHCommand, value))
                    return;
                this.measurepHCommand = value;
                this.RaisePropertyChanged(()=>this.MeasurepHCommand);
            }
        }

        /// <summary>
        /// A ushort limits this to 0 to 65535. The paired SetOrpCalSolutionCommand is a separate
        /// property, and setting this value does not run that command.
        /// </summary>
        public ushort OrpCalibSolution
        {
            get { return this.orpCalibSolution; }
            set
            {
                if (this.orpCalibSolution == value)
                    return;
                this.orpCalibSolution = value;
                this.RaisePropertyChanged(()=>this.OrpCalibSolution);
            }
        }

        public ReactiveCommand SetOrpCalSolutionCommand
        {
            get { return this.setOrpCalSolutionCommand; }
            set
            {
                if (Object.Equals(this.setOrpCalSolutionCommand, value))
                    return;
                this.setOrpCalSolutionCommand = value;
                this.RaisePropertyChanged(()=>this.SetOrpCalSolutionCommand);
            }
        }

        /// <summary>
        /// The ORP calibrate and measure commands are kept as two independent slots. Assigning one
        /// does not raise a change for the other.
        /// </summary>
        public ReactiveCommand CalibrateORPCommand
        {
            get { return this.calibrateORPCommand; }
            set
            {
                if (Object.Equals(this.calibrateORPCommand, value))
                    return;
                this.calibrateORPCommand = value;
                this.RaisePropertyChanged(()=>this.CalibrateORPCommand);
            }
        }

        public ReactiveCommand MeasureORPCommand
        {
            get { return this.measureORPCommand; }
            set
            {
                if (Object.Equals(this.measureORPCommand, value))
                    return;
                this.measureORPCommand = value;
                this.RaisePropertyChanged(()=>this.MeasureORPCommand);
            }
        }

        /// <summary>
        /// Start of the pHModule group. These mirror several pH/ORP values under separate fields,
        /// so pHModulepHAcidSlope and pHAcidSlope can differ and each notifies only under its own
        /// name.
        /// </summary>
        public uint pHModuleSysProductNumber
        {
            get { return this._pHModuleSysProductNumber; }
            set
            {
                if (this._pHModuleSysProductNumber == value)
                    return;
                this._pHModuleSysProductNumber = value;
                this.RaisePropertyChanged(()=>this.pHModuleSysProductNumber);
            }
        }

        /// <summary>
        /// Ordinal string guard. Re-reading identical text produces no notification, while a case
        /// change or any different text stores it and notifies.
        /// </summary>
        public string pHModuleSysDeviceName
        {
            get { return this._pHModuleSysDeviceName; }
            set
            {
                if (string.Equals(this._pHModuleSysDeviceName, value, StringComparison.Ordinal))
                    return;
                this._pHModuleSysDeviceName = value;
                this.RaisePropertyChanged(()=>this.pHModuleSysDeviceName);
            }
        }

        public string pHModuleSysSerial
        {
            get { return this._pHModuleSysSerial; }
            set
            {
                if (string.Equals(this._pHModuleSysSerial, value, StringComparison.Ordinal))
                    return;
                this._pHModuleSysSerial = value;
                this.RaisePropertyChanged(()=>this.pHModuleSysSerial);
            }
        }

        /// <summary>
        /// Text field with no parsing. A value is kept as whatever string was assigned, without
        /// splitting it into parts or comparing it numerically.
        /// </summary>
        public string pHModuleSysHardVersion
        {
            get { return this._pHModuleSysHardVersion; }
            set
            {
                if (string.Equals(this._pHModuleSysHardVersion, value, StringComparison.Ordinal))
                    return;
                this._pHModuleSysHardVersion = value;
                this.RaisePropertyChanged(()=>this.pHModuleSysHardVersion);
            }
        }

        public string pHModuleSysSoftVersion
        {
            get { return this._pHModuleSysSoftVersion; }
            set
            {
                if (string.Equals(this._pHModuleSysSoftVersion, value, StringComparison.Ordinal))
                    return;
                this._pHModuleSysSoftVersion = value;
                this.RaisePropertyChanged(()=>this.pHModuleSysSoftVersion);
            }
        }

        /// <summary>
        /// Exact float comparison applies. Updating this does not feed back into pHAcidSlope in the
        /// group above.
        /// </summary>
        public float pHModulepHAcidSlope
        {
            get { return this._pHModulepHAcidSlope; }
            set
            {
                if (this._pHModulepHAcidSlope == value)
                    return;
                this._pHModulepHAcidSlope = value;
                this.RaisePropertyChanged(()=>this.pHModulepHAcidSlope);
            }
        }

        public float pHModulepHAcidIntercept
        {
            get { return this._pHModulepHAcidIntercept; }
            set
            {
                if (this._pHModulepHAcidIntercept == value)
                    return;
                this._pHModulepHAcidIntercept = value;
                this.RaisePropertyChanged(()=>this.pHModulepHAcidIntercept);
            }
        }

        public float pHModulepHBaseSlope
        {
            get { return this._pHModulepHBaseSlope; }
            set
            {
                if (this._pHModulepHBaseSlope == value)
                    return;
                this._pHModulepHBaseSlope = value;
                this.RaisePropertyChanged(()=>this.pHModulepHBaseSlope);
            }
        }

        public float pHModulepHBaseIntercept
        {
            get { return this._pHModulepHBaseIntercept; }
            set
            {
                if (this._pHModulepHBaseIntercept == value)
                    return;
                this._pHModulepHBaseIntercept = value;
                this.RaisePropertyChanged(()=>this.pHModulepHBaseIntercept);
            }
        }

        public float pHModuleOrpSlope
        {
            get { return this._pHModuleOrpSlope; }
            set
            {
                if (this._pHModuleOrpSlope == value)
                    return;
                this._pHModuleOrpSlope = value;
                this.RaisePropertyChanged(()=>this.pHModuleOrpSlope);
            }
        }

        public float pHModuleOrpSolution
        {
            get { return this._pHModuleOrpSolution; }
            set
            {
                if (this._pHModuleOrpSolution == value)
                    return;
                this._pHModuleOrpSolution = value;
                this.RaisePropertyChanged(()=>this.pHModuleOrpSolution);
            }
        }

        /// <summary>
        /// Distinct from pH7Voltage and from pHModulepH7CalibVoltage. The three fields are updated
        /// and notified separately.
        /// </summary>
        public float pHModulepH7Voltage
        {
            get { return this._pHModulepH7Voltage; }
            set
            {
                if (this._pHModulepH7Voltage == value)
                    return;
                this._pHModulepH7Voltage = value;
                this.RaisePropertyChanged(()=>this.pHModulepH7Voltage);
            }
        }

        /// <summary>
        /// One of three calibration voltage floats (7, 4 and 10 in the names), each with its own
        /// field and notification. No check keeps them ordered or consistent with each other.
        /// </summary>
        public float pHModulepH7CalibVoltage
        {
            get { return this._pHModulepH7CalibVoltage; }
            set
            {
                if (this._pHModulepH7CalibVoltage == value)
                    return;
                this._pHModulepH7CalibVoltage = value;
                this.RaisePropertyChanged(()=>this.pHModulepH7CalibVoltage);
            }
        }

        public float pHModulepH4CalibVoltage
        {
            get { return this._pHModulepH4CalibVoltage; }
            set
            {
                if (this._pHModulepH4CalibVoltage == value)
                    return;
                this._pHModulepH4CalibVoltage = value;
                this.RaisePropertyChanged(()=>this.pHModulepH4CalibVoltage);
            }
        }

        public float pHModulepH10CalibVoltage
        {
            get { return this._pHModulepH10CalibVoltage; }
            set
            {
                if (this._pHModulepH10CalibVoltage == value)
                    return;
                this._pHModulepH10CalibVoltage = value;
                this.RaisePropertyChanged(()=>this.pHModulepH10CalibVoltage);
            }
        }

        /// <summary>
        /// Stored as a whole ushort. The setter does no bit masking, so changing any bit gives a
        /// different value and raises a notification.
        /// </summary>
        public ushort pHModuleBTLEConfigFlag
        {
            get { return this._pHModuleBTLEConfigFlag; }
            set
            {
                if (this._pHModuleBTLEConfigFlag == value)
                    return;
                this._pHModuleBTLEConfigFlag = value;
                this.RaisePropertyChanged(()=>this.pHModuleBTLEConfigFlag);
            }
        }

        /// <summary>
        /// A ushort with no scaling here. The integer assigned is exactly what bindings receive.
        /// </summary>
        public ushort pHModuleBatteryLowVoltage10
        {
            get { return this._pHModuleBatteryLowVoltage10; }
            set
            {
                if (this._pHModuleBatteryLowVoltage10 == value)
                    return;
                this._pHModuleBatteryLowVoltage10 = value;
                this.RaisePropertyChanged(()=>this.pHModuleBatteryLowVoltage10);
            }
        }

        /// <summary>
        /// Plain float, independent of TemperatureRx and the other temperature-section values.
        /// </summary>
        public float pHModuleTempRtdCurrent
        {
            get { return this._pHModuleTempRtdCurrent; }
            set
            {
                if (this._pHModuleTempRtdCurrent == value)
                    return;
                this._pHModuleTempRtdCurrent = value;
                this.RaisePropertyChanged(()=>this.pHModuleTempRtdCurrent);
            }
        }

        /// <summary>
        /// Kept apart from TemperatureR0 and TemperatureCalR0. Three similar values live in three
        /// fields, and none updates another.
        /// </summary>
        public float pHModuleTempR0
        {
            get { return this._pHModuleTempR0; }
            set
            {
                if (this._pHModuleTempR0 == value)
                    return;
                this._pHModuleTempR0 = value;
                this.RaisePropertyChanged(()=>this.pHModuleTempR0);
            }
        }

        public float pHModuleTempRtda
        {
            get { return this._pHModuleTempRtda; }
            set
            {
                if (this._pHModuleTempRtda == value)
                    return;
                this._pHModuleTempRtda = value;
                this.RaisePropertyChanged(()=>this.pHModuleTempRtda);
            }
        }
        
        /// <summary>
        /// Integer value kept separate from the float pHModuleBattery. Neither is derived from the
        /// other in this code, so both must be assigned to stay consistent.
        /// </summary>
        public ushort pHModuleBatteryVoltage
        {
            get { return this._pHModuleBatteryVoltage; }
            set
            {
                if (this._pHModuleBatteryVoltage == value)
                    return;
                this._pHModuleBatteryVoltage = value;
                this.RaisePropertyChanged(()=>this.pHModuleBatteryVoltage);
            }
        }

        /// <summary>
        /// Stored as given in a uint, with no conversion. For example, 3600 stays 3600, and values
        /// above 4294967295 cannot be represented.
        /// </summary>
        public uint pHModuleRunTimeSec
        {
            get { return this._pHModuleRunTimeSec; }
            set
            {
                if (this._pHModuleRunTimeSec == value)
                    return;
                this._pHModuleRunTimeSec = value;
                this.RaisePropertyChanged(()=>this.pHModuleRunTimeSec);
            }
        }

        /// <summary>
        /// Float counterpart to pHModuleBatteryVoltage, with the same exact-equality guard.
        /// </summary>
        public float pHModuleBattery
        {
            get { return this._pHModuleBattery; }
            set
            {
                if (this._pHModuleBattery == value)
                    return;
                this._pHModuleBattery = value;
                this.RaisePropertyChanged(()=>this.pHModuleBattery);
            }
        }

        /// <summary>
        /// The module read commands are separate slots. Assigning one leaves the other untouched
        /// and unnotified.
        /// </summary>
        public ReactiveCommand pHModuleSysReadCommand
        {
            get { return this._pHModuleSysReadCommand; }
            set
            {
                if (Object.Equals(this._pHModuleSysReadCommand, value))
                    return;
                this._pHModuleSysReadCommand = value;
                this.RaisePropertyChanged(()=>this.pHModuleSysReadCommand);
            }
        }

        public ReactiveCommand pHModuleParaReadCommand
        {
            get { return this._pHModuleParaReadCommand; }
            set
            {
                if (Object.Equals(this._pHModuleParaReadCommand, value))
                    return;
                this._pHModuleParaReadCommand = value;
                this.RaisePropertyChanged(()=>this.pHModuleParaReadCommand);
            }
        }

        #endregion

        #region Fluorescein calibrate

        /// <summary>
        /// Start of the fluorescein commands. Each follows the same Object.Equals guard, so
        /// re-assigning the same instance does nothing.
        /// </summary>
        public ReactiveCommand FluoresceinReadCommand
        {
            get { return this.fluoresceinReadCommand; }
            set
            {
                if (Object.Equals(this.fluoresceinReadCommand, value))
                    return;
                this.fluoresceinReadCommand = value;
                this.RaisePropertyChanged(()=>this.FluoresceinReadCommand);
            }
        }

        public ReactiveCommand FluoresceinWriteCommand
        {
            get { return this.fluoresceinWriteCommand; }
            set
            {
                if (Object.Equals(this.fluoresceinWriteCommand, value))
                    return;
                this.fluoresceinWriteCommand = value;
                this.RaisePropertyChanged(()=>this.FluoresceinWriteCommand);
            }
        }

        public ReactiveCommand FluoresceinReadAdCommand
        {
            get { return this.fluoresceinReadAdCommand; }
            set
            {
                if (Object.Equals(this.fluoresceinReadAdCommand, value))
                    return;
                this.fluoresceinReadAdCommand = value;
                this.RaisePropertyChanged(()=>this.FluoresceinReadAdCommand);
            }
        }

        /// <summary>
        /// Command slot only. The setter neither executes it nor checks whether it can execute.
        /// </summary>
        public ReactiveCommand FluoresceinAutoCurrentCommand
        {
            get { return this.fluoresceinAutoCurrentCommand; }
            set
            {
                if (Object.Equals(this.fluoresceinAutoCurrentCommand, value))
                    return;
                this.fluoresceinAutoCurrentCommand = value;
                this.RaisePropertyChanged(()=>this.FluoresceinAutoCurrentCommand);
            }
        }

        /// <summary>
        /// The member name is spelled as shown, and the lambda emits that exact spelling. Bindings
        /// must use "FlouoresceinReadSampleCommand" or they will not attach.
        /// </summary>
        public ReactiveCommand FlouoresceinReadSampleCommand
        {
            get { return this.flouoresceinReadSampleCommand; }
            set
            {
                if (Object.Equals(this.flouoresceinReadSampleCommand, value))
                    return;
                this.flouoresceinReadSampleCommand = value;
                this.RaisePropertyChanged(()=>this.FlouoresceinReadSampleCommand);
            }
        }

        /// <summary>
        /// Ordinal string guard, like the pH/ORP text properties. Null over null returns early, and
        /// any other difference notifies.
        /// </summary>
        public string FluoresceinName
        {
            get { return this.fluoresceinName; }
            set
            {
                if (string.Equals(this.fluoresceinName, value, StringComparison.Ordinal))
                    return;
                this.fluoresceinName = value;
                this.RaisePropertyChanged(() => this.FluoresceinName);
            }
        }

        /// <summary>
        /// Exact float equality. The ratio is stored, not computed from the slope or offset values
        /// below.
        /// </summary>
        public float FluoresceinRatio
        {
            get { return this.fluoresceinRatio; }
            set
            {
                if (this.fluoresceinRatio == value)
                    return;
                this.fluoresceinRatio = value;
                this.RaisePropertyChanged(() => this.FluoresceinRatio);
            }
        }

        /// <summary>
        /// Slopes and offsets come as three numbered pairs (0, 1, 2) in separate fields rather than
        /// an array. Updating Slope0 notifies only FluoresceinSlope0, and nothing keeps a pair in
        /// step.
        /// </summary>
        public float FluoresceinSlope0
        {
            get { return this.fluoresceinSlope0; }
            set
            {
                if (this.fluoresceinSlope0 == value)
                    return;
                this.fluoresceinSlope0 = value;
                this.RaisePropertyChanged(() => this.FluoresceinSlope0);
            }
        }

        public float FluoresceinSlope1
        {
            get { return this.fluoresceinSlope1; }
            set
            {
                if (this.fluoresceinSlope1 == value)
                    return;
                this.fluoresceinSlope1 = value;
                this.RaisePropertyChanged(() => this.FluoresceinSlope1);
            }
        }

        public float FluoresceinSlope2
        {
            get { return this.fluoresceinSlope2; }
            set
            {
                if (this.fluoresceinSlope2 == value)
                    return;
                this.fluoresceinSlope2 = value;
                this.RaisePropertyChanged(() => this.FluoresceinSlope2);
            }
        }

        /// <summary>
        /// Offset for index 0, independent of FluoresceinSlope0. Setting either one leaves the
        /// other unchanged.
        /// </summary>
        public float FluoresceinOffset0
        {
            get { return this.fluoresceinOffset0; }
            set
            {
                if (this.fluoresceinOffset0 == value)
                    return;
                this.fluoresceinOffset0 = value;
                this.RaisePropertyChanged(() => this.FluoresceinOffset0);
            }
        }

        public float FluoresceinOffset1
        {
            get { return this.fluoresceinOffset1; }
            set
            {
                if (this.fluoresceinOffset1 == value)
                    return;
                this.fluoresceinOffset1 = value;
                this.RaisePropertyChanged(() => this.FluoresceinOffset1);
            }
        }

        public float FluoresceinOffset2
        {
            get { return this.fluoresceinOffset2; }
            set
            {
                if (this.fluoresceinOffset2 == value)
                    return;
                this.fluoresceinOffset2 = value;
                this.RaisePropertyChanged(() => this.FluoresceinOffset2);
            }
        }

        /// <summary>
        /// Three ushort values numbered 0 to 2, each limited to 0 to 65535. They are compared with
        /// == and notified one at a time.
        /// </summary>
        public ushort Fluoresceins470Di0
        {
            get { return this.fluoresceins470Di0; }
            set
            {
                if (this.fluoresceins470Di0 == value)
                    return;
                this.fluoresceins470Di0 = value;
                this.RaisePropertyChanged(() => this.Fluoresceins470Di0);
            }
        }

        public ushort Fluoresceins470Di1
        {
            get { return this.fluoresceins470Di1; }
            set
            {
                if (this.fluoresceins470Di1 == value)
                    return;
                this.fluoresceins470Di1 = value;
                this.RaisePropertyChanged(() => this.Fluoresceins470Di1);
            }
        }

        /// <summary>
        /// Last of the numbered trio. Like every property in this class, it raises a notification
        /// only when the stored value actually changes.
        /// </summary>
        public ushort Fluoresceins470Di2
        {
            get { return this.fluoresceins470Di2; }
            set
            {
                if (this.fluoresceins470Di2 == value)
                    return;
                this.fluoresceins470Di2 = value;
                this.RaisePropertyChanged(() => this.Fluoresceins470Di2);
            }
        }

        #endregion
    }
}
