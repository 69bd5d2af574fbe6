/*
 * Reads the probe's calibration settings and exposes them as bindable properties on the diagnosis
 * screen. LoadDiagnosisAsync fetches a CalSetting from the ST720 master, or keeps a default one
 * when no master is present. It copies the slope, range, calibration value, Vi, Vv and Rg into K,
 * A, B, C, D and G. It also stores the setting on the ST720 model that this view model returns as
 * its Probe.
 */
using System.Threading.Tasks;
using torsaTix.Modbus;
using torsaTix.Core.Resources;
using MvvmCross;
using torsaTix.Model;

namespace torsaTix.Core.ViewModels
{
    [Preserve(AllMembers = true)]
    public class ST720DiagnosisViewModel : ProbeDiagnosisViewModel
    {
        /// <summary>
        /// Built once from the page's product name and id, and returned through the Probe override
        /// so the base class works with it.
        /// </summary>
        private readonly ST720 _st720;
        private float _k;
        private ushort _g;
        private float _a;
        private float _b;
        private float _c;
        private float _d;

        public ST720DiagnosisViewModel(ProbeModbusMaster ble, DevicePageParameter param) : base(ble,param)
        {
            _st720 = new ST720(param.ProductName, ProductId);
        }

        /// <summary>
        /// Hides the base property with a cast to ST720ModbusBleMaster; a null base master stays
        /// null.
        /// </summary>
        public ST720ModbusBleMaster ModbusRtuMaster => (ST720ModbusBleMaster)base.ModbusRtuMaster;
        protected override Model.Probe Probe => _st720;

        public override async Task LoadDiagnosisAsync()
        {
            // With no master, a default CalSetting is used, so every property is set from its
            // default field values.
            CalSetting setting = new CalSetting();
            if (ModbusRtuMaster != null)
            {
                setting = await ModbusRtuMaster.GetCalSettingAsync();
            }

            K = setting.Slope;
            A = setting.measureRange;
            B = setting.calibValue;
            C = setting.Vi;
            D = setting.Vv;
            G = setting.Rg;
            // The fetched setting is kept on the ST720 model so it travels with Probe.
            _st720.CalSetting = setting;
        }

        public float K
        {
            get { return _k; }
            set
            {
                // Exact float comparison: NaN never equals itself, so assigning NaN raises
                // PropertyChanged every time.
                if (_k == value) return;
                _k = value;
                RaisePropertyChanged(() => K);
            }
        }

        public ushort G
        {
            get { return _g; }
            set
            {
                if (_g == value) return;
                _g = value;
                RaisePropertyChanged(() => G);
            }
        }

        public float A
        {
            get { return _a; }
            set
            {
                if (_a == value) return;
                _a = value;
                RaisePropertyChanged(() => A);
            }
        }

        public float B
        {
            get { return _b; }
            set
            {
                if (_b == value) return;
                _b = value;
                RaisePropertyChanged(() => B);
            }
        }

        public float C
        {
            get { return _c; }
            set
            {
                if (_c == value) return;
                _c = value;
                RaisePropertyChanged(() => C);
            }
        }

        public float D
        {
            get { return _d; }
            set
            {
                if (_d == value) return;
                _d = value;
                RaisePropertyChanged(() => D);
            }
        }
    }
}
