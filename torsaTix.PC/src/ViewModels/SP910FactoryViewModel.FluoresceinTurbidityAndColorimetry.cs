/*
 * Holds the bindable state of SP910FactoryViewModel for the members named Fluorescein/Flcn,
 * Turbidity and Colorimetry/Color: float, ushort, byte and int values, a Visibility flag, three
 * ReactiveList collections and many ReactiveCommand slots. Each property pairs a private backing
 * field with a public accessor. The setter returns early when the incoming value equals the stored
 * one; otherwise it stores the value and calls RaisePropertyChanged with the property's own name,
 * so bound views refresh only on real changes. No member here assigns a command or list, talks to
 * a device or checks a range. Every field starts at its type default (0, null or
 * Visibility.Visible) until other code sets it.
 */
using Acr.UserDialogs;
using CsvHelper;
using CsvHelper.Configuration;
using MvvmCross.Platforms.Wpf.Views;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using ReactiveUI;
using ReactiveUI.Legacy;
using System.Net.Sockets;
using System.Windows;

namespace torsaTix.PC.ViewModels
{
    internal partial class SP910FactoryViewModel : ModebusDeviceTabCsvViewModel
    {

        #region Property


        /// <summary>
        /// The backing field starts at 0f, so a bound view shows zero until the property is
        /// assigned. Writing the field directly changes the value without notifying any binding.
        /// </summary>
        private float _fluoresceinSlopeMid;
        public float FluoresceinSlopeMid
        {
            get { return _fluoresceinSlopeMid; }
            // The comparison is exact float equality, with no tolerance. For example, 1.0f
            // followed by 1.0000001f counts as a change, and the event is raised.
            set
            {
                // The early return stops a repeated assignment from raising PropertyChanged again.
                // This matters with two-way bindings: a view writing back the value it just
                // received does not start another round of updates. A stored NaN never equals
                // itself, so assigning NaN over NaN still notifies.
                if (_fluoresceinSlopeMid == value) return;
                _fluoresceinSlopeMid = value;
                // nameof keeps the notified name tied to the property during renames. Bindings
                // match this string to the property path, so a different string would leave views
                // showing stale values.
                RaisePropertyChanged(nameof(FluoresceinSlopeMid));
            }
        }

        /// <summary>
        /// Same notify-on-change pattern as the slope above. This value is stored independently,
        /// and nothing here relates it to FluoresceinSlopeMid or recomputes one from the other.
        /// </summary>
        private float _fluoresceinOffsetMid;
        public float FluoresceinOffsetMid
        {
            get { return _fluoresceinOffsetMid; }
            set
            {
                if (_fluoresceinOffsetMid == value) return;
                _fluoresceinOffsetMid = value;
                RaisePropertyChanged(nameof(FluoresceinOffsetMid));
            }
        }

        /// <summary>
        /// A ushort holds 0 to 65535, so no negative or larger value can reach this field. A bound
        /// text that cannot convert to ushort fails in the binding layer before this setter is
        /// called.
        /// </summary>
        private ushort _fluoresceincS470High;
        public ushort FluoresceincS470High
        {
            get { return _fluoresceincS470High; }
            set
            {
                // Integer equality is exact, so reassigning the same count (e.g. 1200 over 1200)
                // returns here without raising an event.
                if (_fluoresceincS470High == value) return;
                _fluoresceincS470High = value;
                RaisePropertyChanged(nameof(FluoresceincS470High));
            }
        }

        /// <summary>
        /// The name Fluoresceins470DiHigh is used exactly as spelled. Binding paths must match it
        /// character for character, including case, or WPF silently leaves the target unbound.
        /// </summary>
        private ushort _fluoresceins470DiHigh;
        public ushort Fluoresceins470DiHigh
        {
            get { return _fluoresceins470DiHigh; }
            set
            {
                if (_fluoresceins470DiHigh == value) return;
                _fluoresceins470DiHigh = value;
                RaisePropertyChanged(nameof(Fluoresceins470DiHigh));
            }
        }

        /// <summary>
        /// Float slope paired with FluoresceinOffsetHigh below. Both default to 0f and update
        /// separately, so a view can briefly show a new slope next to an old offset.
        /// </summary>
        private float _fluoresceinSlopeHigh;
        public float FluoresceinSlopeHigh
        {
            get { return _fluoresceinSlopeHigh; }
            set
            {
                if (_fluoresceinSlopeHigh == value) return;
                _fluoresceinSlopeHigh = value;
                RaisePropertyChanged(nameof(FluoresceinSlopeHigh));
            }
        }

        /// <summary>
        /// Its setter has the same exact-equality early return as the other float properties in
        /// this class.
        /// </summary>
        private float _fluoresceinOffsetHigh;
        public float FluoresceinOffsetHigh
        {
            get { return _fluoresceinOffsetHigh; }
            set
            {
                if (_fluoresceinOffsetHigh == value) return;
                _fluoresceinOffsetHigh = value;
                RaisePropertyChanged(nameof(FluoresceinOffsetHigh));
            }
        }

        /// <summary>
        /// The three change-limit properties (Low, Mid, High) are independent ushort values. No
        /// ordering between them is enforced here, so Low = 500 with High = 100 is stored as given.
        /// </summary>
        private ushort _fluoresceinChangeLimitLow;
        public ushort FluoresceinChangeLimitLow
        {
            get { return _fluoresceinChangeLimitLow; }
            set
            {
                if (_fluoresceinChangeLimitLow == value) return;
                _fluoresceinChangeLimitLow = value;
                RaisePropertyChanged(nameof(FluoresceinChangeLimitLow));
            }
        }

        /// <summary>
        /// Mid member of the change-limit trio. It keeps the same 0 to 65535 range and the same
        /// notify-on-change behaviour.
        /// </summary>
        private ushort _fluoresceinChangeLimitMid;
        public ushort FluoresceinChangeLimitMid
        {
            get { return _fluoresceinChangeLimitMid; }
            set
            {
                if (_fluoresceinChangeLimitMid == value) return;
                _fluoresceinChangeLimitMid = value;
                RaisePropertyChanged(nameof(FluoresceinChangeLimitMid));
            }
        }

        /// <summary>
        /// High member of the change-limit trio. Assigning 0 is valid and is indistinguishable from
        /// the unset default.
        /// </summary>
        private ushort _fluoresceinChangeLimitHigh;
        public ushort FluoresceinChangeLimitHigh
        {
            get { return _fluoresceinChangeLimitHigh; }
            set
            {
                if (_fluoresceinChangeLimitHigh == value) return;
                _fluoresceinChangeLimitHigh = value;
                RaisePropertyChanged(nameof(FluoresceinChangeLimitHigh));
            }
        }

        /// <summary>
        /// The AutoMin/AutoMax properties are stored separately with no cross-check. For instance,
        /// FluoresceinAutoMinMid = 800 and FluoresceinAutoMaxMid = 200 are both accepted, and each
        /// raises its own event.
        /// </summary>
        private ushort _fluoresceinAutoMinMid;
        public ushort FluoresceinAutoMinMid
        {
            get { return _fluoresceinAutoMinMid; }
            set
            {
                if (_fluoresceinAutoMinMid == value) return;
                _fluoresceinAutoMinMid = value;
                RaisePropertyChanged(nameof(FluoresceinAutoMinMid));
            }
        }

        /// <summary>
        /// Upper value of the Mid pair. Only its own name is notified, so a view that relates min
        /// and max must also observe FluoresceinAutoMinMid.
        /// </summary>
        private ushort _fluoresceinAutoMaxMid;
        public ushort FluoresceinAutoMaxMid
        {
            get { return _fluoresceinAutoMaxMid; }
            set
            {
                if (_fluoresceinAutoMaxMid == value) return;
                _fluoresceinAutoMaxMid = value;
                RaisePropertyChanged(nameof(FluoresceinAutoMaxMid));
            }
        }

        /// <summary>
        /// Min value of the High pair. It follows the same unchecked, independent update rule as
        /// the Mid pair.
        /// </summary>
        private ushort _fluoresceinAutoMinHigh;
        public ushort FluoresceinAutoMinHigh
        {
            get { return _fluoresceinAutoMinHigh; }
            set
            {
                if (_fluoresceinAutoMinHigh == value) return;
                _fluoresceinAutoMinHigh = value;
                RaisePropertyChanged(nameof(FluoresceinAutoMinHigh));
            }
        }

        /// <summary>
        /// Max value of the High pair. Its default of 0 means an unset max compares lower than any
        /// non-zero min.
        /// </summary>
        private ushort _fluoresceinAutoMaxHigh;
        public ushort FluoresceinAutoMaxHigh
        {
            get { return _fluoresceinAutoMaxHigh; }
            set
            {
                if (_fluoresceinAutoMaxHigh == value) return;
                _fluoresceinAutoMaxHigh = value;
                RaisePropertyChanged(nameof(FluoresceinAutoMaxHigh));
            }
        }

        /// <summary>
        /// Visibility.Visible is the enum's zero value, so this flag starts as Visible. Setting
        /// Collapsed removes the bound element from layout, while Hidden keeps its space.
        /// </summary>
        private Visibility _fluoresceinVisibility;
        public Visibility FluoresceinVisibility
        {
            get { return _fluoresceinVisibility; }
            set
            {
                // Enum comparison is by value, so assigning Visible when Visible is already stored
                // raises no event.
                if (_fluoresceinVisibility == value) return;
                _fluoresceinVisibility = value;
                RaisePropertyChanged(nameof(FluoresceinVisibility));
            }
        }

        /// <summary>
        /// The command field is null until assigned. A button bound to a null command has nothing
        /// to execute and stays enabled by WPF's default.
        /// </summary>
        private ReactiveCommand _flcnMeasureCommand;
        public ReactiveCommand FlcnMeasureCommand
        {
            get { return _flcnMeasureCommand; }
            set
            {
                // The static object.Equals returns true when both arguments are the same reference
                // or both are null. If exactly one is null it returns false; otherwise it defers
                // to the first argument's Equals. Replacing null with null, or a command with
                // itself, therefore raises nothing.
                if (Equals(_flcnMeasureCommand, value)) return;
                _flcnMeasureCommand = value;
                RaisePropertyChanged(nameof(FlcnMeasureCommand));
            }
        }

        /// <summary>
        /// Separate command slot with the same null-until-assigned default. Nothing in this class
        /// invokes it or links it to FlcnMeasureCommand.
        /// </summary>
        private ReactiveCommand _flcnCalZeroCommand;
        public ReactiveCommand FlcnCalZeroCommand
        {
            get { return _flcnCalZeroCommand; }
            set
            {
                if (Equals(_flcnCalZeroCommand, value)) return;
                _flcnCalZeroCommand = value;
                RaisePropertyChanged(nameof(FlcnCalZeroCommand));
            }
        }

        /// <summary>
        /// The Set* and Cal* command slots for Low, Mid and High are independent properties.
        /// Nothing here enforces that one runs before the other, or that either is assigned at all.
        /// </summary>
        private ReactiveCommand _flcnSetCalLowSolutionCommand;
        public ReactiveCommand FlcnSetCalLowSolutionCommand
        {
            get { return _flcnSetCalLowSolutionCommand; }
            set
            {
                if (Equals(_flcnSetCalLowSolutionCommand, value)) return;
                _flcnSetCalLowSolutionCommand = value;
                RaisePropertyChanged(nameof(FlcnSetCalLowSolutionCommand));
            }
        }

        /// <summary>
        /// Holds the command instance only. Replacing it notifies the view, which then re-reads the
        /// property and rebinds to the new instance.
        /// </summary>
        private ReactiveCommand _flcnCalLowSolutionCommand;
        public ReactiveCommand FlcnCalLowSolutionCommand
        {
            get { return _flcnCalLowSolutionCommand; }
            set
            {
                if (Equals(_flcnCalLowSolutionCommand, value)) return;
                _flcnCalLowSolutionCommand = value;
                RaisePropertyChanged(nameof(FlcnCalLowSolutionCommand));
            }
        }

        /// <summary>
        /// Same pattern for the Mid slot. A binding to this path sees the change only when a
        /// different instance (or null) is assigned.
        /// </summary>
        private ReactiveCommand _flcnSetCalMidSolutionCommand;
        public ReactiveCommand FlcnSetCalMidSolutionCommand
        {
            get { return _flcnSetCalMidSolutionCommand; }
            set
            {
                if (Equals(_flcnSetCalMidSolutionCommand, value)) return;
                _flcnSetCalMidSolutionCommand = value;
                RaisePropertyChanged(nameof(FlcnSetCalMidSolutionCommand));
            }
        }

        /// <summary>
        /// Paired by name with FlcnSetCalMidSolutionCommand. The two slots share no state in this
        /// class.
        /// </summary>
        private ReactiveCommand _flcnCalMidSolutionCommand;
        public ReactiveCommand FlcnCalMidSolutionCommand
        {
            get { return _flcnCalMidSolutionCommand; }
            set
            {
                if (Equals(_flcnCalMidSolutionCommand, value)) return;
                _flcnCalMidSolutionCommand = value;
                RaisePropertyChanged(nameof(FlcnCalMidSolutionCommand));
            }
        }

        /// <summary>
        /// High slot of the Set* group. Its behaviour matches the Low and Mid slots.
        /// </summary>
        private ReactiveCommand _flcnSetCalHighSolutionCommand;
        public ReactiveCommand FlcnSetCalHighSolutionCommand
        {
            get { return _flcnSetCalHighSolutionCommand; }
            set
            {
                if (Equals(_flcnSetCalHighSolutionCommand, value)) return;
                _flcnSetCalHighSolutionCommand = value;
                RaisePropertyChanged(nameof(FlcnSetCalHighSolutionCommand));
            }
        }

        /// <summary>
        /// Last command slot in the Flcn group. It defaults to null like the others.
        /// </summary>
        private ReactiveCommand _flcnCalHighSolutionCommand;
        public ReactiveCommand FlcnCalHighSolutionCommand
        {
            get { return _flcnCalHighSolutionCommand; }
            set
            {
                if (Equals(_flcnCalHighSolutionCommand, value)) return;
                _flcnCalHighSolutionCommand = value;
                RaisePropertyChanged(nameof(FlcnCalHighSolutionCommand));
            }
        }

        /// <summary>
        /// The three Flcn solution floats start at 0f and accept any float, including negatives,
        /// infinities and NaN. No validation happens at this point.
        /// </summary>
        private float _flcnCalSolutionLow;
        public float FlcnCalSolutionLow
        {
            get { return _flcnCalSolutionLow; }
            set
            {
                // Float precision limits how exactly a value is kept. For example, 0.1f is stored
                // as about 0.100000001, and typing "0.10" after "0.1" parses to the same float, so
                // no event is raised.
                if (_flcnCalSolutionLow == value) return;
                _flcnCalSolutionLow = value;
                RaisePropertyChanged(nameof(FlcnCalSolutionLow));
            }
        }

        /// <summary>
        /// Mid solution value. It is independent of the Low and High values, so no ascending order
        /// is required.
        /// </summary>
        private float _flcnCalSolutionMid;
        public float FlcnCalSolutionMid
        {
            get { return _flcnCalSolutionMid; }
            set
            {
                if (_flcnCalSolutionMid == value) return;
                _flcnCalSolutionMid = value;
                RaisePropertyChanged(nameof(FlcnCalSolutionMid));
            }
        }

        /// <summary>
        /// High solution value. It uses the same exact-equality change check as the other floats.
        /// </summary>
        private float _flcnCalSolutionHigh;
        public float FlcnCalSolutionHigh
        {
            get { return _flcnCalSolutionHigh; }
            set
            {
                if (_flcnCalSolutionHigh == value) return;
                _flcnCalSolutionHigh = value;
                RaisePropertyChanged(nameof(FlcnCalSolutionHigh));
            }
        }


        /// <summary>
        /// The turbidity command slots follow the same null-default, reference-equality pattern as
        /// the Flcn commands above.
        /// </summary>
        private ReactiveCommand _turbidityReadCommand;
        public ReactiveCommand TurbidityReadCommand
        {
            get { return _turbidityReadCommand; }
            set
            {
                if (Equals(_turbidityReadCommand, value)) return;
                _turbidityReadCommand = value;
                RaisePropertyChanged(nameof(TurbidityReadCommand));
            }
        }

        /// <summary>
        /// Separate slot. Assigning a new command instance notifies views even when its behaviour
        /// matches the old one, because equality is decided by object.Equals.
        /// </summary>
        private ReactiveCommand _turbidityWriteCommand;
        public ReactiveCommand TurbidityWriteCommand
        {
            get { return _turbidityWriteCommand; }
            set
            {
                if (Equals(_turbidityWriteCommand, value)) return;
                _turbidityWriteCommand = value;
                RaisePropertyChanged(nameof(TurbidityWriteCommand));
            }
        }

        /// <summary>
        /// Another independent command slot with no relation to the read or write slots enforced
        /// here.
        /// </summary>
        private ReactiveCommand _turbidityReadAdCommand;
        public ReactiveCommand TurbidityReadAdCommand
        {
            get { return _turbidityReadAdCommand; }
            set
            {
                if (Equals(_turbidityReadAdCommand, value)) return;
                _turbidityReadAdCommand = value;
                RaisePropertyChanged(nameof(TurbidityReadAdCommand));
            }
        }

        /// <summary>
        /// Command slot, null until assigned, with change notification on replacement.
        /// </summary>
        private ReactiveCommand _turbidityAutoCurrentCommand;
        public ReactiveCommand TurbidityAutoCurrentCommand
        {
            get { return _turbidityAutoCurrentCommand; }
            set
            {
                if (Equals(_turbidityAutoCurrentCommand, value)) return;
                _turbidityAutoCurrentCommand = value;
                RaisePropertyChanged(nameof(TurbidityAutoCurrentCommand));
            }
        }

        /// <summary>
        /// This command slot sits next to TurbiditySampleIndex, but the two are not coupled in this
        /// class.
        /// </summary>
        private ReactiveCommand _turbidityReadSampleCommand;
        public ReactiveCommand TurbidityReadSampleCommand
        {
            get { return _turbidityReadSampleCommand; }
            set
            {
                if (Equals(_turbidityReadSampleCommand, value)) return;
                _turbidityReadSampleCommand = value;
                RaisePropertyChanged(nameof(TurbidityReadSampleCommand));
            }
        }

        /// <summary>
        /// An int index with no bounds check, so -1 or values past any list length are stored as
        /// given. The default is 0.
        /// </summary>
        private int _turbiditySampleIndex;
        public int TurbiditySampleIndex
        {
            get { return _turbiditySampleIndex; }
            set
            {
                if (_turbiditySampleIndex == value) return;
                _turbiditySampleIndex = value;
                RaisePropertyChanged(nameof(TurbiditySampleIndex));
            }
        }

        /// <summary>
        /// Low slope for turbidity. It starts at 0f, and with its offset it forms one of two
        /// independently stored Low/High pairs.
        /// </summary>
        private float _turbiditySlopeLow;
        public float TurbiditySlopeLow
        {
            get { return _turbiditySlopeLow; }
            set
            {
                if (_turbiditySlopeLow == value) return;
                _turbiditySlopeLow = value;
                RaisePropertyChanged(nameof(TurbiditySlopeLow));
            }
        }

        /// <summary>
        /// Low offset. Updating it does not notify TurbiditySlopeLow or any derived value.
        /// </summary>
        private float _turbidityOffsetLow;
        public float TurbidityOffsetLow
        {
            get { return _turbidityOffsetLow; }
            set
            {
                if (_turbidityOffsetLow == value) return;
                _turbidityOffsetLow = value;
                RaisePropertyChanged(nameof(TurbidityOffsetLow));
            }
        }

        /// <summary>
        /// High slope. It follows the same float rules as TurbiditySlopeLow.
        /// </summary>
        private float _turbiditySlopeHigh;
        public float TurbiditySlopeHigh
        {
            get { return _turbiditySlopeHigh; }
            set
            {
                if (_turbiditySlopeHigh == value) return;
                _turbiditySlopeHigh = value;
                RaisePropertyChanged(nameof(TurbiditySlopeHigh));
            }
        }

        /// <summary>
        /// High offset. Only this name is raised when it changes.
        /// </summary>
        private float _turbidityOffsetHigh;
        public float TurbidityOffsetHigh
        {
            get { return _turbidityOffsetHigh; }
            set
            {
                if (_turbidityOffsetHigh == value) return;
                _turbidityOffsetHigh = value;
                RaisePropertyChanged(nameof(TurbidityOffsetHigh));
            }
        }

        /// <summary>
        /// TurbidityMin and TurbidityMax are unrelated in code. Min = 50f with Max = 10f is
        /// accepted without complaint.
        /// </summary>
        private float _turbidityMin;
        public float TurbidityMin
        {
            get { return _turbidityMin; }
            set
            {
                if (_turbidityMin == value) return;
                _turbidityMin = value;
                RaisePropertyChanged(nameof(TurbidityMin));
            }
        }

        /// <summary>
        /// The float max defaults to 0f, the same as TurbidityMin, so both read equal until set.
        /// </summary>
        private float _turbidityMax;
        public float TurbidityMax
        {
            get { return _turbidityMax; }
            set
            {
                if (_turbidityMax == value) return;
                _turbidityMax = value;
                RaisePropertyChanged(nameof(TurbidityMax));
            }
        }



        /// <summary>
        /// A byte holds 0 to 255, so a number such as 300 cannot be stored here. A bound text of
        /// "300" fails conversion before reaching the setter.
        /// </summary>
        private byte _turbidityLedNumLow;
        public byte TurbidityLedNumLow
        {
            get { return _turbidityLedNumLow; }
            set
            {
                if (_turbidityLedNumLow == value) return;
                _turbidityLedNumLow = value;
                RaisePropertyChanged(nameof(TurbidityLedNumLow));
            }
        }

        /// <summary>
        /// Byte value paired by name with TurbidityLedNumLow. The two are set and notified
        /// separately.
        /// </summary>
        private byte _turbidityPdNumLow;
        public byte TurbidityPdNumLow
        {
            get { return _turbidityPdNumLow; }
            set
            {
                if (_turbidityPdNumLow == value) return;
                _turbidityPdNumLow = value;
                RaisePropertyChanged(nameof(TurbidityPdNumLow));
            }
        }

        /// <summary>
        /// The ushort current for the Low group ranges from 0 to 65535 and defaults to 0.
        /// </summary>
        private ushort _turbidityLedCurrentLow;
        public ushort TurbidityLedCurrentLow
        {
            get { return _turbidityLedCurrentLow; }
            set
            {
                if (_turbidityLedCurrentLow == value) return;
                _turbidityLedCurrentLow = value;
                RaisePropertyChanged(nameof(TurbidityLedCurrentLow));
            }
        }


        /// <summary>
        /// The High group mirrors the Low group: a byte LED number, a byte PD number and a ushort
        /// current, each with its own notification.
        /// </summary>
        private byte _turbidityLedNumHigh;
        public byte TurbidityLedNumHigh
        {
            get { return _turbidityLedNumHigh; }
            set
            {
                if (_turbidityLedNumHigh == value) return;
                _turbidityLedNumHigh = value;
                RaisePropertyChanged(nameof(TurbidityLedNumHigh));
            }
        }

        /// <summary>
        /// Byte value for the High group with the same 0 to 255 range.
        /// </summary>
        private byte _turbidityPdNumHigh;
        public byte TurbidityPdNumHigh
        {
            get { return _turbidityPdNumHigh; }
            set
            {
                if (_turbidityPdNumHigh == value) return;
                _turbidityPdNumHigh = value;
                RaisePropertyChanged(nameof(TurbidityPdNumHigh));
            }
        }

        /// <summary>
        /// High-group current. Changing it leaves TurbidityLedCurrentLow untouched.
        /// </summary>
        private ushort _turbidityLedCurrentHigh;
        public ushort TurbidityLedCurrentHigh
        {
            get { return _turbidityLedCurrentHigh; }
            set
            {
                if (_turbidityLedCurrentHigh == value) return;
                _turbidityLedCurrentHigh = value;
                RaisePropertyChanged(nameof(TurbidityLedCurrentHigh));
            }
        }


        /// <summary>
        /// The cal-limit Low/High pair is not ordered by this code, and each side keeps its own
        /// ushort range.
        /// </summary>
        private ushort _turbidityCalLimitLow;
        public ushort TurbidityCalLimitLow
        {
            get { return _turbidityCalLimitLow; }
            set
            {
                if (_turbidityCalLimitLow == value) return;
                _turbidityCalLimitLow = value;
                RaisePropertyChanged(nameof(TurbidityCalLimitLow));
            }
        }

        /// <summary>
        /// High cal limit. It defaults to 0 like the Low limit.
        /// </summary>
        private ushort _turbidityCalLimitHigh;
        public ushort TurbidityCalLimitHigh
        {
            get { return _turbidityCalLimitHigh; }
            set
            {
                if (_turbidityCalLimitHigh == value) return;
                _turbidityCalLimitHigh = value;
                RaisePropertyChanged(nameof(TurbidityCalLimitHigh));
            }
        }

        /// <summary>
        /// Low-group AutoMin. Like the fluorescein pairs, it may exceed TurbidityAutoMaxLow without
        /// being rejected.
        /// </summary>
        private ushort _turbidityAutoMinLow;
        public ushort TurbidityAutoMinLow
        {
            get { return _turbidityAutoMinLow; }
            set
            {
                if (_turbidityAutoMinLow == value) return;
                _turbidityAutoMinLow = value;
                RaisePropertyChanged(nameof(TurbidityAutoMinLow));
            }
        }

        /// <summary>
        /// Low-group AutoMax. Assigning it raises only TurbidityAutoMaxLow.
        /// </summary>
        private ushort _turbidityAutoMaxLow;
        public ushort TurbidityAutoMaxLow
        {
            get { return _turbidityAutoMaxLow; }
            set
            {
                if (_turbidityAutoMaxLow == value) return;
                _turbidityAutoMaxLow = value;
                RaisePropertyChanged(nameof(TurbidityAutoMaxLow));
            }
        }

        /// <summary>
        /// High-group AutoMin. It has the same independent, unchecked behaviour.
        /// </summary>
        private ushort _turbidityAutoMinHigh;
        public ushort TurbidityAutoMinHigh
        {
            get { return _turbidityAutoMinHigh; }
            set
            {
                if (_turbidityAutoMinHigh == value) return;
                _turbidityAutoMinHigh = value;
                RaisePropertyChanged(nameof(TurbidityAutoMinHigh));
            }
        }

        /// <summary>
        /// High-group AutoMax, with the same 0 to 65535 range.
        /// </summary>
        private ushort _turbidityAutoMaxHigh;
        public ushort TurbidityAutoMaxHigh
        {
            get { return _turbidityAutoMaxHigh; }
            set
            {
                if (_turbidityAutoMaxHigh == value) return;
                _turbidityAutoMaxHigh = value;
                RaisePropertyChanged(nameof(TurbidityAutoMaxHigh));
            }
        }

        /// <summary>
        /// The ushort Di values for Low and High are stored with names used as they stand. Bindings
        /// must spell them exactly.
        /// </summary>
        private ushort _turbidityDiLow;
        public ushort TurbidityDiLow
        {
            get { return _turbidityDiLow; }
            set
            {
                if (_turbidityDiLow == value) return;
                _turbidityDiLow = value;
                RaisePropertyChanged(nameof(TurbidityDiLow));
            }
        }

        /// <summary>
        /// High Di value. It is separate from TurbidityDiLow.
        /// </summary>
        private ushort _turbidityDiHigh;
        public ushort TurbidityDiHigh
        {
            get { return _turbidityDiHigh; }
            set
            {
                if (_turbidityDiHigh == value) return;
                _turbidityDiHigh = value;
                RaisePropertyChanged(nameof(TurbidityDiHigh));
            }
        }


        /// <summary>
        /// The measurement and calibration command slots for turbidity start here. Each is null
        /// until code assigns an instance.
        /// </summary>
        private ReactiveCommand _turbidityMeasureCommand;
        public ReactiveCommand TurbidityMeasureCommand
        {
            get { return _turbidityMeasureCommand; }
            set
            {
                if (Equals(_turbidityMeasureCommand, value)) return;
                _turbidityMeasureCommand = value;
                RaisePropertyChanged(nameof(TurbidityMeasureCommand));
            }
        }

        private ReactiveCommand _turbidityCalZeroCommand;
        public ReactiveCommand TurbidityCalZeroCommand
        {
            get { return _turbidityCalZeroCommand; }
            set
            {
                if (Equals(_turbidityCalZeroCommand, value)) return;
                _turbidityCalZeroCommand = value;
                RaisePropertyChanged(nameof(TurbidityCalZeroCommand));
            }
        }

        /// <summary>
        /// Turbidity has only Low and High solution slots, with no Mid counterpart to the Flcn
        /// group.
        /// </summary>
        private ReactiveCommand _turbiditySetCalLowSolutionCommand;
        public ReactiveCommand TurbiditySetCalLowSolutionCommand
        {
            get { return _turbiditySetCalLowSolutionCommand; }
            set
            {
                if (Equals(_turbiditySetCalLowSolutionCommand, value)) return;
                _turbiditySetCalLowSolutionCommand = value;
                RaisePropertyChanged(nameof(TurbiditySetCalLowSolutionCommand));
            }
        }

        /// <summary>
        /// Paired by name with TurbiditySetCalLowSolutionCommand and stored independently.
        /// </summary>
        private ReactiveCommand _turbidityCalLowSolutionCommand;
        public ReactiveCommand TurbidityCalLowSolutionCommand
        {
            get { return _turbidityCalLowSolutionCommand; }
            set
            {
                if (Equals(_turbidityCalLowSolutionCommand, value)) return;
                _turbidityCalLowSolutionCommand = value;
                RaisePropertyChanged(nameof(TurbidityCalLowSolutionCommand));
            }
        }

        /// <summary>
        /// High Set* slot, with the same reference-based change check.
        /// </summary>
        private ReactiveCommand _turbiditySetCalHighSolutionCommand;
        public ReactiveCommand TurbiditySetCalHighSolutionCommand
        {
            get { return _turbiditySetCalHighSolutionCommand; }
            set
            {
                if (Equals(_turbiditySetCalHighSolutionCommand, value)) return;
                _turbiditySetCalHighSolutionCommand = value;
                RaisePropertyChanged(nameof(TurbiditySetCalHighSolutionCommand));
            }
        }

        /// <summary>
        /// High Cal* slot and the last turbidity command.
        /// </summary>
        private ReactiveCommand _turbidityCalHighSolutionCommand;
        public ReactiveCommand TurbidityCalHighSolutionCommand
        {
            get { return _turbidityCalHighSolutionCommand; }
            set
            {
                if (Equals(_turbidityCalHighSolutionCommand, value)) return;
                _turbidityCalHighSolutionCommand = value;
                RaisePropertyChanged(nameof(TurbidityCalHighSolutionCommand));
            }
        }

        /// <summary>
        /// Low and High solution floats. They accept any float and start at 0f.
        /// </summary>
        private float _turbidityCalSolutionLow;
        public float TurbidityCalSolutionLow
        {
            get { return _turbidityCalSolutionLow; }
            set
            {
                if (_turbidityCalSolutionLow == value) return;
                _turbidityCalSolutionLow = value;
                RaisePropertyChanged(nameof(TurbidityCalSolutionLow));
            }
        }

        /// <summary>
        /// High solution value, not required to be greater than TurbidityCalSolutionLow.
        /// </summary>
        private float _turbidityCalSolutionHigh;
        public float TurbidityCalSolutionHigh
        {
            get { return _turbidityCalSolutionHigh; }
            set
            {
                if (_turbidityCalSolutionHigh == value) return;
                _turbidityCalSolutionHigh = value;
                RaisePropertyChanged(nameof(TurbidityCalSolutionHigh));
            }
        }


        /// <summary>
        /// The setter fires only when the whole ReactiveList instance is replaced. Adding, removing
        /// or editing items inside the list does not pass through here; those changes reach views
        /// through the list's own collection-change events.
        /// </summary>
        private ReactiveList<Sp910ColorMethod> _colorimetryDefaultMethodList;
        public ReactiveList<Sp910ColorMethod> ColorimetryDefaultMethodList
        {
            get { return _colorimetryDefaultMethodList; }
            set
            {
                // This compares through the getter rather than the field; both return the same
                // reference, so the result is identical. Reassigning the same list raises nothing,
                // and assigning null over an existing list notifies.
                if (Equals(ColorimetryDefaultMethodList, value)) return;
                _colorimetryDefaultMethodList = value;
                RaisePropertyChanged(nameof(ColorimetryDefaultMethodList));
            }
        }

        /// <summary>
        /// The list field is null until assigned, so an ItemsControl bound to it shows no items.
        /// </summary>
        private ReactiveList<Sp910ColorLed> _colorimetryLedList;
        public ReactiveList<Sp910ColorLed> ColorimetryLedList
        {
            get { return _colorimetryLedList; }
            set
            {
                if (Equals(ColorimetryLedList, value)) return;
                _colorimetryLedList = value;
                RaisePropertyChanged(nameof(ColorimetryLedList));
            }
        }

        /// <summary>
        /// Separate list of Sp910ColorMethod3Led items. It is independent of
        /// ColorimetryDefaultMethodList even where their items might overlap.
        /// </summary>
        private ReactiveList<Sp910ColorMethod3Led> _colorimetryDefaultMethod3LedList;
        public ReactiveList<Sp910ColorMethod3Led> ColorimetryDefaultMethod3LedList
        {
            get { return _colorimetryDefaultMethod3LedList; }
            set
            {
                if (Equals(ColorimetryDefaultMethod3LedList, value)) return;
                _colorimetryDefaultMethod3LedList = value;
                RaisePropertyChanged(nameof(ColorimetryDefaultMethod3LedList));
            }
        }

        /// <summary>
        /// The property name ends in "Commad" as spelled. XAML binding paths must match it exactly,
        /// and a mismatch shows up only as a runtime binding trace message.
        /// </summary>
        private ReactiveCommand _readDefaultMethodCommad;
        public ReactiveCommand ReadDefaultMethodCommad
        {
            get { return _readDefaultMethodCommad; }
            set
            {
                if (Equals(_readDefaultMethodCommad, value)) return;
                _readDefaultMethodCommad = value;
                RaisePropertyChanged(nameof(ReadDefaultMethodCommad));
            }
        }

        /// <summary>
        /// Write slot paired by name with ReadDefaultMethodCommad. The two commands share no state
        /// in this class.
        /// </summary>
        private ReactiveCommand _writeDefaultMethodCommad;
        public ReactiveCommand WriteDefaultMethodCommad
        {
            get { return _writeDefaultMethodCommad; }
            set
            {
                if (Equals(_writeDefaultMethodCommad, value)) return;
                _writeDefaultMethodCommad = value;
                RaisePropertyChanged(nameof(WriteDefaultMethodCommad));
            }
        }

        /// <summary>
        /// Read slot for the 3Led list, using the same spelling rule for bindings.
        /// </summary>
        private ReactiveCommand _readDefaultMethod3LedCommad;
        public ReactiveCommand ReadDefaultMethod3LedCommad
        {
            get { return _readDefaultMethod3LedCommad; }
            set
            {
                if (Equals(_readDefaultMethod3LedCommad, value)) return;
                _readDefaultMethod3LedCommad = value;
                RaisePropertyChanged(nameof(ReadDefaultMethod3LedCommad));
            }
        }

        /// <summary>
        /// Write slot for the 3Led list, null until assigned.
        /// </summary>
        private ReactiveCommand _writeDefaultMethod3LedCommad;
        public ReactiveCommand WriteDefaultMethod3LedCommad
        {
            get { return _writeDefaultMethod3LedCommad; }
            set
            {
                if (Equals(_writeDefaultMethod3LedCommad, value)) return;
                _writeDefaultMethod3LedCommad = value;
                RaisePropertyChanged(nameof(WriteDefaultMethod3LedCommad));
            }
        }

        /// <summary>
        /// This name also ends in "Commad", while WriteColorLedCommand below is spelled "Command",
        /// so bindings for the pair use different suffixes.
        /// </summary>
        private ReactiveCommand _readColorLedCommad;
        public ReactiveCommand ReadColorLedCommad
        {
            get { return _readColorLedCommad; }
            set
            {
                if (Equals(_readColorLedCommad, value)) return;
                _readColorLedCommad = value;
                RaisePropertyChanged(nameof(ReadColorLedCommad));
            }
        }

        /// <summary>
        /// Write slot for ColorimetryLedList, with the same reference-equality change check.
        /// </summary>
        private ReactiveCommand _writeColorLedCommand;
        public ReactiveCommand WriteColorLedCommand
        {
            get { return _writeColorLedCommand; }
            set
            {
                if (Equals(_writeColorLedCommand, value)) return;
                _writeColorLedCommand = value;
                RaisePropertyChanged(nameof(WriteColorLedCommand));
            }
        }

        /// <summary>
        /// The Color*CurMethod command slots are independent properties. No call order among set,
        /// zero and measure is enforced here.
        /// </summary>
        private ReactiveCommand _colorSetCurMethodCommand;
        public ReactiveCommand ColorSetCurMethodCommand
        {
            get { return _colorSetCurMethodCommand; }
            set
            {
                if (Equals(_colorSetCurMethodCommand, value)) return;
                _colorSetCurMethodCommand = value;
                RaisePropertyChanged(nameof(ColorSetCurMethodCommand));
            }
        }

        /// <summary>
        /// Zero slot, null until assigned.
        /// </summary>
        private ReactiveCommand _colorZeroCurMethodCommand;
        public ReactiveCommand ColorZeroCurMethodCommand
        {
            get { return _colorZeroCurMethodCommand; }
            set
            {
                if (Equals(_colorZeroCurMethodCommand, value)) return;
                _colorZeroCurMethodCommand = value;
                RaisePropertyChanged(nameof(ColorZeroCurMethodCommand));
            }
        }

        /// <summary>
        /// Measure slot. Replacing it notifies views bound to this name only.
        /// </summary>
        private ReactiveCommand _colorMeasureCurMethodCommand;
        public ReactiveCommand ColorMeasureCurMethodCommand
        {
            get { return _colorMeasureCurMethodCommand; }
            set
            {
                if (Equals(_colorMeasureCurMethodCommand, value)) return;
                _colorMeasureCurMethodCommand = value;
                RaisePropertyChanged(nameof(ColorMeasureCurMethodCommand));
            }
        }

        /// <summary>
        /// Blank-calibration slot with the same null default and notify-on-replace rule.
        /// </summary>
        private ReactiveCommand _colorCalBlankCommand;
        public ReactiveCommand ColorCalBlankCommand
        {
            get { return _colorCalBlankCommand; }
            set
            {
                if (Equals(_colorCalBlankCommand, value)) return;
                _colorCalBlankCommand = value;
                RaisePropertyChanged(nameof(ColorCalBlankCommand));
            }
        }

        /// <summary>
        /// Sample-value slot. It is stored independently of ColorCalSlopeCommand.
        /// </summary>
        private ReactiveCommand _colorSetSampleValueCommand;
        public ReactiveCommand ColorSetSampleValueCommand
        {
            get { return _colorSetSampleValueCommand; }
            set
            {
                if (Equals(_colorSetSampleValueCommand, value)) return;
                _colorSetSampleValueCommand = value;
                RaisePropertyChanged(nameof(ColorSetSampleValueCommand));
            }
        }

        /// <summary>
        /// Slope slot. Nothing here requires ColorSetSampleValueCommand to have run first.
        /// </summary>
        private ReactiveCommand _colorCalSlopeCommand;
        public ReactiveCommand ColorCalSlopeCommand
        {
            get { return _colorCalSlopeCommand; }
            set
            {
                if (Equals(_colorCalSlopeCommand, value)) return;
                _colorCalSlopeCommand = value;
                RaisePropertyChanged(nameof(ColorCalSlopeCommand));
            }
        }

        /// <summary>
        /// Last command slot in the class. It follows the same pattern as every other
        /// ReactiveCommand property in this file.
        /// </summary>
        private ReactiveCommand _colorSetDefaultCommand;
        public ReactiveCommand ColorSetDefaultCommand
        {
            get { return _colorSetDefaultCommand; }
            set
            {
                if (Equals(_colorSetDefaultCommand, value)) return;
                _colorSetDefaultCommand = value;
                RaisePropertyChanged(nameof(ColorSetDefaultCommand));
            }
        }

        #endregion
    }
}
