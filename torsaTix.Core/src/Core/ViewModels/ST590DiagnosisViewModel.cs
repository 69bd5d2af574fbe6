/*
 * Reads probe diagnostic values over a Modbus master and exposes them as bindable string
 * properties. Every setter compares the new value ordinally with the old one and returns early
 * when they match, so change notifications fire only on real changes. LoadDiagnosisAsync first
 * reads whether an extension probe is present. It then reads twelve parameters and a current for
 * the main unit. Only when the extension flag is true does it also read eight parameters, four
 * currents, a dark value and a current for the extension.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using torsaTix.Modbus;
using torsaTix.Model;
using ST590 = torsaTix.Model.ST500;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// ST590 views model
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class ST590DiagnosisViewModel : ProbeDiagnosisViewModel
    {
        /// <summary>
        /// Backing field for ST590mA, filled by LoadDiagnosisAsync from the first element of
        /// ST590GetCurrentmA.
        /// </summary>
        private string st590mA;
        /// <summary>
        /// string.Equals with Ordinal treats two nulls as equal, so assigning null while the field
        /// is still null raises no event. Assigning the same text twice raises one event, not two.
        /// </summary>
        public string ST590mA
        {
            // Returns the stored text, which is null until LoadDiagnosisAsync has filled it.
            get => st590mA;
            set
            {
                if (string.Equals(st590mA, value, StringComparison.Ordinal))
                {
                    return;
                }

                st590mA = value;
                // Runs after the field is written, so a handler reading ST590mA during the event
                // sees the new value.
                RaisePropertyChanged(() => ST590mA);
            }
        }


        private string st590ct365;
        /// <summary>
        /// Filled from paras[0] of ST590GetParas, formatted with the default ToString.
        /// </summary>
        public string ST590CT365
        {
            get => st590ct365;
            set
            {
                if (string.Equals(st590ct365, value, StringComparison.Ordinal))
                {
                    return;
                }

                st590ct365 = value;
                RaisePropertyChanged(() => ST590CT365);
            }
        }

        private string st590cs365;
        /// <summary>
        /// Filled from paras[1]; like the other parameter properties, it is refreshed on every
        /// load.
        /// </summary>
        public string ST590CS365
        {
            get => st590cs365;
            set
            {
                if (string.Equals(st590cs365, value, StringComparison.Ordinal))
                {
                    return;
                }

                st590cs365 = value;
                RaisePropertyChanged(() => ST590CS365);
            }
        }
        private string st590ct420;
        /// <summary>
        /// Filled from paras[2].
        /// </summary>
        public string ST590CT420
        {
            get => st590ct420;
            set
            {
                if (string.Equals(st590ct420, value, StringComparison.Ordinal))
                {
                    return;
                }

                st590ct420 = value;
                RaisePropertyChanged(() => ST590CT420);
            }
        }

        private string st590cs420;
        /// <summary>
        /// Filled from paras[3].
        /// </summary>
        public string ST590CS420
        {
            get => st590cs420;
            set
            {
                if (string.Equals(st590cs420, value, StringComparison.Ordinal))
                {
                    return;
                }

                st590cs420 = value;
                RaisePropertyChanged(() => ST590CS420);
            }
        }

        private string st590t365Di;
        /// <summary>
        /// Filled from paras[4].
        /// </summary>
        public string ST590T365DI
        {
            get => st590t365Di;
            set
            {
                if (string.Equals(st590t365Di, value, StringComparison.Ordinal))
                {
                    return;
                }

                st590t365Di = value;
                RaisePropertyChanged(() => ST590T365DI);
            }
        }

        private string st590s365Di;
        /// <summary>
        /// Filled from paras[5].
        /// </summary>
        public string ST590S365DI
        {
            get => st590s365Di;
            set
            {
                if (string.Equals(st590s365Di, value, StringComparison.Ordinal))
                {
                    return;
                }

                st590s365Di = value;
                RaisePropertyChanged(() => ST590S365DI);
            }
        }

        private string st590t420Di;
        /// <summary>
        /// Filled from paras[6].
        /// </summary>
        public string ST590T420DI
        {
            get => st590t420Di;
            set
            {
                if (string.Equals(st590t420Di, value, StringComparison.Ordinal))
                {
                    return;
                }

                st590t420Di = value;
                RaisePropertyChanged(() => ST590T420DI);
            }
        }

        private string st590s420Di;
        /// <summary>
        /// Filled from paras[7].
        /// </summary>
        public string ST590S420DI
        {
            get => st590s420Di;
            set
            {
                if (string.Equals(st590s420Di, value, StringComparison.Ordinal))
                {
                    return;
                }

                st590s420Di = value;
                RaisePropertyChanged(() => ST590S420DI);
            }
        }

        private string st590t365;
        /// <summary>
        /// Filled from paras[8].
        /// </summary>
        public string ST590T365
        {
            get => st590t365;
            set
            {
                if (string.Equals(st590t365, value, StringComparison.Ordinal))
                {
                    return;
                }

                st590t365 = value;
                RaisePropertyChanged(() => ST590T365);
            }
        }

        private string st590s365;
        /// <summary>
        /// Filled from paras[9].
        /// </summary>
        public string ST590S365
        {
            get => st590s365;
            set
            {
                if (string.Equals(st590s365, value, StringComparison.Ordinal))
                {
                    return;
                }

                st590s365 = value;
                RaisePropertyChanged(() => ST590S365);
            }
        }

        private string st590t420;
        /// <summary>
        /// Filled from paras[10].
        /// </summary>
        public string ST590T420
        {
            get => st590t420;
            set
            {
                if (string.Equals(st590t420, value, StringComparison.Ordinal))
                {
                    return;
                }

                st590t420 = value;
                RaisePropertyChanged(() => ST590T420);
            }
        }

        private string st590s420;
        /// <summary>
        /// Filled from paras[11], the last index read, so the parameter array needs at least twelve
        /// elements.
        /// </summary>
        public string ST590S420
        {
            get => st590s420;
            set
            {
                if (string.Equals(st590s420, value, StringComparison.Ordinal))
                {
                    return;
                }

                st590s420 = value;
                RaisePropertyChanged(() => ST590S420);
            }
        }


        private string st500Dark;
        /// <summary>
        /// Filled from the first element of ST590PTSAGetDark, and only when IsHasExtenedProbe is
        /// true. Otherwise it keeps its earlier value, which is null on a fresh instance.
        /// </summary>
        public string ST500Dark
        {
            get => st500Dark;
            set
            {
                if (string.Equals(st500Dark, value, StringComparison.Ordinal))
                {
                    return;
                }

                st500Dark = value;
                RaisePropertyChanged(() => ST500Dark);
            }
        }
        private string st500mA;
        /// <summary>
        /// Filled only in the extension block, with the same two-decimal format as ST590mA.
        /// </summary>
        public string ST500mA
        {
            get => st500mA;
            set
            {
                if (string.Equals(st500mA, value, StringComparison.Ordinal))
                {
                    return;
                }

                st500mA = value;
                RaisePropertyChanged(() => ST500mA);
            }
        }
        private string st500ct365;
        /// <summary>
        /// Filled from index 0 of ST590PTSAGetPTSACurrents. In this group the values come from that
        /// call, while on the ST590 side they come from the parameter array.
        /// </summary>
        public string ST500CT365
        {
            get => st500ct365;
            set
            {
                if (string.Equals(st500ct365, value, StringComparison.Ordinal))
                {
                    return;
                }

                st500ct365 = value;
                RaisePropertyChanged(() => ST500CT365);
            }
        }

        private string st500cs365;
        /// <summary>
        /// Filled from index 1 of the extension currents.
        /// </summary>
        public string ST500CS365
        {
            get => st500cs365;
            set
            {
                if (string.Equals(st500cs365, value, StringComparison.Ordinal))
                {
                    return;
                }

                st500cs365 = value;
                RaisePropertyChanged(() => ST500CS365);
            }
        }
        private string st500ct420;
        /// <summary>
        /// Filled from index 2 of the extension currents.
        /// </summary>
        public string ST500CT420
        {
            get => st500ct420;
            set
            {
                if (string.Equals(st500ct420, value, StringComparison.Ordinal))
                {
                    return;
                }

                st500ct420 = value;
                RaisePropertyChanged(() => ST500CT420);
            }
        }

        private string st500cs420;
        /// <summary>
        /// Filled from index 3 of the extension currents.
        /// </summary>
        public string ST500CS420
        {
            get => st500cs420;
            set
            {
                if (string.Equals(st500cs420, value, StringComparison.Ordinal))
                {
                    return;
                }

                st500cs420 = value;
                RaisePropertyChanged(() => ST500CS420);
            }
        }

        private string st500t365Di;
        /// <summary>
        /// Filled from index 4 of ST590PTSAGetParas.
        /// </summary>
        public string ST500T365DI
        {
            get => st500t365Di;
            set
            {
                if (string.Equals(st500t365Di, value, StringComparison.Ordinal))
                {
                    return;
                }

                st500t365Di = value;
                RaisePropertyChanged(() => ST500T365DI);
            }
        }

        private string st500s365Di;
        /// <summary>
        /// Filled from index 5 of ST590PTSAGetParas.
        /// </summary>
        public string ST500S365DI
        {
            get => st500s365Di;
            set
            {
                if (string.Equals(st500s365Di, value, StringComparison.Ordinal))
                {
                    return;
                }

                st500s365Di = value;
                RaisePropertyChanged(() => ST500S365DI);
            }
        }

        private string st500t420Di;
        /// <summary>
        /// Filled from index 6 of ST590PTSAGetParas.
        /// </summary>
        public string ST500T420DI
        {
            get => st500t420Di;
            set
            {
                if (string.Equals(st500t420Di, value, StringComparison.Ordinal))
                {
                    return;
                }

                st500t420Di = value;
                RaisePropertyChanged(() => ST500T420DI);
            }
        }

        private string st500s420Di;
        /// <summary>
        /// Filled from index 7 of ST590PTSAGetParas, the highest index read from that array.
        /// </summary>
        public string ST500S420DI
        {
            get => st500s420Di;
            set
            {
                if (string.Equals(st500s420Di, value, StringComparison.Ordinal))
                {
                    return;
                }

                st500s420Di = value;
                RaisePropertyChanged(() => ST500S420DI);
            }
        }

        private string st500t365;
        /// <summary>
        /// Filled from index 0 of ST590PTSAGetParas. The extension array puts these four values
        /// first and the DI values after them, unlike the ST590 array.
        /// </summary>
        public string ST500T365
        {
            get => st500t365;
            set
            {
                if (string.Equals(st500t365, value, StringComparison.Ordinal))
                {
                    return;
                }

                st500t365 = value;
                RaisePropertyChanged(() => ST500T365);
            }
        }

        private string st500s365;
        /// <summary>
        /// Filled from index 1 of ST590PTSAGetParas.
        /// </summary>
        public string ST500S365
        {
            get => st500s365;
            set
            {
                if (string.Equals(st500s365, value, StringComparison.Ordinal))
                {
                    return;
                }

                st500s365 = value;
                RaisePropertyChanged(() => ST500S365);
            }
        }

        private string st500t420;
        /// <summary>
        /// Filled from index 2 of ST590PTSAGetParas.
        /// </summary>
        public string ST500T420
        {
            get => st500t420;
            set
            {
                if (string.Equals(st500t420, value, StringComparison.Ordinal))
                {
                    return;
                }

                st500t420 = value;
                RaisePropertyChanged(() => ST500T420);
            }
        }

        private string st500s420;
        /// <summary>
        /// Filled from index 3 of ST590PTSAGetParas.
        /// </summary>
        public string ST500S420
        {
            get => st500s420;
            set
            {
                if (string.Equals(st500s420, value, StringComparison.Ordinal))
                {
                    return;
                }

                st500s420 = value;
                RaisePropertyChanged(() => ST500S420);
            }
        }

        private bool _isHasExtenedProbe;
        /// <summary>
        /// Set at the start of every load. Its value decides whether the whole extension block
        /// runs, so the extension properties only change when this is true.
        /// </summary>
        public bool IsHasExtenedProbe
        {
            get => _isHasExtenedProbe;

            set
            {
                // A plain bool comparison, so setting the same flag again raises no notification.
                if (_isHasExtenedProbe == value)
                {
                    return;
                }

                _isHasExtenedProbe = value;
                RaisePropertyChanged(() => IsHasExtenedProbe);
            }
        }

        /// <summary>
        /// ST590 is the alias declared in the usings, so this field's type is torsaTix.Model.ST500.
        /// </summary>
        private ST590 _st590;

        /// <summary>
        /// Hands both arguments to the base constructor and adds no state of its own.
        /// </summary>
        public ST590DiagnosisViewModel(ProbeModbusMaster ble, DevicePageParameter name)
            : base(ble, name)
        {
        }

        /// <summary>
        /// Hides the base property with a typed view so the ST590-specific calls below compile. The
        /// cast throws InvalidCastException if the base value is of any other type.
        /// </summary>
        public new ProbeModbusMaster ModbusRtuMaster => (ProbeModbusMaster)base.ModbusRtuMaster;

        /// <summary>
        /// Gives the base class the _st590 field as its probe, typed through the ST590 alias.
        /// </summary>
        protected override Model.Probe Probe => _st590;

        /// <summary>
        /// The calls are awaited one after another, so each Modbus request finishes before the next
        /// starts, and the properties fill in the order written.
        /// </summary>
        public override async Task LoadDiagnosisAsync()
        {
            // Read first because the extension block at the end depends on it.
            IsHasExtenedProbe = await ModbusRtuMaster.IsST590HasExtensionProbe();
            // Each element is turned into text with the default ToString, which follows the
            // current culture for numeric types. For example, 1.5 shows as "1,5" under a culture
            // that uses a comma separator.
            var paras = await ModbusRtuMaster.ST590GetParas();

            // Indexes 0 through 3 go to the CT and CS properties, 4 through 7 to the DI
            // properties, and 8 through 11 to the plain T and S properties.
            ST590CT365 = paras[0].ToString();
            ST590CS365 = paras[1].ToString();
            ST590CT420 = paras[2].ToString();
            ST590CS420 = paras[3].ToString();
            ST590T365DI = paras[4].ToString();
            ST590S365DI = paras[5].ToString();
            ST590T420DI = paras[6].ToString();
            ST590S420DI = paras[7].ToString();
            ST590T365 = paras[8].ToString();
            ST590S365 = paras[9].ToString();
            ST590T420 = paras[10].ToString();
            ST590S420 = paras[11].ToString();

            // This result is checked for null before indexing. When it is null, ST590mA keeps
            // whatever text it held before.
            var st590mA = await ModbusRtuMaster.ST590GetCurrentmA();
            if (st590mA != null)
            {
                // The "F2" format rounds to two decimals, so 4.5 becomes "4.50" and 12.3456
                // becomes "12.35".
                ST590mA = st590mA[0].ToString("F2");
            }

            // When the flag is false, every ST500 property keeps its earlier value instead of
            // being cleared.
            if (IsHasExtenedProbe)
            {
                // Only indexes 0 through 7 of this array are read.
                var st500paras = await ModbusRtuMaster.ST590PTSAGetParas();
                ST500T365 = st500paras[0].ToString();
                ST500S365 = st500paras[1].ToString();
                ST500T420 = st500paras[2].ToString();
                ST500S420 = st500paras[3].ToString();
                ST500T365DI = st500paras[4].ToString();
                ST500S365DI = st500paras[5].ToString();
                ST500T420DI = st500paras[6].ToString();
                ST500S420DI = st500paras[7].ToString();

                // Only indexes 0 through 3 of this array are read.
                var st500values = await ModbusRtuMaster.ST590PTSAGetPTSACurrents();
                ST500CT365 = st500values[0].ToString();
                ST500CS365 = st500values[1].ToString();
                ST500CT420 = st500values[2].ToString();
                ST500CS420 = st500values[3].ToString();

                // Only the first element of the dark result is used.
                var dark = await ModbusRtuMaster.ST590PTSAGetDark();
                ST500Dark = dark[0].ToString();

                // Formatted with "F2" like the ST590 current, so both currents show two decimals.
                var st500mA = await ModbusRtuMaster.ST590PTSAGetmACurrent();
                ST500mA = st500mA[0].ToString("F2");
            }
        }
    }
}
