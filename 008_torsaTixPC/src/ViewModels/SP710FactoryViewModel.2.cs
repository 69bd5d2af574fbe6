using System;
using ReactiveUI;

#pragma warning disable 1998
namespace torsaTix.PC.ViewModels
{
    internal partial class SP710FactoryViewModel : ModebusDeviceTabCsvViewModel
    {
        /// <summary>
        /// Every setter in this class follows one rule: compare with the stored value first and
        /// return early when nothing changed, so the screen gets a change notice only on a real
        /// change. Re-binding the same value therefore causes no refresh loop. Any new property
        /// here should keep that check ahead of the assignment and the notice.
        /// </summary>
        public string SysSerial
        {
            get { return hfl; }
            set
            {
                // Ordinal comparison matches exact characters with no culture or case folding, so
                // "a1" and "A1" count as different and both raise a notice. Two nulls count as
                // equal and return early, but null and an empty string differ, so clearing a text
                // box that held null raises one notice.
                if (String.Equals(hfl, value, StringComparison.Ordinal)) return;
                hfl = value;
                // The name in the change notice comes from the lambda, not from a string. Renaming
                // the property with a refactoring tool keeps the notice and the binding path in
                // step, while a bare string would silently stop updating the screen.
                RaisePropertyChanged(() => SysSerial);
            }
        }

        public string SysHardVersion
        {
            get { return hfm; }
            set
            {
                if (String.Equals(hfm, value, StringComparison.Ordinal)) return;
                hfm = value;
                RaisePropertyChanged(() => SysHardVersion);
            }
        }

        public string SysSoftVersion
        {
            get { return hfn; }
            set
            {
                if (String.Equals(hfn, value, StringComparison.Ordinal)) return;
                hfn = value;
                RaisePropertyChanged(() => SysSoftVersion);
            }
        }

        /// <summary>
        /// A ushort holds 0 to 65535 only, so a negative or larger timeout typed on the screen
        /// cannot be stored here. The binding's conversion fails first and this setter is never
        /// reached.
        /// </summary>
        public ushort PowerOffTime
        {
            get { return hfo; }
            set
            {
                // Integer equality is exact, so every distinct value raises exactly one notice.
                if (hfo == value) return;
                hfo = value;
                RaisePropertyChanged(() => PowerOffTime);
            }
        }

        public ushort ScreenOffTime
        {
            get { return hfp; }
            set
            {
                if (hfp == value) return;
                hfp = value;
                RaisePropertyChanged(() => ScreenOffTime);
            }
        }

        public bool IsSP700Enable
        {
            get { return hfq; }
            set
            {
                if (hfq == value) return;
                hfq = value;
                RaisePropertyChanged(() => IsSP700Enable);
            }
        }

        public bool IsSP700BEnable
        {
            get { return hfr; }
            set
            {
                if (hfr == value) return;
                hfr = value;
                RaisePropertyChanged(() => IsSP700BEnable);
            }
        }

        public string FluoresceinStatus
        {
            get { return hfs; }
            set
            {
                if (String.Equals(hfs, value, StringComparison.Ordinal)) return;
                hfs = value;
                RaisePropertyChanged(() => FluoresceinStatus);
            }
        }

        /// <summary>
        /// Unlike the ushort values, this index is an int and can hold a negative value such as -1.
        /// </summary>
        public int PNIndex
        {
            get { return hft; }
            set
            {
                if (hft == value) return;
                hft = value;
                RaisePropertyChanged(() => PNIndex);
            }
        }

        public ReactiveCommand ParametersSaveCommand
        {
            get { return hfu; }
            set
            {
                // The static object.Equals returns true when both commands are null and never
                // throws when only one is null. In every other case it defers to the command's own
                // Equals. Replacing a command with a different instance raises a notice so the
                // bound control re-wires to the new one.
                if (Equals(hfu, value)) return;
                hfu = value;
                RaisePropertyChanged(() => ParametersSaveCommand);
            }
        }

        #region SPK

        /// <summary>
        /// Float comparison with == has two edge cases that affect every float property in this
        /// class. NaN never equals itself, so assigning NaN raises a notice on every set, even when
        /// the stored value is already NaN. Also, 0.0 and -0.0 compare equal, so changing one to
        /// the other stores nothing and raises no notice.
        /// </summary>
        public float Ptsat1Start
        {
            get { return hfv; }
            set
            {
                // Comparison is exact, not within a tolerance, so 0.1f and a value that differs
                // only in the last bit both count as changes and each raises a notice.
                if (hfv == value) return;
                hfv = value;
                RaisePropertyChanged(() => Ptsat1Start);
            }
        }

        public float Ptsat1Step
        {
            get { return hfw; }
            set
            {
                if (hfw == value) return;
                hfw = value;
                RaisePropertyChanged(() => Ptsat1Step);
            }
        }

        public float Ptsat1Max
        {
            get { return hfx; }
            set
            {
                if (hfx == value) return;
                hfx = value;
                RaisePropertyChanged(() => Ptsat1Max);
            }
        }

        public float Ptsat1Min
        {
            get { return hfy; }
            set
            {
                if (hfy == value) return;
                hfy = value;
                RaisePropertyChanged(() => Ptsat1Min);
            }
        }

        public float PtsaEndPointMax
        {
            get { return hfz; }
            set
            {
                if (hfz == value) return;
                hfz = value;
                RaisePropertyChanged(() => PtsaEndPointMax);
            }
        }

        public float PtsaEndPointMin
        {
            get { return hga; }
            set
            {
                if (hga == value) return;
                hga = value;
                RaisePropertyChanged(() => PtsaEndPointMin);
            }
        }

        public ReactiveCommand PtsaT1AutoSetCommand
        {
            get { return hgb; }
            set
            {
                if (Equals(hgb, value)) return;
                hgb = value;
                RaisePropertyChanged(() => PtsaT1AutoSetCommand);
            }
        }

        public ReactiveCommand PtsaReadCommand
        {
            get { return hgc; }
            set
            {
                if (Equals(hgc, value)) return;
                hgc = value;
                RaisePropertyChanged(() => PtsaReadCommand);
            }
        }

        public ReactiveCommand PtsaWriteCommand
        {
            get { return hgd; }
            set
            {
                if (Equals(hgd, value)) return;
                hgd = value;
                RaisePropertyChanged(() => PtsaWriteCommand);
            }
        }

        public ReactiveCommand PtsaAutoCurrentCommand
        {
            get { return hge; }
            set
            {
                if (Equals(hge, value)) return;
                hge = value;
                RaisePropertyChanged(() => PtsaAutoCurrentCommand);
            }
        }

        public ReactiveCommand PtsaReadAdCommand
        {
            get { return hgf; }
            set
            {
                if (Equals(hgf, value)) return;
                hgf = value;
                RaisePropertyChanged(() => PtsaReadAdCommand);
            }
        }

        public ReactiveCommand PtsaAdvCalCommand
        {
            get { return hgg; }
            set
            {
                if (Equals(hgg, value)) return;
                hgg = value;
                RaisePropertyChanged(() => PtsaAdvCalCommand);
            }
        }

        public ReactiveCommand PtsaAdvCalReadCommand
        {
            get { return hgh; }
            set
            {
                if (Equals(hgh, value)) return;
                hgh = value;
                RaisePropertyChanged(() => PtsaAdvCalReadCommand);
            }
        }

        public ReactiveCommand PtsaAdvCaculateCommand
        {
            get { return hgi; }
            set
            {
                if (Equals(hgi, value)) return;
                hgi = value;
                RaisePropertyChanged(() => PtsaAdvCaculateCommand);
            }
        }

        public ReactiveCommand PtsaAdvCaculateNewCommand
        {
            get { return hgj; }
            set
            {
                if (Equals(hgj, value)) return;
                hgj = value;
                RaisePropertyChanged(() => PtsaAdvCaculateNewCommand);
            }
        }

        public ReactiveCommand PtsaAdvCalWriteCommand
        {
            get { return hgk; }
            set
            {
                if (Equals(hgk, value)) return;
                hgk = value;
                RaisePropertyChanged(() => PtsaAdvCalWriteCommand);
            }
        }

        public ReactiveCommand PtsaRereadCommand
        {
            get { return hgl; }
            set
            {
                if (Equals(hgl, value)) return;
                hgl = value;
                RaisePropertyChanged(() => PtsaRereadCommand);
            }
        }

        public ReactiveCommand PtsaShowRereadValueCommand
        {
            get { return hgm; }
            set
            {
                if (Equals(hgm, value)) return;
                hgm = value;
                RaisePropertyChanged(() => PtsaShowRereadValueCommand);
            }
        }

        public ReactiveCommand Ptsa2ReadCommand
        {
            get { return hgn; }
            set
            {
                if (Equals(hgn, value)) return;
                hgn = value;
                RaisePropertyChanged(() => Ptsa2ReadCommand);
            }
        }

        public ReactiveCommand Ptsa2WriteCommand
        {
            get { return hgo; }
            set
            {
                if (Equals(hgo, value)) return;
                hgo = value;
                RaisePropertyChanged(() => Ptsa2WriteCommand);
            }
        }

        /// <summary>
        /// This count is a ushort, so it cannot go below zero. Code that decrements it must stop at
        /// 0, because under unchecked arithmetic 0 minus 1 wraps around to 65535.
        /// </summary>
        public ushort PtsaAdvCalNum
        {
            get { return hgp; }
            set
            {
                if (hgp == value) return;
                hgp = value;
                RaisePropertyChanged(() => PtsaAdvCalNum);
            }
        }

        public bool PtsaAdvWriteEnable
        {
            get { return hgq; }
            set
            {
                if (hgq == value) return;
                hgq = value;
                RaisePropertyChanged(() => PtsaAdvWriteEnable);
            }
        }

        /// <summary>
        /// Same range rule as the count above: 0 to 65535, and decrementing past zero wraps around
        /// to 65535.
        /// </summary>
        public ushort PtsaRereadNum
        {
            get { return hgr; }
            set
            {
                if (hgr == value) return;
                hgr = value;
                RaisePropertyChanged(() => PtsaRereadNum);
            }
        }

        public float PtsaSlope
        {
            get { return hgs; }
            set
            {
                if (hgs == value) return;
                hgs = value;
                RaisePropertyChanged(() => PtsaSlope);
            }
        }

        public float PtsaT1
        {
            get { return hgt; }
            set
            {
                if (hgt == value) return;
                hgt = value;
                RaisePropertyChanged(() => PtsaT1);
            }
        }

        public float PtsaT2
        {
            get { return hgu; }
            set
            {
                if (hgu == value) return;
                hgu = value;
                RaisePropertyChanged(() => PtsaT2);
            }
        }

        /// <summary>
        /// The raw readings in this group are all ushort, 0 to 65535, so each one fits a single
        /// 16-bit value.
        /// </summary>
        public ushort Ptsat365d
        {
            get { return hgv; }
            set
            {
                if (hgv == value) return;
                hgv = value;
                RaisePropertyChanged(() => Ptsat365d);
            }
        }

        public ushort Ptsas365d
        {
            get { return hgw; }
            set
            {
                if (hgw == value) return;
                hgw = value;
                RaisePropertyChanged(() => Ptsas365d);
            }
        }

        public ushort Ptsat420d
        {
            get { return hgx; }
            set
            {
                if (hgx == value) return;
                hgx = value;
                RaisePropertyChanged(() => Ptsat420d);
            }
        }

        public ushort Ptsas420d
        {
            get { return hgy; }
            set
            {
                if (hgy == value) return;
                hgy = value;
                RaisePropertyChanged(() => Ptsas420d);
            }
        }

        public ushort PtsaT365Di
        {
            get { return hgz; }
            set
            {
                if (hgz == value) return;
                hgz = value;
                RaisePropertyChanged(() => PtsaT365Di);
            }
        }

        public ushort PtsaS365Di
        {
            get { return hha; }
            set
            {
                if (hha == value) return;
                hha = value;
                RaisePropertyChanged(() => PtsaS365Di);
            }
        }

        public ushort PtsaT420Di
        {
            get { return hhb; }
            set
            {
                if (hhb == value) return;
                hhb = value;
                RaisePropertyChanged(() => PtsaT420Di);
            }
        }

        public ushort PtsaS420Di
        {
            get { return hhc; }
            set
            {
                if (hhc == value) return;
                hhc = value;
                RaisePropertyChanged(() => PtsaS420Di);
            }
        }

        public ushort PtsacT365
        {
            get { return hhd; }
            set
            {
                if (hhd == value) return;
                hhd = value;
                RaisePropertyChanged(() => PtsacT365);
            }
        }

        public ushort PtsacS365
        {
            get { return hhe; }
            set
            {
                if (hhe == value) return;
                hhe = value;
                RaisePropertyChanged(() => PtsacS365);
            }
        }

        public ushort PtsacT420
        {
            get { return hhf; }
            set
            {
                if (hhf == value) return;
                hhf = value;
                RaisePropertyChanged(() => PtsacT420);
            }
        }

        public ushort PtsacS420
        {
            get { return hhg; }
            set
            {
                if (hhg == value) return;
                hhg = value;
                RaisePropertyChanged(() => PtsacS420);
            }
        }

        public ushort PtsaSolution
        {
            get { return hhh; }
            set
            {
                if (hhh == value) return;
                hhh = value;
                RaisePropertyChanged(() => PtsaSolution);
            }
        }

        public float PtsaMinValue
        {
            get { return hhi; }
            set
            {
                if (hhi == value) return;
                hhi = value;
                RaisePropertyChanged(() => PtsaMinValue);
            }
        }

        public float PtsaMaxValue
        {
            get { return hhj; }
            set
            {
                if (hhj == value) return;
                hhj = value;
                RaisePropertyChanged(() => PtsaMaxValue);
            }
        }

        public float PtsaColorThreshold
        {
            get { return hhk; }
            set
            {
                if (hhk == value) return;
                hhk = value;
                RaisePropertyChanged(() => PtsaColorThreshold);
            }
        }

        public float PtsaTurbThreshold
        {
            get { return hhl; }
            set
            {
                if (hhl == value) return;
                hhl = value;
                RaisePropertyChanged(() => PtsaTurbThreshold);
            }
        }

        /// <summary>
        /// Same ordinal, null-aware comparison as the other text properties, so null and an empty
        /// name are treated as different.
        /// </summary>
        public string PtsaProductName
        {
            get { return hhm; }
            set
            {
                if (String.Equals(hhm, value, StringComparison.Ordinal)) return;
                hhm = value;
                RaisePropertyChanged(() => PtsaProductName);
            }
        }

        public float PtsaProductFactor
        {
            get { return hhn; }
            set
            {
                if (hhn == value) return;
                hhn = value;
                RaisePropertyChanged(() => PtsaProductFactor);
            }
        }

        /// <summary>
        /// The result is stored as a ushort, so only non-negative codes up to 65535 fit.
        /// </summary>
        public ushort PtsaCalResult
        {
            get { return hho; }
            set
            {
                if (hho == value) return;
                hho = value;
                RaisePropertyChanged(() => PtsaCalResult);
            }
        }

        /// <summary>
        /// The gate and the hysteresis below are separate properties, and each raises its own
        /// notice. Setting both therefore updates the screen twice, once after each assignment.
        /// </summary>
        public ushort PtsaS365SwitchGate
        {
            get { return hhp; }
            set
            {
                if (hhp == value) return;
                hhp = value;
                RaisePropertyChanged(() => PtsaS365SwitchGate);
            }
        }

        public ushort PtsaGateHys
        {
            get { return hhq; }
            set
            {
                if (hhq == value) return;
                hhq = value;
                RaisePropertyChanged(() => PtsaGateHys);
            }
        }

        /// <summary>
        /// The eight originScmp values and the eight gainIndexV values are separate properties
        /// rather than arrays. Code that fills them in a loop has to assign each one by name, and
        /// each assignment raises its own notice.
        /// </summary>
        public float originScmp0
        {
            get { return hhr; }
            set
            {
                if (hhr == value) return;
                hhr = value;
                RaisePropertyChanged(() => originScmp0);
            }
        }

        public float originScmp1
        {
            get { return hhs; }
            set
            {
                if (hhs == value) return;
                hhs = value;
                RaisePropertyChanged(() => originScmp1);
            }
        }

        public float originScmp2
        {
            get { return hht; }
            set
            {
                if (hht == value) return;
                hht = value;
                RaisePropertyChanged(() => originScmp2);
            }
        }

        public float originScmp3
        {
            get { return hhu; }
            set
            {
                if (hhu == value) return;
                hhu = value;
                RaisePropertyChanged(() => originScmp3);
            }
        }

        public float originScmp4
        {
            get { return hhv; }
            set
            {
                if (hhv == value) return;
                hhv = value;
                RaisePropertyChanged(() => originScmp4);
            }
        }

        public float originScmp5
        {
            get { return hhw; }
            set
            {
                if (hhw == value) return;
                hhw = value;
                RaisePropertyChanged(() => originScmp5);
            }
        }

        public float originScmp6
        {
            get { return hhx; }
            set
            {
                if (hhx == value) return;
                hhx = value;
                RaisePropertyChanged(() => originScmp6);
            }
        }

        public float originScmp7
        {
            get { return hhy; }
            set
            {
                if (hhy == value) return;
                hhy = value;
                RaisePropertyChanged(() => originScmp7);
            }
        }

        /// <summary>
        /// The same exact float comparison applies here, so an unchanged gain raises no notice
        /// while a NaN gain raises one on every set.
        /// </summary>
        public float gainIndexV0
        {
            get { return hhz; }
            set
            {
                if (hhz == value) return;
                hhz = value;
                RaisePropertyChanged(() => gainIndexV0);
            }
        }

        public float gainIndexV1
        {
            get { return hia; }
            set
            {
                if (hia == value) return;
                hia = value;
                RaisePropertyChanged(() => gainIndexV1);
            }
        }

        public float gainIndexV2
        {
            get { return hib; }
            set
            {
                if (hib == value) return;
                hib = value;
                RaisePropertyChanged(() => gainIndexV2);
            }
        }

        public float gainIndexV3
        {
            get { return hic; }
            set
            {
                if (hic == value) return;
                hic = value;
                RaisePropertyChanged(() => gainIndexV3);
            }
        }

        public float gainIndexV4
        {
            get { return hid; }
            set
            {
                if (hid == value) return;
                hid = value;
                RaisePropertyChanged(() => gainIndexV4);
            }
        }

        public float gainIndexV5
        {
            get { return hie; }
            set
            {
                if (hie == value) return;
                hie = value;
                RaisePropertyChanged(() => gainIndexV5);
            }
        }

        public float gainIndexV6
        {
            get { return hif; }
            set
            {
                if (hif == value) return;
                hif = value;
                RaisePropertyChanged(() => gainIndexV6);
            }
        }

        public float gainIndexV7
        {
            get { return hig; }
            set
            {
                if (hig == value) return;
                hig = value;
                RaisePropertyChanged(() => gainIndexV7);
            }
        }

        public ReactiveCommand PtsaMeasureCommand
        {
            get { return hih; }
            set
            {
                if (Equals(hih, value)) return;
                hih = value;
                RaisePropertyChanged(() => PtsaMeasureCommand);
            }
        }

        public ReactiveCommand PtsaCalZeroCommand
        {
            get { return hii; }
            set
            {
                if (Equals(hii, value)) return;
                hii = value;
                RaisePropertyChanged(() => PtsaCalZeroCommand);
            }
        }

        public ReactiveCommand PtsaSetCalSolutionCommand
        {
            get { return hij; }
            set
            {
                if (Equals(hij, value)) return;
                hij = value;
                RaisePropertyChanged(() => PtsaSetCalSolutionCommand);
            }
        }

        public ReactiveCommand PtsaReadCalSolutionCommand
        {
            get { return hik; }
            set
            {
                if (Equals(hik, value)) return;
                hik = value;
                RaisePropertyChanged(() => PtsaReadCalSolutionCommand);
            }
        }

        public ReactiveCommand PtsaParaSaveCommand
        {
            get { return hil; }
            set
            {
                if (Equals(hil, value)) return;
                hil = value;
                RaisePropertyChanged(() => PtsaParaSaveCommand);
            }
        }

        /// <summary>
        /// This value is a float, while PtsaSolution above is a ushort. Copying between them
        /// truncates the fraction, for example 12.7 becomes 12, and a negative float has no valid
        /// ushort value.
        /// </summary>
        public float PtsaCalSolution
        {
            get { return him; }
            set
            {
                if (him == value) return;
                him = value;
                RaisePropertyChanged(() => PtsaCalSolution);
            }
        }

        /// <summary>
        /// Bool setters raise a notice only when the value flips, so setting true twice in a row
        /// notifies once.
        /// </summary>
        public bool IsOldCal
        {
            get { return hin; }
            set
            {
                if (hin == value) return;
                hin = value;
                RaisePropertyChanged(() => IsOldCal);
            }
        }

        #endregion
    }
}
#pragma warning restore 1998
