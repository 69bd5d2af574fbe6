/*
 * Provides bindable rows for level and corrosion logs, plus a unit holder that keeps its labels in
 * step with unit broadcasts. The row classes share Index, DateTimeString and Battery from a common
 * base and add their own text fields. Every setter returns early on an equal value and otherwise
 * raises PropertyChanged, comparing strings ordinally. MetricUnitViewModel derives length and
 * volume labels from a MetricUnit and falls back to the product's default unit. It re-applies the
 * unit whenever a UnitMessage arrives through the messenger.
 */
using MvvmCross.Plugin.File;
using torsaTix.Cloud;
using torsaTix.Model;
using torsaTix.Mldp;
using torsaTix.Core.Services;
using MvvmCross;
using MvvmCross.ViewModels;
using torsaTix.Shared;
using torsaTix.Shared.Message;

namespace torsaTix.Shared.ViewModels.Level
{
#pragma warning disable IDE1006 // 命名樣式
    /// <summary>
    /// Apart from Index, every row value is a preformatted string, so number and date formatting
    /// must happen before assignment.
    /// </summary>
    public class CorrosionLevelLogItemViewModel : MvxViewModel
#pragma warning restore IDE1006 // 命名樣式
    {
        private int _Index;
        public int Index
        {
            get { return _Index; }
            set
            {
                if (_Index == value) return;
                _Index = value;
                RaisePropertyChanged(() => Index);
            }
        }

        private string _DateTimeString;
        public string DateTimeString
        {
            get { return _DateTimeString; }
            set
            {
                // An ordinal comparison means only exact text changes notify: assigning "12.5"
                // over "12.5" does nothing, while "12.50" raises PropertyChanged.
                if (string.Equals(_DateTimeString, value, System.StringComparison.Ordinal)) return;
                _DateTimeString = value;
                RaisePropertyChanged(() => DateTimeString);
            }
        }

        private string _Battery;
        public string Battery
        {
            get { return _Battery; }
            set
            {
                if (string.Equals(_Battery, value, System.StringComparison.Ordinal)) return;
                _Battery = value;
                RaisePropertyChanged(() => Battery);
            }
        }
    }

    /// <summary>
    /// Level-log row that adds distance and remaining text to the shared fields. Its Preserve
    /// attribute comes from torsaTix.Cloud rather than MvvmCross.
    /// </summary>
    [torsaTix.Cloud.Preserve(AllMembers = true)]
    public class LevelLogItemViewModel : CorrosionLevelLogItemViewModel
    {
        private string _Distance;
        public string Distance
        {
            get { return _Distance; }
            set
            {
                if (string.Equals(_Distance, value, System.StringComparison.Ordinal)) return;
                _Distance = value;
                RaisePropertyChanged(() => Distance);
            }
        }

        private string _Remaining;
        public string Remaining
        {
            get { return _Remaining; }
            set
            {
                if (string.Equals(_Remaining, value, System.StringComparison.Ordinal)) return;
                _Remaining = value;
                RaisePropertyChanged(() => Remaining);
            }
        }
    }

#pragma warning disable IDE1006 // 命名樣式
    /// <summary>
    /// Corrosion-log row that adds corrosion, pitting and temperature text to the shared fields.
    /// </summary>
    public class CorrosionLogItemViewModel : CorrosionLevelLogItemViewModel
#pragma warning restore IDE1006 // 命名樣式
    {
        private string _Corrosion;
        public string Corrosion
        {
            get { return _Corrosion; }
            set
            {
                if (string.Equals(_Corrosion, value, System.StringComparison.Ordinal)) return;
                _Corrosion = value;
                RaisePropertyChanged(() => Corrosion);
            }
        }

        private string _Pitting;
        public string Pitting
        {
            get { return _Pitting; }
            set
            {
                if (string.Equals(_Pitting, value, System.StringComparison.Ordinal)) return;
                _Pitting = value;
                RaisePropertyChanged(() => Pitting);
            }
        }

        private string _Temperature;
        public string Temperature
        {
            get { return _Temperature; }
            set
            {
                if (string.Equals(_Temperature, value, System.StringComparison.Ordinal)) return;
                _Temperature = value;
                RaisePropertyChanged(() => Temperature);
            }
        }
    }

    public class MetricUnitViewModel : MvxViewModel
    {
        readonly MvvmCross.Plugin.Messenger.MvxSubscriptionToken _token; // token 使下面程式碼執行完畢之後，以下兩個變數將會被丟棄，因此未來失去訂閱。
        private string _defaultUnit;
        /// <summary>
        /// Order matters here. _defaultUnit must be set before UpdateUnit, because UpdateUnit falls
        /// back to it. The initial unit is applied before subscribing, so any later UnitMessage
        /// overrides it.
        /// </summary>
        public MetricUnitViewModel(ProductId id, MetricUnit unit, System.Action<MetricUnitViewModel, MetricUnit> onUnitMessage)
        {
            _defaultUnit = id.GetUnit();
            UpdateUnit(unit);
            // The messenger is resolved from the Mvx container, so the IoC provider must be ready
            // before any instance is constructed.
            var messenger = MvvmCross.Mvx.Resolve<MvvmCross.Plugin.Messenger.IMvxMessenger>();
            _token = messenger.Subscribe<UnitMessage>(msg =>
            {
                // onUnitMessage runs before UpdateUnit, so the callback sees this instance still
                // holding the old MetricUnit alongside the new value in its second argument.
                onUnitMessage?.Invoke(this, msg.MetricUnit);
                UpdateUnit(msg.MetricUnit);
            });
        }

        private MetricUnit _MetricUnit;
        public MetricUnit MetricUnit
        {
            get { return _MetricUnit; }
            set
            {
                if (_MetricUnit == value) return;
                _MetricUnit = value;
                RaisePropertyChanged(() => MetricUnit);
            }
        }

        private string _LengthUnit;
        public string LengthUnit
        {
            get { return _LengthUnit; }
            set
            {
                if (string.Equals(_LengthUnit, value, System.StringComparison.Ordinal)) return;
                _LengthUnit = value;
                RaisePropertyChanged(() => LengthUnit);
            }
        }

        private string _VolumeUnit;
        public string VolumeUnit
        {
            get { return _VolumeUnit; }
            set
            {
                if (string.Equals(_VolumeUnit, value, System.StringComparison.Ordinal)) return;
                _VolumeUnit = value;
                RaisePropertyChanged(() => VolumeUnit);
            }
        }

        /// <summary>
        /// Each call sets all three properties. A label falls back to the product default only when
        /// its extension returns string.Empty; a null label stays null.
        /// </summary>
        void UpdateUnit(MetricUnit unit)
        {
            MetricUnit = unit;
            LengthUnit = _MetricUnit.ToLengthUnit();
            // When the fallback applies, LengthUnit is set first to empty and then to the default.
            // Unless it was already empty, bindings therefore receive two change notifications;
            // the same holds for VolumeUnit below.
            if (LengthUnit == string.Empty) LengthUnit = _defaultUnit;
            VolumeUnit = _MetricUnit.ToVolumeUnit();
            if (VolumeUnit == string.Empty) VolumeUnit = _defaultUnit;
        }
    }
}
