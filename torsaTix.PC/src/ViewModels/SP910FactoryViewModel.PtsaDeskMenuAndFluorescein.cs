/*
 * Holds, as one part of the SP910FactoryViewModel partial class, the values and command slots that
 * a view binds to for the Ptsa, desk-menu and fluorescein sections of this device tab. Every
 * property follows one pattern: a private backing field, a getter that returns it, and a setter
 * that returns early when the incoming value equals the stored one, and otherwise stores it and
 * then calls ReactiveUI's RaisePropertyChanged with the property's own name. Numbers and strings
 * are compared by value, and commands through object.Equals, so only real changes reach bindings.
 * No member here reads or writes another member, so values can be assigned in any order.
 */
using System;
using ReactiveUI;
using torsaTix.Core;
using Acr.UserDialogs;
using OxyPlot.Legends;
using System.Windows;
using torsaTix.Modbus;
using Microsoft.Win32;

namespace torsaTix.PC.ViewModels
{
    partial class SP910FactoryViewModel : ModebusDeviceTabCsvViewModel
    {
        /// <summary>
        /// Backing store for PtsaAdvCalNum. As a ushort it holds 0 to 65535 and reads 0 until the
        /// first assignment.
        /// </summary>
        ushort ptsaAdvCalNum;
        /// <summary>
        /// Assigning the current value is a no-op. A two-way binding that writes back the value it
        /// just read therefore does not cause a second notification or a loop between view and view
        /// model.
        /// </summary>
        public ushort PtsaAdvCalNum
        {
            get => ptsaAdvCalNum; set
            {
                // Equality is tested before anything changes. With the field at 3, assigning 3
                // returns here with no notification, while assigning 4 goes on to the store and
                // the notification below.
                if (ptsaAdvCalNum == value) return;

                // The field is written before the notification so that a PropertyChanged handler
                // reading PtsaAdvCalNum sees the new value. Notifying first would hand the handler
                // the stale value.
                ptsaAdvCalNum = value;
                // nameof ties the notified name to the property identifier. Renaming the property
                // through a refactor also renames the string that bindings match against.
                this.RaisePropertyChanged(nameof(PtsaAdvCalNum));
            }
        }

        /// <summary>
        /// Starts false. A bool has only two values, so every assignment that passes the guard
        /// flips the flag and raises exactly one notification.
        /// </summary>
        bool ptsaAdvWriteEnable;
        public bool PtsaAdvWriteEnable
        {
            get => ptsaAdvWriteEnable; set
            {
                if (ptsaAdvWriteEnable == value) return;

                ptsaAdvWriteEnable = value;
                this.RaisePropertyChanged(nameof(PtsaAdvWriteEnable));
            }
        }

        /// <summary>
        /// Float-backed setters compare with ==, which follows IEEE 754 rules: 0.0f and -0.0f count
        /// as equal, and NaN never equals anything, itself included.
        /// </summary>
        float ptsaSlope;
        public float PtsaSlope
        {
            get => ptsaSlope; set
            {
                // NaN == NaN is false, so assigning float.NaN while the field already holds NaN
                // passes this guard and notifies every time. Going from 0.0f to -0.0f does the
                // opposite: it returns here, and the field keeps the positive zero.
                if (ptsaSlope == value) return;

                ptsaSlope = value;
                this.RaisePropertyChanged(nameof(PtsaSlope));
            }
        }

        /// <summary>
        /// PtsaT1 and PtsaT2 have separate fields and setters, so changing one never touches or
        /// re-notifies the other.
        /// </summary>
        float ptsaT1;
        public float PtsaT1
        {
            get => ptsaT1; set
            {
                if (ptsaT1 == value) return;

                ptsaT1 = value;
                this.RaisePropertyChanged(nameof(PtsaT1));
            }
        }

        float ptsaT2;
        public float PtsaT2
        {
            get => ptsaT2; set
            {
                if (ptsaT2 == value) return;

                ptsaT2 = value;
                this.RaisePropertyChanged(nameof(PtsaT2));
            }
        }

        /// <summary>
        /// PtsaT365Di, PtsaS365Di, PtsaT420Di and PtsaS420Di share this ushort pattern. A number
        /// above 65535, or a negative one, does not fit the ushort parameter and cannot reach these
        /// setters without first being narrowed.
        /// </summary>
        ushort ptsaT365Di;
        public ushort PtsaT365Di
        {
            get => ptsaT365Di; set
            {
                if (ptsaT365Di == value) return;

                ptsaT365Di = value;
                this.RaisePropertyChanged(nameof(PtsaT365Di));
            }
        }

        ushort ptsaS365Di;
        public ushort PtsaS365Di
        {
            get => ptsaS365Di; set
            {
                if (ptsaS365Di == value) return;

                ptsaS365Di = value;
                this.RaisePropertyChanged(nameof(PtsaS365Di));
            }
        }

        ushort ptsaT420Di;
        public ushort PtsaT420Di
        {
            get => ptsaT420Di; set
            {
                if (ptsaT420Di == value) return;

                ptsaT420Di = value;
                this.RaisePropertyChanged(nameof(PtsaT420Di));
            }
        }

        ushort ptsaS420Di;
        public ushort PtsaS420Di
        {
            get => ptsaS420Di; set
            {
                if (ptsaS420Di == value) return;

                ptsaS420Di = value;
                this.RaisePropertyChanged(nameof(PtsaS420Di));
            }
        }

        /// <summary>
        /// The byte-backed properties hold only 0 to 255. Anything wider has to be converted to
        /// byte before it can be assigned.
        /// </summary>
        byte ptsaLedt365Num;
        public byte PtsaLedt365Num
        {
            get => ptsaLedt365Num; set
            {
                if (ptsaLedt365Num == value) return;

                ptsaLedt365Num = value;
                this.RaisePropertyChanged(nameof(PtsaLedt365Num));
            }
        }

        /// <summary>
        /// PtsacT365 is a ushort while the neighbouring Num properties are bytes, so the two kinds
        /// accept different ranges: 300 fits here but cannot be held by PtsaLedt365Num.
        /// </summary>
        ushort ptsacT365;
        public ushort PtsacT365
        {
            get => ptsacT365; set
            {
                if (ptsacT365 == value) return;

                ptsacT365 = value;
                this.RaisePropertyChanged(nameof(PtsacT365));
            }
        }

        /// <summary>
        /// PtsaLedt365PdNum has its own field, separate from PtsaLedt365Num. Setting one to 2
        /// leaves the other at whatever it held, and only the changed property is notified.
        /// </summary>
        byte ptsaLedt365PdNum;
        public byte PtsaLedt365PdNum
        {
            get => ptsaLedt365PdNum; set
            {
                if (ptsaLedt365PdNum == value) return;

                ptsaLedt365PdNum = value;
                this.RaisePropertyChanged(nameof(PtsaLedt365PdNum));
            }
        }

        /// <summary>
        /// The S365 members mirror the T365 members above, each with its own backing field. Values
        /// and notifications of the T and S sides never affect each other.
        /// </summary>
        byte ptsaLeds365Num;
        public byte PtsaLeds365Num
        {
            get => ptsaLeds365Num; set
            {
                if (ptsaLeds365Num == value) return;

                ptsaLeds365Num = value;
                this.RaisePropertyChanged(nameof(PtsaLeds365Num));
            }
        }


        /// <summary>
        /// Like PtsacT365, this is a ushort and accepts up to 65535. Its byte neighbours stop at
        /// 255.
        /// </summary>
        ushort ptsacS365;
        public ushort PtsacS365
        {
            get => ptsacS365; set
            {
                if (ptsacS365 == value) return;

                ptsacS365 = value;
                this.RaisePropertyChanged(nameof(PtsacS365));
            }
        }

        byte ptsaLeds365PdNum;
        public byte PtsaLeds365PdNum
        {
            get => ptsaLeds365PdNum; set
            {
                if (ptsaLeds365PdNum == value) return;

                ptsaLeds365PdNum = value;
                this.RaisePropertyChanged(nameof(PtsaLeds365PdNum));
            }
        }

        /// <summary>
        /// The 420 members repeat the 365 members one for one, each with separate storage. Editing
        /// a 420 value leaves every 365 value and its notification untouched.
        /// </summary>
        byte ptsaLedt420Num;
        public byte PtsaLedt420Num
        {
            get => ptsaLedt420Num; set
            {
                if (ptsaLedt420Num == value) return;

                ptsaLedt420Num = value;
                this.RaisePropertyChanged(nameof(PtsaLedt420Num));
            }
        }


        ushort ptsacT420;
        public ushort PtsacT420
        {
            get => ptsacT420; set
            {
                if (ptsacT420 == value) return;

                ptsacT420 = value;
                this.RaisePropertyChanged(nameof(PtsacT420));
            }
        }

        byte ptsaLedt420PdNum;
        public byte PtsaLedt420PdNum
        {
            get => ptsaLedt420PdNum; set
            {
                if (ptsaLedt420PdNum == value) return;

                ptsaLedt420PdNum = value;
                this.RaisePropertyChanged(nameof(PtsaLedt420PdNum));
            }
        }

        byte ptsaLeds420Num;
        public byte PtsaLeds420Num
        {
            get => ptsaLeds420Num; set
            {
                if (ptsaLeds420Num == value) return;
                ptsaLeds420Num = value;
                this.RaisePropertyChanged(nameof(PtsaLeds420Num));
            }
        }


        /// <summary>
        /// PtsacS420 follows the same compare, store, then notify order as every other setter here.
        /// Assigning 0 when the field is 0, its default, raises nothing.
        /// </summary>
        ushort ptsacS420;
        public ushort PtsacS420
        {
            get => ptsacS420; set
            {
                if (ptsacS420 == value) return;

                ptsacS420 = value;
                this.RaisePropertyChanged(nameof(PtsacS420));
            }
        }

        byte ptsaLeds420PdNum;
        public byte PtsaLeds420PdNum
        {
            get => ptsaLeds420PdNum; set
            {
                if (ptsaLeds420PdNum == value) return;
                ptsaLeds420PdNum = value;
                this.RaisePropertyChanged(nameof(PtsaLeds420PdNum));
            }
        }

        /// <summary>
        /// PtsaMaxValue and PtsaMinValue are stored independently. With PtsaMinValue at 10,
        /// assigning PtsaMaxValue = 5 is accepted and raises only PtsaMaxValue's notification, so
        /// these setters do not keep any order between the two.
        /// </summary>
        float ptsaMaxValue;
        public float PtsaMaxValue
        {
            get => ptsaMaxValue; set
            {
                if (ptsaMaxValue == value) return;
                ptsaMaxValue = value;
                this.RaisePropertyChanged(nameof(PtsaMaxValue));
            }
        }
        float ptsaMinValue;
        public float PtsaMinValue
        {
            get => ptsaMinValue; set
            {
                if (ptsaMinValue == value) return;

                ptsaMinValue = value;
                this.RaisePropertyChanged(nameof(PtsaMinValue));
            }
        }
        /// <summary>
        /// PtsaColorLimit and PtsaTurbLimit are plain floats and share the NaN and signed-zero
        /// behaviour of the other float setters.
        /// </summary>
        float ptsaColorLimit;
        public float PtsaColorLimit
        {
            get => ptsaColorLimit; set
            {
                if (ptsaColorLimit == value) return;

                ptsaColorLimit = value;
                this.RaisePropertyChanged(nameof(PtsaColorLimit));
            }
        }
        float ptsaTurbLimit;
        public float PtsaTurbLimit
        {
            get => ptsaTurbLimit; set
            {
                if (ptsaTurbLimit == value) return;

                ptsaTurbLimit = value;
                this.RaisePropertyChanged(nameof(PtsaTurbLimit));
            }
        }
        /// <summary>
        /// Starts null, and the getter returns null until the first assignment that differs from
        /// it.
        /// </summary>
        string ptsaProductName;
        public string PtsaProductName
        {
            get => ptsaProductName; set
            {
                // string.Equals with StringComparison.Ordinal compares char by char and treats two
                // nulls as equal. Null over null returns here; null to "" notifies; "abc" to "ABC"
                // notifies, because case counts and culture rules play no part.
                if (string.Equals(ptsaProductName, value, StringComparison.Ordinal)) return;

                ptsaProductName = value;
                this.RaisePropertyChanged(nameof(PtsaProductName));
            }
        }
        /// <summary>
        /// PtsaProductFactor is a float kept apart from PtsaProductName. Changing the name does not
        /// reset or re-notify the factor, and the reverse also holds.
        /// </summary>
        float ptsaProductFactor;
        public float PtsaProductFactor
        {
            get => ptsaProductFactor; set
            {
                if (ptsaProductFactor == value) return;

                ptsaProductFactor = value;
                this.RaisePropertyChanged(nameof(PtsaProductFactor));
            }
        }
        /// <summary>
        /// The auto-current values form four Min/Max pairs, one each for T365, S365, T420 and S420.
        /// Each setter checks only its own field, so a pair may hold Min 900 and Max 100 without
        /// either setter objecting.
        /// </summary>
        ushort ptsaT365AutoCurrentMin;
        public ushort PtsaT365AutoCurrentMin
        {
            get => ptsaT365AutoCurrentMin; set
            {
                if (ptsaT365AutoCurrentMin == value) return;

                ptsaT365AutoCurrentMin = value;
                this.RaisePropertyChanged(nameof(PtsaT365AutoCurrentMin));
            }
        }
        ushort ptsaT365AutoCurrentMax;
        public ushort PtsaT365AutoCurrentMax
        {
            get => ptsaT365AutoCurrentMax; set
            {
                if (ptsaT365AutoCurrentMax == value) return;

                ptsaT365AutoCurrentMax = value;
                this.RaisePropertyChanged(nameof(PtsaT365AutoCurrentMax));
            }
        }
        /// <summary>
        /// The S365 pair repeats the T365 pair with separate fields. A value written here does not
        /// reach PtsaT365AutoCurrentMin or PtsaT365AutoCurrentMax.
        /// </summary>
        ushort ptsaS365AutoCurrentMin;
        public ushort PtsaS365AutoCurrentMin
        {
            get => ptsaS365AutoCurrentMin; set
            {
                if (ptsaS365AutoCurrentMin == value) return;

                ptsaS365AutoCurrentMin = value;
                this.RaisePropertyChanged(nameof(PtsaS365AutoCurrentMin));
            }
        }
        ushort ptsaS365AutoCurrentMax;
        public ushort PtsaS365AutoCurrentMax
        {
            get => ptsaS365AutoCurrentMax; set
            {
                if (ptsaS365AutoCurrentMax == value) return;

                ptsaS365AutoCurrentMax = value;
                this.RaisePropertyChanged(nameof(PtsaS365AutoCurrentMax));
            }
        }
        ushort ptsaT420AutoCurrentMin;
        public ushort PtsaT420AutoCurrentMin
        {
            get => ptsaT420AutoCurrentMin; set
            {
                if (ptsaT420AutoCurrentMin == value) return;

                ptsaT420AutoCurrentMin = value;
                this.RaisePropertyChanged(nameof(PtsaT420AutoCurrentMin));
            }
        }
        ushort ptsaT420AutoCurrentMax;
        public ushort PtsaT420AutoCurrentMax
        {
            get => ptsaT420AutoCurrentMax; set
            {
                if (ptsaT420AutoCurrentMax == value) return;

                ptsaT420AutoCurrentMax = value;
                this.RaisePropertyChanged(nameof(PtsaT420AutoCurrentMax));
            }
        }
        ushort ptsaS420AutoCurrentMin;
        public ushort PtsaS420AutoCurrentMin
        {
            get => ptsaS420AutoCurrentMin; set
            {
                if (ptsaS420AutoCurrentMin == value) return;

                ptsaS420AutoCurrentMin = value;
                this.RaisePropertyChanged(nameof(PtsaS420AutoCurrentMin));
            }
        }
        /// <summary>
        /// This is the last of the eight auto-current properties and follows the same guard. Both
        /// ushort fields of each pair start at 0 until assigned.
        /// </summary>
        ushort ptsaS420AutoCurrentMax;
        public ushort PtsaS420AutoCurrentMax
        {
            get => ptsaS420AutoCurrentMax; set
            {
                if (ptsaS420AutoCurrentMax == value) return;
                ptsaS420AutoCurrentMax = value;
                this.RaisePropertyChanged(nameof(PtsaS420AutoCurrentMax));
            }
        }

        /// <summary>
        /// Command slots hold ReactiveCommand instances. The property is settable and notifies, so
        /// when the instance is replaced, bound controls switch to the new one.
        /// </summary>
        ReactiveUI.ReactiveCommand deskMenuReadCommand;
        public ReactiveUI.ReactiveCommand DeskMenuReadCommand
        {
            get => deskMenuReadCommand; set
            {
                // object.Equals(a, b) returns true when a and b are the same reference or both
                // null, and otherwise defers to a.Equals(b). Reassigning the same command
                // instance, or null over null, returns without notifying.
                if (object.Equals(deskMenuReadCommand, value))
                {
                    return;
                }
                // The previous instance is only dropped from this field. It is not disposed by
                // this setter.
                deskMenuReadCommand = value;
                this.RaisePropertyChanged(nameof(DeskMenuReadCommand));
            }
        }

        /// <summary>
        /// DeskMenuReadCommand and DeskMenuWriteCommand are separate slots. Assigning one never
        /// changes or re-notifies the other.
        /// </summary>
        ReactiveUI.ReactiveCommand deskMenuWriteCommand;
        public ReactiveUI.ReactiveCommand DeskMenuWriteCommand
        {
            get => deskMenuWriteCommand; set
            {
                if (object.Equals(deskMenuWriteCommand, value))
                {
                    return;
                }
                deskMenuWriteCommand = value;
                this.RaisePropertyChanged(nameof(DeskMenuWriteCommand));
            }
        }

        /// <summary>
        /// The Ptsa command slots start null, and a binding to any of them sees null until an
        /// instance is assigned.
        /// </summary>
        ReactiveUI.ReactiveCommand ptsaReadCommand;
        public ReactiveUI.ReactiveCommand PtsaReadCommand
        {
            get => ptsaReadCommand; set
            {
                if (object.Equals(ptsaReadCommand, value))
                {
                    return;
                }
                ptsaReadCommand = value;
                this.RaisePropertyChanged(nameof(PtsaReadCommand));
            }
        }

        ReactiveUI.ReactiveCommand ptsaWriteCommand;
        public ReactiveUI.ReactiveCommand PtsaWriteCommand
        {
            get => ptsaWriteCommand; set
            {
                if (object.Equals(ptsaWriteCommand, value))
                {
                    return;
                }
                ptsaWriteCommand = value;
                this.RaisePropertyChanged(nameof(PtsaWriteCommand));
            }
        }

        /// <summary>
        /// PtsaAutoCurrentCommand and PtsaReadAdCommand are slots only. The auto-current Min/Max
        /// values above are separate properties and are not changed when these commands are
        /// assigned.
        /// </summary>
        ReactiveUI.ReactiveCommand ptsaAutoCurrentCommand;
        public ReactiveUI.ReactiveCommand PtsaAutoCurrentCommand
        {
            get => ptsaAutoCurrentCommand; set
            {
                if (object.Equals(ptsaAutoCurrentCommand, value))
                {
                    return;
                }
                ptsaAutoCurrentCommand = value;
                this.RaisePropertyChanged(nameof(PtsaAutoCurrentCommand));
            }
        }
        ReactiveUI.ReactiveCommand ptsaReadAdCommand;
        public ReactiveUI.ReactiveCommand PtsaReadAdCommand
        {
            get => ptsaReadAdCommand; set
            {
                if (object.Equals(ptsaReadAdCommand, value))
                {
                    return;
                }
                ptsaReadAdCommand = value;
                this.RaisePropertyChanged(nameof(PtsaReadAdCommand));
            }
        }

        /// <summary>
        /// PtsaAdvCalCommand, PtsaAdvCalReadCommand, PtsaAdvCaculateCommand and
        /// PtsaAdvCalWriteCommand are four independent slots. Assigning one does not affect the
        /// others, and nothing in these setters orders when the commands run.
        /// </summary>
        ReactiveUI.ReactiveCommand ptsaAdvCalCommand;
        public ReactiveUI.ReactiveCommand PtsaAdvCalCommand
        {
            get => ptsaAdvCalCommand; set
            {
                if (object.Equals(ptsaAdvCalCommand, value))
                {
                    return;
                }
                ptsaAdvCalCommand = value;
                this.RaisePropertyChanged(nameof(PtsaAdvCalCommand));
            }
        }
        ReactiveUI.ReactiveCommand ptsaAdvCalReadCommand;
        public ReactiveUI.ReactiveCommand PtsaAdvCalReadCommand
        {
            get => ptsaAdvCalReadCommand; set
            {
                if (object.Equals(ptsaAdvCalReadCommand, value))
                {
                    return;
                }
                ptsaAdvCalReadCommand = value;
                this.RaisePropertyChanged(nameof(PtsaAdvCalReadCommand));
            }
        }
        /// <summary>
        /// The property name is spelled as it stands, and nameof passes that exact spelling to the
        /// notification, so a binding path must match it letter for letter.
        /// </summary>
        ReactiveUI.ReactiveCommand ptsaAdvCaculateCommand;
        public ReactiveUI.ReactiveCommand PtsaAdvCaculateCommand
        {
            get => ptsaAdvCaculateCommand; set
            {
                if (object.Equals(ptsaAdvCaculateCommand, value))
                {
                    return;
                }
                ptsaAdvCaculateCommand = value;
                this.RaisePropertyChanged(nameof(PtsaAdvCaculateCommand));
            }
        }

        ReactiveUI.ReactiveCommand ptsaAdvCalWriteCommand;
        public ReactiveUI.ReactiveCommand PtsaAdvCalWriteCommand
        {
            get => ptsaAdvCalWriteCommand; set
            {
                if (object.Equals(ptsaAdvCalWriteCommand, value))
                {
                    return;
                }
                ptsaAdvCalWriteCommand = value;
                this.RaisePropertyChanged(nameof(PtsaAdvCalWriteCommand));
            }
        }

        /// <summary>
        /// PtsaMeasureCommand, PtsaCalZeroCommand and the calibration-solution commands each keep
        /// their own field under the same object.Equals guard.
        /// </summary>
        ReactiveUI.ReactiveCommand ptsaMeasureCommand;
        public ReactiveUI.ReactiveCommand PtsaMeasureCommand
        {
            get => ptsaMeasureCommand; set
            {
                if (object.Equals(ptsaMeasureCommand, value))
                {
                    return;
                }
                ptsaMeasureCommand = value;
                this.RaisePropertyChanged(nameof(PtsaMeasureCommand));
            }
        }

        ReactiveUI.ReactiveCommand ptsaCalZeroCommand;
        public ReactiveUI.ReactiveCommand PtsaCalZeroCommand
        {
            get => ptsaCalZeroCommand; set
            {
                if (object.Equals(ptsaCalZeroCommand, value))
                {
                    return;
                }
                ptsaCalZeroCommand = value;
                this.RaisePropertyChanged(nameof(PtsaCalZeroCommand));
            }
        }

        ReactiveUI.ReactiveCommand ptsaSetCalSolutionCommand;
        public ReactiveUI.ReactiveCommand PtsaSetCalSolutionCommand
        {
            get => ptsaSetCalSolutionCommand; set
            {
                if (object.Equals(ptsaSetCalSolutionCommand, value))
                {
                    return;
                }
                ptsaSetCalSolutionCommand = value;
                this.RaisePropertyChanged(nameof(PtsaSetCalSolutionCommand));
            }
        }

        ReactiveUI.ReactiveCommand ptsaReadCalSolutionCommand;
        public ReactiveUI.ReactiveCommand PtsaReadCalSolutionCommand
        {
            get => ptsaReadCalSolutionCommand; set
            {
                if (object.Equals(ptsaReadCalSolutionCommand, value))
                {
                    return;
                }
                ptsaReadCalSolutionCommand = value;
                this.RaisePropertyChanged(nameof(PtsaReadCalSolutionCommand));
            }
        }

        /// <summary>
        /// PtsaReadS365DataCommand and PTSAS365DataNum sit together, but the count is a plain
        /// property. Assigning the command does not change PTSAS365DataNum.
        /// </summary>
        ReactiveUI.ReactiveCommand ptsaReadS365DataCommand;
        public ReactiveUI.ReactiveCommand PtsaReadS365DataCommand
        {
            get => ptsaReadS365DataCommand; set
            {
                if (object.Equals(ptsaReadS365DataCommand, value))
                {
                    return;
                }
                ptsaReadS365DataCommand = value;
                this.RaisePropertyChanged(nameof(PtsaReadS365DataCommand));
            }
        }

        /// <summary>
        /// PTSAS365DataNum is an int, unlike the ushort and byte values nearby, so it can hold
        /// negative numbers and numbers above 65535. Its capitalisation differs from the other Ptsa
        /// members, and bindings must use it as written.
        /// </summary>
        int pTSAS365DataNum;
        public int PTSAS365DataNum
        {
            get => pTSAS365DataNum; set
            {
                if (pTSAS365DataNum == value) return;

                pTSAS365DataNum = value;
                this.RaisePropertyChanged(nameof(PTSAS365DataNum));
            }
        }

        ReactiveUI.ReactiveCommand ptsaShieldCheckCommand;
        public ReactiveUI.ReactiveCommand PtsaShieldCheckCommand
        {
            get => ptsaShieldCheckCommand; set
            {
                if (object.Equals(ptsaShieldCheckCommand, value))
                {
                    return;
                }
                ptsaShieldCheckCommand = value;
                this.RaisePropertyChanged(nameof(PtsaShieldCheckCommand));
            }
        }



        /// <summary>
        /// PtsaCalSolution is a float with the usual guard. PtsaSetCalSolutionCommand and
        /// PtsaReadCalSolutionCommand are separate members, and assigning them does not write this
        /// value.
        /// </summary>
        float ptsaCalSolution;
        public float PtsaCalSolution
        {
            get => ptsaCalSolution; set
            {
                if (ptsaCalSolution == value) return;

                ptsaCalSolution = value;
                this.RaisePropertyChanged(nameof(PtsaCalSolution));
            }
        }

        /// <summary>
        /// Ptsat1Start, Ptsat1Step, Ptsat1Max and Ptsat1Min are four unrelated floats as far as
        /// these setters go. A step of 0, a negative step, or a Min above Max is stored and
        /// notified like any other value.
        /// </summary>
        float ptsat1Start;
        public float Ptsat1Start
        {
            get => ptsat1Start; set
            {
                if (ptsat1Start == value) return;

                ptsat1Start = value;
                this.RaisePropertyChanged(nameof(Ptsat1Start));
            }
        }
        float ptsat1Step;
        public float Ptsat1Step
        {
            get => ptsat1Step; set
            {
                if (ptsat1Step == value) return;

                ptsat1Step = value;
                this.RaisePropertyChanged(nameof(Ptsat1Step));
            }
        }
        float ptsat1Max;
        public float Ptsat1Max
        {
            get => ptsat1Max; set
            {
                if (ptsat1Max == value) return;

                ptsat1Max = value;
                this.RaisePropertyChanged(nameof(Ptsat1Max));
            }
        }
        float ptsat1Min;
        public float Ptsat1Min
        {
            get => ptsat1Min; set
            {
                if (ptsat1Min == value) return;

                ptsat1Min = value;
                this.RaisePropertyChanged(nameof(Ptsat1Min));
            }
        }
        /// <summary>
        /// PtsaEndPointMax and PtsaEndPointMin are independent floats as well. Assigning 2.5f to
        /// one leaves the other as it was.
        /// </summary>
        float ptsaEndPointMax;
        public float PtsaEndPointMax
        {
            get => ptsaEndPointMax; set
            {
                if (ptsaEndPointMax == value) return;

                ptsaEndPointMax = value;
                this.RaisePropertyChanged(nameof(PtsaEndPointMax));
            }
        }
        float ptsaEndPointMin;
        public float PtsaEndPointMin
        {
            get => ptsaEndPointMin; set
            {
                if (ptsaEndPointMin == value) return;

                ptsaEndPointMin = value;
                this.RaisePropertyChanged(nameof(PtsaEndPointMin));
            }
        }

        /// <summary>
        /// PtsaT1AutoSetCommand is a slot like the others. Assigning it does not touch Ptsat1Start,
        /// Ptsat1Step, Ptsat1Max or Ptsat1Min.
        /// </summary>
        ReactiveUI.ReactiveCommand ptsaT1AutoSetCommand;
        public ReactiveUI.ReactiveCommand PtsaT1AutoSetCommand
        {
            get => ptsaT1AutoSetCommand; set
            {
                if (object.Equals(ptsaT1AutoSetCommand, value))
                {
                    return;
                }
                ptsaT1AutoSetCommand = value;
                this.RaisePropertyChanged(nameof(PtsaT1AutoSetCommand));
            }
        }

        /// <summary>
        /// The fluorescein command slots use the same object.Equals guard as the Ptsa ones and also
        /// start null.
        /// </summary>
        ReactiveUI.ReactiveCommand fluoresceinReadCommand;
        public ReactiveUI.ReactiveCommand FluoresceinReadCommand
        {
            get => fluoresceinReadCommand; set
            {
                if (object.Equals(fluoresceinReadCommand, value))
                {
                    return;
                }
                fluoresceinReadCommand = value;
                this.RaisePropertyChanged(nameof(FluoresceinReadCommand));
            }
        }

        ReactiveUI.ReactiveCommand fluoresceinWriteCommand;
        public ReactiveUI.ReactiveCommand FluoresceinWriteCommand
        {
            get => fluoresceinWriteCommand; set
            {
                if (object.Equals(fluoresceinWriteCommand, value))
                {
                    return;
                }
                fluoresceinWriteCommand = value;
                this.RaisePropertyChanged(nameof(FluoresceinWriteCommand));
            }
        }

        ReactiveUI.ReactiveCommand fluoresceinReadAdCommand;
        public ReactiveUI.ReactiveCommand FluoresceinReadAdCommand
        {
            get => fluoresceinReadAdCommand; set
            {
                if (object.Equals(fluoresceinReadAdCommand, value))
                {
                    return;
                }
                fluoresceinReadAdCommand = value;
                this.RaisePropertyChanged(nameof(FluoresceinReadAdCommand));
            }
        }

        ReactiveUI.ReactiveCommand fluoresceinAutoCurrentCommand;
        public ReactiveUI.ReactiveCommand FluoresceinAutoCurrentCommand
        {
            get => fluoresceinAutoCurrentCommand; set
            {
                if (object.Equals(fluoresceinAutoCurrentCommand, value))
                {
                    return;
                }
                fluoresceinAutoCurrentCommand = value;
                this.RaisePropertyChanged(nameof(FluoresceinAutoCurrentCommand));
            }
        }


        /// <summary>
        /// FlouoresceinReadSampleCommand uses this spelling in both field and property. nameof
        /// sends that spelling to the notification, so bindings written with the usual spelling
        /// would not match it.
        /// </summary>
        ReactiveUI.ReactiveCommand flouoresceinReadSampleCommand;
        public ReactiveUI.ReactiveCommand FlouoresceinReadSampleCommand
        {
            get => flouoresceinReadSampleCommand; set
            {
                if (object.Equals(flouoresceinReadSampleCommand, value))
                {
                    return;
                }
                flouoresceinReadSampleCommand = value;
                this.RaisePropertyChanged(nameof(FlouoresceinReadSampleCommand));
            }
        }

        /// <summary>
        /// FluoresceinSlopeLow and FluoresceinOffsetLow are separate floats. Setting the slope to
        /// 1.2f notifies only FluoresceinSlopeLow, even if the offset is assigned straight after.
        /// </summary>
        float fluoresceinSlopeLow;
        public float FluoresceinSlopeLow
        {
            get => fluoresceinSlopeLow; set
            {
                if (fluoresceinSlopeLow == value) return;

                fluoresceinSlopeLow = value;
                this.RaisePropertyChanged(nameof(FluoresceinSlopeLow));
            }
        }

        float fluoresceinOffsetLow;
        public float FluoresceinOffsetLow
        {
            get => fluoresceinOffsetLow; set
            {
                if (fluoresceinOffsetLow == value) return;

                fluoresceinOffsetLow = value;
                this.RaisePropertyChanged(nameof(FluoresceinOffsetLow));
            }
        }

        /// <summary>
        /// Fluoresceins470DiLow is a ushort with a Mid counterpart further down. Each has its own
        /// field, so a Low write never changes the Mid value.
        /// </summary>
        ushort fluoresceins470DiLow;
        public ushort Fluoresceins470DiLow
        {
            get => fluoresceins470DiLow; set
            {
                if (fluoresceins470DiLow == value) return;

                fluoresceins470DiLow = value;
                this.RaisePropertyChanged(nameof(Fluoresceins470DiLow));
            }
        }

        /// <summary>
        /// FluoresceinLedNum and FluoresceinPdNum are bytes (0 to 255). Unlike the Ptsa side, which
        /// has one LED and PD number per 365 and 420 member, fluorescein has a single pair of them.
        /// </summary>
        byte fluoresceinLedNum;
        public byte FluoresceinLedNum
        {
            get => fluoresceinLedNum; set
            {
                if (fluoresceinLedNum == value) return;

                fluoresceinLedNum = value;
                this.RaisePropertyChanged(nameof(FluoresceinLedNum));
            }
        }

        byte fluoresceinPdNum;
        public byte FluoresceinPdNum
        {
            get => fluoresceinPdNum; set
            {
                if (fluoresceinPdNum == value) return;

                fluoresceinPdNum = value;
                this.RaisePropertyChanged(nameof(FluoresceinPdNum));
            }
        }

        /// <summary>
        /// FluoresceincS470Low is a ushort and pairs with FluoresceincS470Mid below. The two are
        /// stored and notified separately.
        /// </summary>
        ushort fluoresceincS470Low;
        public ushort FluoresceincS470Low
        {
            get => fluoresceincS470Low; set
            {
                if (fluoresceincS470Low == value) return;

                fluoresceincS470Low = value;
                this.RaisePropertyChanged(nameof(FluoresceincS470Low));
            }
        }

        /// <summary>
        /// FluoresceinMin and FluoresceinMax are independent. With FluoresceinMax at 50, assigning
        /// FluoresceinMin = 80 is accepted and raises only FluoresceinMin's notification.
        /// </summary>
        float fluoresceinMin;
        public float FluoresceinMin
        {
            get => fluoresceinMin; set
            {
                if (fluoresceinMin == value) return;

                fluoresceinMin = value;
                this.RaisePropertyChanged(nameof(FluoresceinMin));
            }
        }
        float fluoresceinMax;
        public float FluoresceinMax
        {
            get => fluoresceinMax; set
            {
                if (fluoresceinMax == value) return;

                fluoresceinMax = value;
                this.RaisePropertyChanged(nameof(FluoresceinMax));
            }
        }
        /// <summary>
        /// Starts null and uses the same ordinal, case-sensitive comparison as PtsaProductName. "
        /// x" and "x" differ, so assigning one over the other notifies.
        /// </summary>
        string fluoresceinProductName;
        public string FluoresceinProductName
        {
            get => fluoresceinProductName; set
            {
                if (string.Equals(fluoresceinProductName, value, StringComparison.Ordinal)) return;

                fluoresceinProductName = value;
                this.RaisePropertyChanged(nameof(FluoresceinProductName));
            }
        }
        /// <summary>
        /// FluoresceinFactor is a float with the usual == guard. A NaN assignment notifies every
        /// time.
        /// </summary>
        float fluoresceinFactor;
        public float FluoresceinFactor
        {
            get => fluoresceinFactor; set
            {
                if (fluoresceinFactor == value) return;

                fluoresceinFactor = value;
                this.RaisePropertyChanged(nameof(FluoresceinFactor));
            }
        }

        /// <summary>
        /// FluoresceinAutoMinLow and FluoresceinAutoMaxLow are ushorts checked only against their
        /// own stored values, so these setters do not enforce Min ≤ Max.
        /// </summary>
        ushort fluoresceinAutoMinLow;
        public ushort FluoresceinAutoMinLow
        {
            get => fluoresceinAutoMinLow; set
            {
                if (fluoresceinAutoMinLow == value) return;

                fluoresceinAutoMinLow = value;
                this.RaisePropertyChanged(nameof(FluoresceinAutoMinLow));
            }
        }
        ushort fluoresceinAutoMaxLow;
        public ushort FluoresceinAutoMaxLow
        {
            get => fluoresceinAutoMaxLow; set
            {
                if (fluoresceinAutoMaxLow == value) return;

                fluoresceinAutoMaxLow = value;
                this.RaisePropertyChanged(nameof(FluoresceinAutoMaxLow));
            }
        }
        /// <summary>
        /// The Mid members mirror the Low ones with their own fields. Updating FluoresceincS470Mid
        /// or Fluoresceins470DiMid leaves the Low values and their notifications untouched.
        /// </summary>
        ushort fluoresceincS470Mid;
        public ushort FluoresceincS470Mid
        {
            get => fluoresceincS470Mid; set
            {
                if (fluoresceincS470Mid == value) return;

                fluoresceincS470Mid = value;
                this.RaisePropertyChanged(nameof(FluoresceincS470Mid));
            }
        }
        ushort fluoresceins470DiMid;
        public ushort Fluoresceins470DiMid
        {
            get => fluoresceins470DiMid; set
            {
                if (fluoresceins470DiMid == value) return;

                fluoresceins470DiMid = value;
                this.RaisePropertyChanged(nameof(Fluoresceins470DiMid));
            }
        }
    }
}
