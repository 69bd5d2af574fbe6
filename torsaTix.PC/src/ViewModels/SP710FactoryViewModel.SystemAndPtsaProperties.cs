/*
 * Holds a device view model's system info, option flags, measurement settings and command slots as
 * bindable properties, each wrapping one backing field. Every setter runs the same steps. It
 * compares the incoming value with the stored one and returns at once on a match. Otherwise it
 * stores the value and calls RaisePropertyChanged with a lambda naming the property, so listeners
 * hear only of real changes. Strings compare ordinally, numbers and flags with ==, and commands
 * with the static object.Equals; no setter here talks to a device or touches another property.
 */
using System;
using ReactiveUI;

#pragma warning disable 1998
namespace torsaTix.PC.ViewModels
{
    internal partial class SP710FactoryViewModel : ModebusDeviceTabCsvViewModel
    {
        /// <summary>
        /// Serial text is compared with an ordinal match, which is exact to the character. Changing
        /// "abc" to "ABC" counts as a change and notifies, while assigning the same text again
        /// raises nothing.
        /// </summary>
        public string SysSerial
        {
            get { return sysSerial; }
            set
            {
                // The static String.Equals treats two nulls as equal and null versus "" as
                // different. Setting null over null is skipped, but replacing null with an empty
                // string still notifies.
                if (String.Equals(sysSerial, value, StringComparison.Ordinal)) return;
                sysSerial = value;
                // The field is written before the notification is raised. A handler that reads
                // SysSerial while the event is raised already sees the new text.
                RaisePropertyChanged(() => SysSerial);
            }
        }

        /// <summary>
        /// Same ordinal check as SysSerial. A version string that differs only by trailing
        /// whitespace, such as "1.0" against "1.0 ", counts as a new value.
        /// </summary>
        public string SysHardVersion
        {
            get { return sysHardVersion; }
            set
            {
                if (String.Equals(sysHardVersion, value, StringComparison.Ordinal)) return;
                sysHardVersion = value;
                RaisePropertyChanged(() => SysHardVersion);
            }
        }

        /// <summary>
        /// Stored apart from SysHardVersion, so updating one version string never notifies for the
        /// other.
        /// </summary>
        public string SysSoftVersion
        {
            get { return sysSoftVersion; }
            set
            {
                if (String.Equals(sysSoftVersion, value, StringComparison.Ordinal)) return;
                sysSoftVersion = value;
                RaisePropertyChanged(() => SysSoftVersion);
            }
        }

        /// <summary>
        /// Held as ushort, so only 0 to 65535 fits. A caller converting a larger number must cast
        /// or clamp first; an unchecked cast of 70000 would wrap to 4464 and be stored as such.
        /// </summary>
        public ushort PowerOffTime
        {
            get { return powerOffTime; }
            set
            {
                if (powerOffTime == value) return;
                powerOffTime = value;
                RaisePropertyChanged(() => PowerOffTime);
            }
        }

        /// <summary>
        /// Same range and early return as PowerOffTime. The two times live in separate fields and
        /// nothing here keeps one below or above the other.
        /// </summary>
        public ushort ScreenOffTime
        {
            get { return screenOffTime; }
            set
            {
                if (screenOffTime == value) return;
                screenOffTime = value;
                RaisePropertyChanged(() => ScreenOffTime);
            }
        }

        /// <summary>
        /// Plain flag. Setting true over true is skipped, so only an actual flip raises a
        /// notification.
        /// </summary>
        public bool IsSP700Enable
        {
            get { return isSP700Enable; }
            set
            {
                if (isSP700Enable == value) return;
                isSP700Enable = value;
                RaisePropertyChanged(() => IsSP700Enable);
            }
        }

        /// <summary>
        /// Independent of IsSP700Enable: setting one leaves the other untouched, so both can be
        /// true or both false at the same time.
        /// </summary>
        public bool IsSP700BEnable
        {
            get { return isSP700BEnable; }
            set
            {
                if (isSP700BEnable == value) return;
                isSP700BEnable = value;
                RaisePropertyChanged(() => IsSP700BEnable);
            }
        }

        /// <summary>
        /// Status text uses the same ordinal, null-aware comparison as the system strings above.
        /// </summary>
        public string FluoresceinStatus
        {
            get { return fluoresceinStatus; }
            set
            {
                if (String.Equals(fluoresceinStatus, value, StringComparison.Ordinal)) return;
                fluoresceinStatus = value;
                RaisePropertyChanged(() => FluoresceinStatus);
            }
        }

        /// <summary>
        /// The only int property in the file. No range is enforced, so negative values such as -1
        /// are stored and notify like any other change.
        /// </summary>
        public int PNIndex
        {
            get { return pnIndex; }
            set
            {
                if (pnIndex == value) return;
                pnIndex = value;
                RaisePropertyChanged(() => PNIndex);
            }
        }

        /// <summary>
        /// Commands compare with the static object.Equals, which is true for two nulls and
        /// otherwise calls the instance Equals. For a command type that does not override it this
        /// is reference identity, so a newly built command always notifies even if it behaves the
        /// same.
        /// </summary>
        public ReactiveCommand ParametersSaveCommand
        {
            get { return parametersSaveCommand; }
            set
            {
                if (Equals(parametersSaveCommand, value)) return;
                // The replaced command is only dropped from this field; this setter does not
                // dispose it or unhook anything from it.
                parametersSaveCommand = value;
                RaisePropertyChanged(() => ParametersSaveCommand);
            }
        }

        #region SPK

        /// <summary>
        /// Float setters use exact ==, so a value off by one rounding step notifies. NaN never
        /// equals itself, so assigning NaN notifies every time, even when NaN is already stored.
        /// </summary>
        public float Ptsat1Start
        {
            get { return ptsat1Start; }
            set
            {
                if (ptsat1Start == value) return;
                ptsat1Start = value;
                RaisePropertyChanged(() => Ptsat1Start);
            }
        }

        /// <summary>
        /// Start, Step, Max and Min are stored separately. Nothing in these setters checks that Min
        /// is below Max or that Step is positive, so any such rule must be applied by the code that
        /// reads them.
        /// </summary>
        public float Ptsat1Step
        {
            get { return ptsat1Step; }
            set
            {
                if (ptsat1Step == value) return;
                ptsat1Step = value;
                RaisePropertyChanged(() => Ptsat1Step);
            }
        }

        /// <summary>
        /// Setting Max below the current Min is accepted as is. For example, Min 5 and then Max 2
        /// leaves both stored and raises one notification each.
        /// </summary>
        public float Ptsat1Max
        {
            get { return ptsat1Max; }
            set
            {
                if (ptsat1Max == value) return;
                ptsat1Max = value;
                RaisePropertyChanged(() => Ptsat1Max);
            }
        }

        public float Ptsat1Min
        {
            get { return ptsat1Min; }
            set
            {
                if (ptsat1Min == value) return;
                ptsat1Min = value;
                RaisePropertyChanged(() => Ptsat1Min);
            }
        }

        /// <summary>
        /// Like the Ptsat1 limits, this end point max and min pair is not cross-checked when either
        /// is assigned.
        /// </summary>
        public float PtsaEndPointMax
        {
            get { return ptsaEndPointMax; }
            set
            {
                if (ptsaEndPointMax == value) return;
                ptsaEndPointMax = value;
                RaisePropertyChanged(() => PtsaEndPointMax);
            }
        }

        public float PtsaEndPointMin
        {
            get { return ptsaEndPointMin; }
            set
            {
                if (ptsaEndPointMin == value) return;
                ptsaEndPointMin = value;
                RaisePropertyChanged(() => PtsaEndPointMin);
            }
        }

        /// <summary>
        /// One of many command slots in this region. Each holds whatever command object is assigned
        /// and notifies only when a different instance, or null, replaces it.
        /// </summary>
        public ReactiveCommand PtsaT1AutoSetCommand
        {
            get { return ptsaT1AutoSetCommand; }
            set
            {
                if (Equals(ptsaT1AutoSetCommand, value)) return;
                ptsaT1AutoSetCommand = value;
                RaisePropertyChanged(() => PtsaT1AutoSetCommand);
            }
        }

        public ReactiveCommand PtsaReadCommand
        {
            get { return ptsaReadCommand; }
            set
            {
                if (Equals(ptsaReadCommand, value)) return;
                ptsaReadCommand = value;
                RaisePropertyChanged(() => PtsaReadCommand);
            }
        }

        /// <summary>
        /// Read and write commands sit in separate properties. Replacing PtsaWriteCommand does not
        /// notify listeners of PtsaReadCommand, and the reverse also holds.
        /// </summary>
        public ReactiveCommand PtsaWriteCommand
        {
            get { return ptsaWriteCommand; }
            set
            {
                if (Equals(ptsaWriteCommand, value)) return;
                ptsaWriteCommand = value;
                RaisePropertyChanged(() => PtsaWriteCommand);
            }
        }

        public ReactiveCommand PtsaAutoCurrentCommand
        {
            get { return ptsaAutoCurrentCommand; }
            set
            {
                if (Equals(ptsaAutoCurrentCommand, value)) return;
                ptsaAutoCurrentCommand = value;
                RaisePropertyChanged(() => PtsaAutoCurrentCommand);
            }
        }

        public ReactiveCommand PtsaReadAdCommand
        {
            get { return ptsaReadAdCommand; }
            set
            {
                if (Equals(ptsaReadAdCommand, value)) return;
                ptsaReadAdCommand = value;
                RaisePropertyChanged(() => PtsaReadAdCommand);
            }
        }

        /// <summary>
        /// The advanced calibration commands below each own a field of their own. Assigning one
        /// never clears or replaces another.
        /// </summary>
        public ReactiveCommand PtsaAdvCalCommand
        {
            get { return ptsaAdvCalCommand; }
            set
            {
                if (Equals(ptsaAdvCalCommand, value)) return;
                ptsaAdvCalCommand = value;
                RaisePropertyChanged(() => PtsaAdvCalCommand);
            }
        }

        public ReactiveCommand PtsaAdvCalReadCommand
        {
            get { return ptsaAdvCalReadCommand; }
            set
            {
                if (Equals(ptsaAdvCalReadCommand, value)) return;
                ptsaAdvCalReadCommand = value;
                RaisePropertyChanged(() => PtsaAdvCalReadCommand);
            }
        }

        /// <summary>
        /// PtsaAdvCaculateCommand and PtsaAdvCaculateNewCommand are distinct slots. The same
        /// command object may be assigned to both, and each setter then notifies under its own
        /// name.
        /// </summary>
        public ReactiveCommand PtsaAdvCaculateCommand
        {
            get { return ptsaAdvCaculateCommand; }
            set
            {
                if (Equals(ptsaAdvCaculateCommand, value)) return;
                ptsaAdvCaculateCommand = value;
                RaisePropertyChanged(() => PtsaAdvCaculateCommand);
            }
        }

        public ReactiveCommand PtsaAdvCaculateNewCommand
        {
            get { return ptsaAdvCaculateNewCommand; }
            set
            {
                if (Equals(ptsaAdvCaculateNewCommand, value)) return;
                ptsaAdvCaculateNewCommand = value;
                RaisePropertyChanged(() => PtsaAdvCaculateNewCommand);
            }
        }

        public ReactiveCommand PtsaAdvCalWriteCommand
        {
            get { return ptsaAdvCalWriteCommand; }
            set
            {
                if (Equals(ptsaAdvCalWriteCommand, value)) return;
                ptsaAdvCalWriteCommand = value;
                RaisePropertyChanged(() => PtsaAdvCalWriteCommand);
            }
        }

        /// <summary>
        /// The reread command and the show-reread-value command are stored apart. Setting one
        /// leaves the other as it was, including null.
        /// </summary>
        public ReactiveCommand PtsaRereadCommand
        {
            get { return ptsaRereadCommand; }
            set
            {
                if (Equals(ptsaRereadCommand, value)) return;
                ptsaRereadCommand = value;
                RaisePropertyChanged(() => PtsaRereadCommand);
            }
        }

        public ReactiveCommand PtsaShowRereadValueCommand
        {
            get { return ptsaShowRereadValueCommand; }
            set
            {
                if (Equals(ptsaShowRereadValueCommand, value)) return;
                ptsaShowRereadValueCommand = value;
                RaisePropertyChanged(() => PtsaShowRereadValueCommand);
            }
        }

        /// <summary>
        /// The Ptsa2 read and write slots follow the same pattern as the Ptsa pair above. They are
        /// separate fields, so the two pairs can be replaced independently.
        /// </summary>
        public ReactiveCommand Ptsa2ReadCommand
        {
            get { return ptsa2ReadCommand; }
            set
            {
                if (Equals(ptsa2ReadCommand, value)) return;
                ptsa2ReadCommand = value;
                RaisePropertyChanged(() => Ptsa2ReadCommand);
            }
        }

        public ReactiveCommand Ptsa2WriteCommand
        {
            get { return ptsa2WriteCommand; }
            set
            {
                if (Equals(ptsa2WriteCommand, value)) return;
                ptsa2WriteCommand = value;
                RaisePropertyChanged(() => Ptsa2WriteCommand);
            }
        }

        /// <summary>
        /// A count held as ushort. 0 is a valid stored value, and no bound beyond the type's 0 to
        /// 65535 is applied.
        /// </summary>
        public ushort PtsaAdvCalNum
        {
            get { return ptsaAdvCalNum; }
            set
            {
                if (ptsaAdvCalNum == value) return;
                ptsaAdvCalNum = value;
                RaisePropertyChanged(() => PtsaAdvCalNum);
            }
        }

        /// <summary>
        /// Plain flag. It does not itself enable or disable PtsaAdvCalWriteCommand, so any link
        /// between the two comes from code that reads this value.
        /// </summary>
        public bool PtsaAdvWriteEnable
        {
            get { return ptsaAdvWriteEnable; }
            set
            {
                if (ptsaAdvWriteEnable == value) return;
                ptsaAdvWriteEnable = value;
                RaisePropertyChanged(() => PtsaAdvWriteEnable);
            }
        }

        /// <summary>
        /// Like PtsaAdvCalNum, this is a ushort count with no bound other than its type.
        /// </summary>
        public ushort PtsaRereadNum
        {
            get { return ptsaRereadNum; }
            set
            {
                if (ptsaRereadNum == value) return;
                ptsaRereadNum = value;
                RaisePropertyChanged(() => PtsaRereadNum);
            }
        }

        /// <summary>
        /// Float with exact ==. Because -0.0 and 0.0 compare equal, switching between them is
        /// skipped and raises no notification.
        /// </summary>
        public float PtsaSlope
        {
            get { return ptsaSlope; }
            set
            {
                if (ptsaSlope == value) return;
                ptsaSlope = value;
                RaisePropertyChanged(() => PtsaSlope);
            }
        }

        /// <summary>
        /// T1 and T2 are separate floats. Nothing keeps T2 above T1, and setting one does not
        /// recompute PtsaSlope or any other value.
        /// </summary>
        public float PtsaT1
        {
            get { return ptsaT1; }
            set
            {
                if (ptsaT1 == value) return;
                ptsaT1 = value;
                RaisePropertyChanged(() => PtsaT1);
            }
        }

        public float PtsaT2
        {
            get { return ptsaT2; }
            set
            {
                if (ptsaT2 == value) return;
                ptsaT2 = value;
                RaisePropertyChanged(() => PtsaT2);
            }
        }

        /// <summary>
        /// Ptsat365d, Ptsas365d, Ptsat420d and Ptsas420d are four independent ushort values. Each
        /// notifies only for its own name when it changes.
        /// </summary>
        public ushort Ptsat365d
        {
            get { return ptsat365d; }
            set
            {
                if (ptsat365d == value) return;
                ptsat365d = value;
                RaisePropertyChanged(() => Ptsat365d);
            }
        }

        public ushort Ptsas365d
        {
            get { return ptsas365d; }
            set
            {
                if (ptsas365d == value) return;
                ptsas365d = value;
                RaisePropertyChanged(() => Ptsas365d);
            }
        }

        public ushort Ptsat420d
        {
            get { return ptsat420d; }
            set
            {
                if (ptsat420d == value) return;
                ptsat420d = value;
                RaisePropertyChanged(() => Ptsat420d);
            }
        }

        public ushort Ptsas420d
        {
            get { return ptsas420d; }
            set
            {
                if (ptsas420d == value) return;
                ptsas420d = value;
                RaisePropertyChanged(() => Ptsas420d);
            }
        }

        /// <summary>
        /// A second set of four ushort values with the same T/S and 365/420 naming as the set
        /// above. Each has its own field, so updating this set never alters the other.
        /// </summary>
        public ushort PtsaT365Di
        {
            get { return ptsaT365Di; }
            set
            {
                if (ptsaT365Di == value) return;
                ptsaT365Di = value;
                RaisePropertyChanged(() => PtsaT365Di);
            }
        }

        public ushort PtsaS365Di
        {
            get { return ptsaS365Di; }
            set
            {
                if (ptsaS365Di == value) return;
                ptsaS365Di = value;
                RaisePropertyChanged(() => PtsaS365Di);
            }
        }

        public ushort PtsaT420Di
        {
            get { return ptsaT420Di; }
            set
            {
                if (ptsaT420Di == value) return;
                ptsaT420Di = value;
                RaisePropertyChanged(() => PtsaT420Di);
            }
        }

        public ushort PtsaS420Di
        {
            get { return ptsaS420Di; }
            set
            {
                if (ptsaS420Di == value) return;
                ptsaS420Di = value;
                RaisePropertyChanged(() => PtsaS420Di);
            }
        }

        /// <summary>
        /// A third set of four ushorts with that naming, again held in separate fields. Assigning
        /// all twelve values raises up to twelve separate notifications, one per changed property.
        /// </summary>
        public ushort PtsacT365
        {
            get { return ptsacT365; }
            set
            {
                if (ptsacT365 == value) return;
                ptsacT365 = value;
                RaisePropertyChanged(() => PtsacT365);
            }
        }

        public ushort PtsacS365
        {
            get { return ptsacS365; }
            set
            {
                if (ptsacS365 == value) return;
                ptsacS365 = value;
                RaisePropertyChanged(() => PtsacS365);
            }
        }

        public ushort PtsacT420
        {
            get { return ptsacT420; }
            set
            {
                if (ptsacT420 == value) return;
                ptsacT420 = value;
                RaisePropertyChanged(() => PtsacT420);
            }
        }

        public ushort PtsacS420
        {
            get { return ptsacS420; }
            set
            {
                if (ptsacS420 == value) return;
                ptsacS420 = value;
                RaisePropertyChanged(() => PtsacS420);
            }
        }

        /// <summary>
        /// PtsaSolution is a ushort and is distinct from the float PtsaCalSolution further down.
        /// They use separate fields, and setting one does not update the other.
        /// </summary>
        public ushort PtsaSolution
        {
            get { return ptsaSolution; }
            set
            {
                if (ptsaSolution == value) return;
                ptsaSolution = value;
                RaisePropertyChanged(() => PtsaSolution);
            }
        }

        /// <summary>
        /// Min and max values are floats stored on their own. As with the other limit pairs, no
        /// ordering between them is enforced here.
        /// </summary>
        public float PtsaMinValue
        {
            get { return ptsaMinValue; }
            set
            {
                if (ptsaMinValue == value) return;
                ptsaMinValue = value;
                RaisePropertyChanged(() => PtsaMinValue);
            }
        }

        public float PtsaMaxValue
        {
            get { return ptsaMaxValue; }
            set
            {
                if (ptsaMaxValue == value) return;
                ptsaMaxValue = value;
                RaisePropertyChanged(() => PtsaMaxValue);
            }
        }

        /// <summary>
        /// The two thresholds below are independent floats. Each accepts any value, including
        /// negatives and NaN, and notifies under the exact == rule.
        /// </summary>
        public float PtsaColorThreshold
        {
            get { return ptsaColorThreshold; }
            set
            {
                if (ptsaColorThreshold == value) return;
                ptsaColorThreshold = value;
                RaisePropertyChanged(() => PtsaColorThreshold);
            }
        }

        public float PtsaTurbThreshold
        {
            get { return ptsaTurbThreshold; }
            set
            {
                if (ptsaTurbThreshold == value) return;
                ptsaTurbThreshold = value;
                RaisePropertyChanged(() => PtsaTurbThreshold);
            }
        }

        /// <summary>
        /// Product name uses the ordinal string check, so a change of letter case alone counts as a
        /// new name.
        /// </summary>
        public string PtsaProductName
        {
            get { return ptsaProductName; }
            set
            {
                if (String.Equals(ptsaProductName, value, StringComparison.Ordinal)) return;
                ptsaProductName = value;
                RaisePropertyChanged(() => PtsaProductName);
            }
        }

        /// <summary>
        /// Stored with no link to PtsaProductName. Renaming the product does not reset or notify
        /// this factor.
        /// </summary>
        public float PtsaProductFactor
        {
            get { return ptsaProductFactor; }
            set
            {
                if (ptsaProductFactor == value) return;
                ptsaProductFactor = value;
                RaisePropertyChanged(() => PtsaProductFactor);
            }
        }

        /// <summary>
        /// Result stored as ushort. 0 is kept like any other value and carries no special handling
        /// in this setter.
        /// </summary>
        public ushort PtsaCalResult
        {
            get { return ptsaCalResult; }
            set
            {
                if (ptsaCalResult == value) return;
                ptsaCalResult = value;
                RaisePropertyChanged(() => PtsaCalResult);
            }
        }

        public ushort PtsaS365SwitchGate
        {
            get { return ptsaS365SwitchGate; }
            set
            {
                if (ptsaS365SwitchGate == value) return;
                ptsaS365SwitchGate = value;
                RaisePropertyChanged(() => PtsaS365SwitchGate);
            }
        }

        /// <summary>
        /// Stored apart from PtsaS365SwitchGate; no relation between the gate and this value is
        /// checked when either is set.
        /// </summary>
        public ushort PtsaGateHys
        {
            get { return ptsaGateHys; }
            set
            {
                if (ptsaGateHys == value) return;
                ptsaGateHys = value;
                RaisePropertyChanged(() => PtsaGateHys);
            }
        }

        /// <summary>
        /// originScmp0 to originScmp7 are eight float properties with lowercase names over
        /// underscore-prefixed fields. They are separate properties rather than an array, so each
        /// index needs its own binding, and code filling all of them must set the eight one by one.
        /// </summary>
        public float originScmp0
        {
            get { return _originScmp0; }
            set
            {
                if (_originScmp0 == value) return;
                _originScmp0 = value;
                // The lambda names the property originScmp0, not the field _originScmp0. A binding
                // therefore has to use the lowercase property name to receive this notification.
                RaisePropertyChanged(() => originScmp0);
            }
        }

        public float originScmp1
        {
            get { return _originScmp1; }
            set
            {
                if (_originScmp1 == value) return;
                _originScmp1 = value;
                RaisePropertyChanged(() => originScmp1);
            }
        }

        public float originScmp2
        {
            get { return _originScmp2; }
            set
            {
                if (_originScmp2 == value) return;
                _originScmp2 = value;
                RaisePropertyChanged(() => originScmp2);
            }
        }

        public float originScmp3
        {
            get { return _originScmp3; }
            set
            {
                if (_originScmp3 == value) return;
                _originScmp3 = value;
                RaisePropertyChanged(() => originScmp3);
            }
        }

        public float originScmp4
        {
            get { return _originScmp4; }
            set
            {
                if (_originScmp4 == value) return;
                _originScmp4 = value;
                RaisePropertyChanged(() => originScmp4);
            }
        }

        public float originScmp5
        {
            get { return _originScmp5; }
            set
            {
                if (_originScmp5 == value) return;
                _originScmp5 = value;
                RaisePropertyChanged(() => originScmp5);
            }
        }

        public float originScmp6
        {
            get { return _originScmp6; }
            set
            {
                if (_originScmp6 == value) return;
                _originScmp6 = value;
                RaisePropertyChanged(() => originScmp6);
            }
        }

        public float originScmp7
        {
            get { return _originScmp7; }
            set
            {
                if (_originScmp7 == value) return;
                _originScmp7 = value;
                RaisePropertyChanged(() => originScmp7);
            }
        }

        /// <summary>
        /// gainIndexV0 to gainIndexV7 mirror the originScmp set: eight float slots with suffixes 0
        /// to 7. Each one notifies only for itself when its value changes.
        /// </summary>
        public float gainIndexV0
        {
            get { return _gainIndexV0; }
            set
            {
                if (_gainIndexV0 == value) return;
                _gainIndexV0 = value;
                RaisePropertyChanged(() => gainIndexV0);
            }
        }

        public float gainIndexV1
        {
            get { return _gainIndexV1; }
            set
            {
                if (_gainIndexV1 == value) return;
                _gainIndexV1 = value;
                RaisePropertyChanged(() => gainIndexV1);
            }
        }

        public float gainIndexV2
        {
            get { return _gainIndexV2; }
            set
            {
                if (_gainIndexV2 == value) return;
                _gainIndexV2 = value;
                RaisePropertyChanged(() => gainIndexV2);
            }
        }

        public float gainIndexV3
        {
            get { return _gainIndexV3; }
            set
            {
                if (_gainIndexV3 == value) return;
                _gainIndexV3 = value;
                RaisePropertyChanged(() => gainIndexV3);
            }
        }

        public float gainIndexV4
        {
            get { return _gainIndexV4; }
            set
            {
                if (_gainIndexV4 == value) return;
                _gainIndexV4 = value;
                RaisePropertyChanged(() => gainIndexV4);
            }
        }

        public float gainIndexV5
        {
            get { return _gainIndexV5; }
            set
            {
                if (_gainIndexV5 == value) return;
                _gainIndexV5 = value;
                RaisePropertyChanged(() => gainIndexV5);
            }
        }

        public float gainIndexV6
        {
            get { return _gainIndexV6; }
            set
            {
                if (_gainIndexV6 == value) return;
                _gainIndexV6 = value;
                RaisePropertyChanged(() => gainIndexV6);
            }
        }

        /// <summary>
        /// The last of the eight gain slots. Setting all eight to the values they already hold
        /// raises no notifications at all.
        /// </summary>
        public float gainIndexV7
        {
            get { return _gainIndexV7; }
            set
            {
                if (_gainIndexV7 == value) return;
                _gainIndexV7 = value;
                RaisePropertyChanged(() => gainIndexV7);
            }
        }

        /// <summary>
        /// Measurement command slot, using the same identity-based replacement check as the other
        /// commands.
        /// </summary>
        public ReactiveCommand PtsaMeasureCommand
        {
            get { return ptsaMeasureCommand; }
            set
            {
                if (Equals(ptsaMeasureCommand, value)) return;
                ptsaMeasureCommand = value;
                RaisePropertyChanged(() => PtsaMeasureCommand);
            }
        }

        /// <summary>
        /// Zeroing and calibration solution commands below each hold an independent instance.
        /// Replacing one does not affect the measure command or the others.
        /// </summary>
        public ReactiveCommand PtsaCalZeroCommand
        {
            get { return ptsaCalZeroCommand; }
            set
            {
                if (Equals(ptsaCalZeroCommand, value)) return;
                ptsaCalZeroCommand = value;
                RaisePropertyChanged(() => PtsaCalZeroCommand);
            }
        }

        public ReactiveCommand PtsaSetCalSolutionCommand
        {
            get { return ptsaSetCalSolutionCommand; }
            set
            {
                if (Equals(ptsaSetCalSolutionCommand, value)) return;
                ptsaSetCalSolutionCommand = value;
                RaisePropertyChanged(() => PtsaSetCalSolutionCommand);
            }
        }

        public ReactiveCommand PtsaReadCalSolutionCommand
        {
            get { return ptsaReadCalSolutionCommand; }
            set
            {
                if (Equals(ptsaReadCalSolutionCommand, value)) return;
                ptsaReadCalSolutionCommand = value;
                RaisePropertyChanged(() => PtsaReadCalSolutionCommand);
            }
        }

        /// <summary>
        /// Separate from ParametersSaveCommand at the top of the file. The two slots may hold
        /// different commands and are replaced independently.
        /// </summary>
        public ReactiveCommand PtsaParaSaveCommand
        {
            get { return ptsaParaSaveCommand; }
            set
            {
                if (Equals(ptsaParaSaveCommand, value)) return;
                ptsaParaSaveCommand = value;
                RaisePropertyChanged(() => PtsaParaSaveCommand);
            }
        }

        /// <summary>
        /// A float, unlike the ushort PtsaSolution. A value such as 12.5 can be kept here but would
        /// not fit that other property without conversion.
        /// </summary>
        public float PtsaCalSolution
        {
            get { return ptsaCalSolution; }
            set
            {
                if (ptsaCalSolution == value) return;
                ptsaCalSolution = value;
                RaisePropertyChanged(() => PtsaCalSolution);
            }
        }

        /// <summary>
        /// A flag stored on its own. Nothing in this file switches commands or values when it
        /// changes, so any choice between calibration paths rests on code that reads it.
        /// </summary>
        public bool IsOldCal
        {
            get { return isOldCal; }
            set
            {
                if (isOldCal == value) return;
                isOldCal = value;
                RaisePropertyChanged(() => IsOldCal);
            }
        }

        #endregion
    }
}
#pragma warning restore 1998
