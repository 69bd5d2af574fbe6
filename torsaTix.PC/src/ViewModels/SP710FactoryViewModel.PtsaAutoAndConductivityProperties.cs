/*
 * Holds the bindable state for the SP710 factory view model's PTSA and conductivity screens: a
 * flag, status text, numeric setpoints and readings, and the command objects the view binds its
 * controls to. Every property is a private backing field plus a setter that compares the incoming
 * value with the stored one and returns early when they match. Otherwise it stores the value and
 * then raises a change notification for that property. Storing before raising matters, because a
 * listener that reads the getter inside its handler then sees the new value. No setter validates,
 * clamps or converts anything; ranges come only from the field types, and commands are only held
 * and announced, never created or run here.
 */
using System;
using System.Reactive;
using System.Timers;
using Acr.UserDialogs;
using CsvHelper;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.File;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using ReactiveUI;
using torsaTix.Model;
using torsaTix.Modbus;
using ReactiveCommand = ReactiveUI.ReactiveCommand;

namespace torsaTix.PC.ViewModels
{
    internal partial class SP710FactoryViewModel : ModebusDeviceTabCsvViewModel
    {
        /// <summary>
        /// Flag with no logic of its own. The early return means writing true over true raises
        /// nothing, so a two-way binding that writes back the value it just read does not fire a
        /// second event.
        /// </summary>
        private bool isNewCal;
        public bool IsNewCal
        {
            get => isNewCal;
            set
            {
                if (isNewCal == value)
                    return;
                // The field is updated before the event, so a handler that reads IsNewCal inside
                // its callback already gets the new value rather than the old one.
                isNewCal = value;
                // The lambda names the property through an expression instead of a string literal,
                // so renaming IsNewCal with a refactoring tool keeps the raised name in step.
                RaisePropertyChanged(() => IsNewCal);
            }
        }

        /// <summary>
        /// Status text for the PTSA run. It starts as null from field initialisation, and null
        /// stays a legal value to assign.
        /// </summary>
        private string ptsarunstatus;

        public string PtsaRunStatus
        {
            get => ptsarunstatus;
            set
            {
                // string.Equals(string, string) is ordinal and case-sensitive and treats two nulls
                // as equal. Changing only letter case, such as "ok" to "OK", still notifies, while
                // null over null or "" over "" does not.
                if (string.Equals(ptsarunstatus, value))
                    return;
                ptsarunstatus = value;
                RaisePropertyChanged(() => PtsaRunStatus);
            }
        }

        /// <summary>
        /// Holds whichever command instance was last assigned. The setter only swaps the reference
        /// and tells the view; it neither builds nor executes the command.
        /// </summary>
        private ReactiveCommand ptsaEnableCommand;

        public ReactiveCommand PtsaEnableCommand
        {
            get => ptsaEnableCommand;
            set
            {
                // The static object.Equals returns true for the same reference or two nulls and
                // otherwise defers to the instance Equals. Reassigning the same command object
                // therefore raises nothing, and clearing an already null field is also silent.
                if (Equals(ptsaEnableCommand, value))
                    return;
                ptsaEnableCommand = value;
                // Announcing the command property lets a bound control pick up the new instance
                // after a reassignment, instead of keeping a reference to the old one.
                RaisePropertyChanged(() => PtsaEnableCommand);
            }
        }

        /// <summary>
        /// The field is spelled ptsaADtestCommand while the property is PtsaADTestCommand. Search
        /// on both spellings when tracing where this command is read or replaced.
        /// </summary>
        private ReactiveCommand ptsaADtestCommand;

        public ReactiveCommand PtsaADTestCommand
        {
            get => ptsaADtestCommand;
            set
            {
                if (Equals(ptsaADtestCommand, value))
                    return;
                ptsaADtestCommand = value;
                RaisePropertyChanged(() => PtsaADTestCommand);
            }
        }

        /// <summary>
        /// Stored as ushort, so only 0 to 65535 can ever be held here. A negative or larger number
        /// cannot reach the field.
        /// </summary>
        private ushort ptCurrentStart;
        public ushort PtsaCurrentStart
        {
            get => ptCurrentStart;
            set
            {
                // Plain integer equality with no tolerance: 10 over 10 returns early, 10 over 11
                // notifies.
                if (ptCurrentStart == value)
                    return;
                ptCurrentStart = value;
                RaisePropertyChanged(() => PtsaCurrentStart);
            }
        }

        /// <summary>
        /// Kept separate from the start value. Each one is stored exactly as assigned, nothing here
        /// derives one from the other, and a step of 0 is stored like any other number.
        /// </summary>
        private ushort ptCurrentStep;
        public ushort PtsaCurrentStep
        {
            get => ptCurrentStep;
            set
            {
                if (ptCurrentStep == value)
                    return;
                ptCurrentStep = value;
                RaisePropertyChanged(() => PtsaCurrentStep);
            }
        }

        /// <summary>
        /// Get and set commands for the current are separate properties with separate
        /// notifications. Replacing one does not touch or announce the other.
        /// </summary>
        private ReactiveCommand ptsaGetCurCommand;

        public ReactiveCommand PtsaGetCurCommand
        {
            get => ptsaGetCurCommand;
            set
            {
                if (Equals(ptsaGetCurCommand, value))
                    return;
                ptsaGetCurCommand = value;
                RaisePropertyChanged(() => PtsaGetCurCommand);
            }
        }

        private ReactiveCommand ptsaSetCurCommand;

        public ReactiveCommand PtsaSetCurCommand
        {
            get => ptsaSetCurCommand;
            set
            {
                if (Equals(ptsaSetCurCommand, value))
                    return;
                ptsaSetCurCommand = value;
                RaisePropertyChanged(() => PtsaSetCurCommand);
            }
        }

        /// <summary>
        /// The start and stop commands for the PC-side auto run are independent fields. Assigning a
        /// new start command leaves the stop command, and its binding, untouched.
        /// </summary>
        private ReactiveCommand ptsaPCAutoCurCommand;

        public ReactiveCommand PtsaPCAutoCurCommand
        {
            get => ptsaPCAutoCurCommand;
            set
            {
                if (Equals(ptsaPCAutoCurCommand, value))
                    return;
                ptsaPCAutoCurCommand = value;
                RaisePropertyChanged(() => PtsaPCAutoCurCommand);
            }
        }

        private ReactiveCommand ptsaStopPCAutoCurCommand;

        public ReactiveCommand PtsaStopPCAutoCurCommand
        {
            get => ptsaStopPCAutoCurCommand;
            set
            {
                if (Equals(ptsaStopPCAutoCurCommand, value))
                    return;
                ptsaStopPCAutoCurCommand = value;
                RaisePropertyChanged(() => PtsaStopPCAutoCurCommand);
            }
        }

        /// <summary>
        /// First of four Start, Step, Max and Min quartets, named T365, S365, T420 and S420. Each
        /// member is its own ushort with its own notification, and the quartets share no state.
        /// </summary>
        private ushort ptsatAutoT365Start;

        public ushort PtsatAutoT365Start
        {
            get => ptsatAutoT365Start;
            set
            {
                // The same exact ushort comparison guards every member of the four quartets, so
                // each redundant write is dropped before any event is raised.
                if (ptsatAutoT365Start == value)
                    return;
                ptsatAutoT365Start = value;
                RaisePropertyChanged(() => PtsatAutoT365Start);
            }
        }

        /// <summary>
        /// Step is stored exactly as given. A value of 0 is accepted, and nothing here checks it
        /// against the distance between Min and Max.
        /// </summary>
        private ushort ptsatAutoT365Step;

        public ushort PtsatAutoT365Step
        {
            get => ptsatAutoT365Step;
            set
            {
                if (ptsatAutoT365Step == value)
                    return;
                ptsatAutoT365Step = value;
                RaisePropertyChanged(() => PtsatAutoT365Step);
            }
        }

        /// <summary>
        /// Max can be at most 65535 by type. Min and Max are separate fields with no cross-check,
        /// so assigning Min 500 and then Max 100 stores both values without complaint.
        /// </summary>
        private ushort ptsatAutoT365Max;

        public ushort PtsatAutoT365Max
        {
            get => ptsatAutoT365Max;
            set
            {
                if (ptsatAutoT365Max == value)
                    return;
                ptsatAutoT365Max = value;
                RaisePropertyChanged(() => PtsatAutoT365Max);
            }
        }

        /// <summary>
        /// Min raises only its own notification. A view showing a range built from Min and Max has
        /// to listen to both properties.
        /// </summary>
        private ushort ptsatAutoT365Min;

        public ushort PtsatAutoT365Min
        {
            get => ptsatAutoT365Min;
            set
            {
                if (ptsatAutoT365Min == value)
                    return;
                ptsatAutoT365Min = value;
                RaisePropertyChanged(() => PtsatAutoT365Min);
            }
        }

        /// <summary>
        /// S365 quartet. It has the same shape and rules as the T365 quartet above but is fully
        /// independent of it.
        /// </summary>
        private ushort ptsatAutoS365Start;

        public ushort PtsatAutoS365Start
        {
            get => ptsatAutoS365Start;
            set
            {
                if (ptsatAutoS365Start == value)
                    return;
                ptsatAutoS365Start = value;
                RaisePropertyChanged(() => PtsatAutoS365Start);
            }
        }

        private ushort ptsatAutoS365Step;

        public ushort PtsatAutoS365Step
        {
            get => ptsatAutoS365Step;
            set
            {
                if (ptsatAutoS365Step == value)
                    return;
                ptsatAutoS365Step = value;
                RaisePropertyChanged(() => PtsatAutoS365Step);
            }
        }

        private ushort ptsatAutoS365Max;

        public ushort PtsatAutoS365Max
        {
            get => ptsatAutoS365Max;
            set
            {
                if (ptsatAutoS365Max == value)
                    return;
                ptsatAutoS365Max = value;
                RaisePropertyChanged(() => PtsatAutoS365Max);
            }
        }

        private ushort ptsatAutoS365Min;

        public ushort PtsatAutoS365Min
        {
            get => ptsatAutoS365Min;
            set
            {
                if (ptsatAutoS365Min == value)
                    return;
                ptsatAutoS365Min = value;
                RaisePropertyChanged(() => PtsatAutoS365Min);
            }
        }

        /// <summary>
        /// T420 quartet. It follows the same Start, Step, Max, Min layout and the same
        /// set-and-notify rules.
        /// </summary>
        private ushort ptsatAutoT420Start;

        public ushort PtsatAutoT420Start
        {
            get => ptsatAutoT420Start;
            set
            {
                if (ptsatAutoT420Start == value)
                    return;
                ptsatAutoT420Start = value;
                RaisePropertyChanged(() => PtsatAutoT420Start);
            }
        }

        private ushort ptsatAutoT420Step;

        public ushort PtsatAutoT420Step
        {
            get => ptsatAutoT420Step;
            set
            {
                if (ptsatAutoT420Step == value)
                    return;
                ptsatAutoT420Step = value;
                RaisePropertyChanged(() => PtsatAutoT420Step);
            }
        }

        private ushort ptsatAutoT420Max;

        public ushort PtsatAutoT420Max
        {
            get => ptsatAutoT420Max;
            set
            {
                if (ptsatAutoT420Max == value)
                    return;
                ptsatAutoT420Max = value;
                RaisePropertyChanged(() => PtsatAutoT420Max);
            }
        }

        private ushort ptsatAutoT420Min;

        public ushort PtsatAutoT420Min
        {
            get => ptsatAutoT420Min;
            set
            {
                if (ptsatAutoT420Min == value)
                    return;
                ptsatAutoT420Min = value;
                RaisePropertyChanged(() => PtsatAutoT420Min);
            }
        }

        /// <summary>
        /// S420 quartet, the last of the four. Its members are likewise plain ushort values with no
        /// cross-validation.
        /// </summary>
        private ushort ptsatAutoS420Start;

        public ushort PtsatAutoS420Start
        {
            get => ptsatAutoS420Start;
            set
            {
                if (ptsatAutoS420Start == value)
                    return;
                ptsatAutoS420Start = value;
                RaisePropertyChanged(() => PtsatAutoS420Start);
            }
        }

        private ushort ptsatAutoS420Step;

        public ushort PtsatAutoS420Step
        {
            get => ptsatAutoS420Step;
            set
            {
                if (ptsatAutoS420Step == value)
                    return;
                ptsatAutoS420Step = value;
                RaisePropertyChanged(() => PtsatAutoS420Step);
            }
        }

        private ushort ptsatAutoS420Max;

        public ushort PtsatAutoS420Max
        {
            get => ptsatAutoS420Max;
            set
            {
                if (ptsatAutoS420Max == value)
                    return;
                ptsatAutoS420Max = value;
                RaisePropertyChanged(() => PtsatAutoS420Max);
            }
        }

        private ushort ptsatAutoS420Min;

        public ushort PtsatAutoS420Min
        {
            get => ptsatAutoS420Min;
            set
            {
                if (ptsatAutoS420Min == value)
                    return;
                ptsatAutoS420Min = value;
                RaisePropertyChanged(() => PtsatAutoS420Min);
            }
        }

        /// <summary>
        /// Three measure commands follow (DI, 100 and NO8 in their names), each with its own field.
        /// Here the field is spelled ptsatMeasureDICOmmand, differing in case from the property.
        /// </summary>
        private ReactiveCommand ptsatMeasureDICOmmand;

        public ReactiveCommand PtsatMeasureDICommand
        {
            get => ptsatMeasureDICOmmand;
            set
            {
                if (Equals(ptsatMeasureDICOmmand, value))
                    return;
                ptsatMeasureDICOmmand = value;
                RaisePropertyChanged(() => PtsatMeasureDICommand);
            }
        }

        private ReactiveCommand ptsatMeasure100Command;

        public ReactiveCommand PtsatMeasure100Command
        {
            get => ptsatMeasure100Command;
            set
            {
                if (Equals(ptsatMeasure100Command, value))
                    return;
                ptsatMeasure100Command = value;
                RaisePropertyChanged(() => PtsatMeasure100Command);
            }
        }

        /// <summary>
        /// Paired by name with PtsaNO8Value below. The command and the float are independent
        /// properties, so setting one never raises a notification for the other.
        /// </summary>
        private ReactiveCommand ptsatMeasureNO8Command;

        public ReactiveCommand PtsatMeasureNO8Command
        {
            get => ptsatMeasureNO8Command;
            set
            {
                if (Equals(ptsatMeasureNO8Command, value))
                    return;
                ptsatMeasureNO8Command = value;
                RaisePropertyChanged(() => PtsatMeasureNO8Command);
            }
        }

        /// <summary>
        /// Calibrate and write-slope commands are held side by side but stored and announced
        /// separately. Swapping the calibrate command does not refresh a binding on the write-slope
        /// command.
        /// </summary>
        private ReactiveCommand ptsaCalibrateCommand;

        public ReactiveCommand PtsaCalibrateCommand
        {
            get => ptsaCalibrateCommand;
            set
            {
                if (Equals(ptsaCalibrateCommand, value))
                    return;
                ptsaCalibrateCommand = value;
                RaisePropertyChanged(() => PtsaCalibrateCommand);
            }
        }

        private ReactiveCommand ptsaWriteSlopeCommand;

        public ReactiveCommand PtsaWriteSlopeCommand
        {
            get => ptsaWriteSlopeCommand;
            set
            {
                if (Equals(ptsaWriteSlopeCommand, value))
                    return;
                ptsaWriteSlopeCommand = value;
                RaisePropertyChanged(() => PtsaWriteSlopeCommand);
            }
        }


        /// <summary>
        /// The field and property both carry the spelling Caculate. Any lookup by name, including
        /// the expression inside RaisePropertyChanged, must use that exact spelling.
        /// </summary>
        private ReactiveCommand ptsatCaculateT1Command;

        public ReactiveCommand PtsatCaculateT1Command
        {
            get => ptsatCaculateT1Command;
            set
            {
                if (Equals(ptsatCaculateT1Command, value))
                    return;
                ptsatCaculateT1Command = value;
                RaisePropertyChanged(() => PtsatCaculateT1Command);
            }
        }

        /// <summary>
        /// The write-T1 command has its own field. A new instance assigned here is announced even
        /// when the calculate command stays the same.
        /// </summary>
        private ReactiveCommand ptsatWriteT1Command;

        public ReactiveCommand PtsatWriteT1Command
        {
            get => ptsatWriteT1Command;
            set
            {
                if (Equals(ptsatWriteT1Command, value))
                    return;
                ptsatWriteT1Command = value;
                RaisePropertyChanged(() => PtsatWriteT1Command);
            }
        }

        /// <summary>
        /// Floats are compared with ==, which is exact. 2.5f over 2.5f returns early, but NaN never
        /// equals itself, so every NaN write notifies; -0f equals 0f, so flipping the sign of zero
        /// raises nothing.
        /// </summary>
        private float ptsaNO8Value;
        public float PtsaNO8Value
        {
            get => ptsaNO8Value;
            set
            {
                if (ptsaNO8Value == value)
                    return;
                ptsaNO8Value = value;
                RaisePropertyChanged(() => PtsaNO8Value);
            }
        }

        /// <summary>
        /// First of six reading and command pairs, numbered 200, 100, 50, 20, 10 and 5 in their
        /// names. Each Ptsa2Solution*PGA float sits next to the Ptsa2Set*PGACommand that carries
        /// the same number.
        /// </summary>
        private float ptsa2Solution200PGA;
        public float Ptsa2Solution200PGA
        {
            get => ptsa2Solution200PGA;
            set
            {
                // Exact float test: 200f over 200f is skipped, while 200f over 199.99f notifies.
                // Near 200 the float spacing is about 0.000015, so closer inputs collapse to the
                // same float and are skipped too.
                if (ptsa2Solution200PGA == value)
                    return;
                ptsa2Solution200PGA = value;
                RaisePropertyChanged(() => Ptsa2Solution200PGA);
            }
        }

        /// <summary>
        /// Setting the 200 command has no effect on the 200 float above; the two are linked only by
        /// name.
        /// </summary>
        private ReactiveCommand ptsa2Set200PGACommand;

        public ReactiveCommand Ptsa2Set200PGACommand
        {
            get => ptsa2Set200PGACommand;
            set
            {
                if (Equals(ptsa2Set200PGACommand, value))
                    return;
                ptsa2Set200PGACommand = value;
                RaisePropertyChanged(() => Ptsa2Set200PGACommand);
            }
        }

        /// <summary>
        /// Second pair. Its float starts at 0f from field initialisation, like every float here,
        /// until something assigns it.
        /// </summary>
        private float ptsa2Solution100PGA;
        public float Ptsa2Solution100PGA
        {
            get => ptsa2Solution100PGA;
            set
            {
                if (ptsa2Solution100PGA == value)
                    return;
                ptsa2Solution100PGA = value;
                RaisePropertyChanged(() => Ptsa2Solution100PGA);
            }
        }

        private ReactiveCommand ptsa2Set100PGACommand;

        public ReactiveCommand Ptsa2Set100PGACommand
        {
            get => ptsa2Set100PGACommand;
            set
            {
                if (Equals(ptsa2Set100PGACommand, value))
                    return;
                ptsa2Set100PGACommand = value;
                RaisePropertyChanged(() => Ptsa2Set100PGACommand);
            }
        }

        /// <summary>
        /// Third pair. It follows the same exact-comparison rule for its float and the
        /// reference-comparison rule for its command.
        /// </summary>
        private float ptsa2Solution50PGA;
        public float Ptsa2Solution50PGA
        {
            get => ptsa2Solution50PGA;
            set
            {
                if (ptsa2Solution50PGA == value)
                    return;
                ptsa2Solution50PGA = value;
                RaisePropertyChanged(() => Ptsa2Solution50PGA);
            }
        }

        private ReactiveCommand ptsa2Set50PGACommand;

        public ReactiveCommand Ptsa2Set50PGACommand
        {
            get => ptsa2Set50PGACommand;
            set
            {
                if (Equals(ptsa2Set50PGACommand, value))
                    return;
                ptsa2Set50PGACommand = value;
                RaisePropertyChanged(() => Ptsa2Set50PGACommand);
            }
        }

        /// <summary>
        /// Fourth pair. Like the others, its value and its command notify independently of each
        /// other.
        /// </summary>
        private float ptsa2Solution20PGA;
        public float Ptsa2Solution20PGA
        {
            get => ptsa2Solution20PGA;
            set
            {
                if (ptsa2Solution20PGA == value)
                    return;
                ptsa2Solution20PGA = value;
                RaisePropertyChanged(() => Ptsa2Solution20PGA);
            }
        }

        private ReactiveCommand ptsa2Set20PGACommand;

        public ReactiveCommand Ptsa2Set20PGACommand
        {
            get => ptsa2Set20PGACommand;
            set
            {
                if (Equals(ptsa2Set20PGACommand, value))
                    return;
                ptsa2Set20PGACommand = value;
                RaisePropertyChanged(() => Ptsa2Set20PGACommand);
            }
        }

        /// <summary>
        /// Fifth pair. Nothing here orders the six values or checks that the 10 reading lies
        /// between the 5 and 20 readings.
        /// </summary>
        private float ptsa2Solution10PGA;
        public float Ptsa2Solution10PGA
        {
            get => ptsa2Solution10PGA;
            set
            {
                if (ptsa2Solution10PGA == value)
                    return;
                ptsa2Solution10PGA = value;
                RaisePropertyChanged(() => Ptsa2Solution10PGA);
            }
        }

        private ReactiveCommand ptsa2Set10PGACommand;

        public ReactiveCommand Ptsa2Set10PGACommand
        {
            get => ptsa2Set10PGACommand;
            set
            {
                if (Equals(ptsa2Set10PGACommand, value))
                    return;
                ptsa2Set10PGACommand = value;
                RaisePropertyChanged(() => Ptsa2Set10PGACommand);
            }
        }

        /// <summary>
        /// Last of the six pairs. Its float and command are stored and announced the same way as
        /// the rest.
        /// </summary>
        private float ptsa2Solution5PGA;
        public float Ptsa2Solution5PGA
        {
            get => ptsa2Solution5PGA;
            set
            {
                if (ptsa2Solution5PGA == value)
                    return;
                ptsa2Solution5PGA = value;
                RaisePropertyChanged(() => Ptsa2Solution5PGA);
            }
        }

        private ReactiveCommand ptsa2Set5PGACommand;

        public ReactiveCommand Ptsa2Set5PGACommand
        {
            get => ptsa2Set5PGACommand;
            set
            {
                if (Equals(ptsa2Set5PGACommand, value))
                    return;
                ptsa2Set5PGACommand = value;
                RaisePropertyChanged(() => Ptsa2Set5PGACommand);
            }
        }


        /// <summary>
        /// The start-test and read-test commands are separate properties. Replacing the start
        /// command does not announce anything for the read command.
        /// </summary>
        private ReactiveCommand ptsaStartTestCommand;

        public ReactiveCommand PtsaStartTestCommand
        {
            get => ptsaStartTestCommand;
            set
            {
                if (Equals(ptsaStartTestCommand, value))
                    return;
                ptsaStartTestCommand = value;
                RaisePropertyChanged(() => PtsaStartTestCommand);
            }
        }

        private ReactiveCommand ptsaReadTestCommand;

        public ReactiveCommand PtsaReadTestCommand
        {
            get => ptsaReadTestCommand;
            set
            {
                if (Equals(ptsaReadTestCommand, value))
                    return;
                ptsaReadTestCommand = value;
                RaisePropertyChanged(() => PtsaReadTestCommand);
            }
        }

        //电导率
        private ReactiveCommand condReadCommand;

        /// <summary>
        /// Read, write and CalR commands for the conductivity block. Each is held and announced
        /// independently, like the PTSA commands above.
        /// </summary>
        public ReactiveCommand CondReadCommand
        {
            get => condReadCommand;
            set
            {
                if (Equals(condReadCommand, value))
                    return;
                condReadCommand = value;
                RaisePropertyChanged(() => CondReadCommand);
            }
        }


        private ReactiveCommand condWriteCommand;

        public ReactiveCommand CondWriteCommand
        {
            get => condWriteCommand;
            set
            {
                if (Equals(condWriteCommand, value))
                    return;
                condWriteCommand = value;
                RaisePropertyChanged(() => CondWriteCommand);
            }
        }

        /// <summary>
        /// The CalR command is stored like the others. Nothing here runs it, and its notification
        /// fires only when a different instance is assigned.
        /// </summary>
        private ReactiveCommand condCalRCommand;

        public ReactiveCommand CondCalRCommand
        {
            get => condCalRCommand;
            set
            {
                if (Equals(condCalRCommand, value))
                    return;
                condCalRCommand = value;
                RaisePropertyChanged(() => CondCalRCommand);
            }
        }

        /// <summary>
        /// First of four index-named floats, CondRg0 to CondRg3. There is no array or indexer over
        /// them, so code that works on all four has to name each property.
        /// </summary>
        private float condRg0;
        public float CondRg0
        {
            get => condRg0;
            set
            {
                if (condRg0 == value)
                    return;
                condRg0 = value;
                RaisePropertyChanged(() => CondRg0);
            }
        }

        private float condRg1;
        public float CondRg1
        {
            get => condRg1;
            set
            {
                if (condRg1 == value)
                    return;
                condRg1 = value;
                RaisePropertyChanged(() => CondRg1);
            }
        }

        private float condRg2;
        public float CondRg2
        {
            get => condRg2;
            set
            {
                if (condRg2 == value)
                    return;
                condRg2 = value;
                RaisePropertyChanged(() => CondRg2);
            }
        }

        private float condRg3;
        public float CondRg3
        {
            get => condRg3;
            set
            {
                if (condRg3 == value)
                    return;
                condRg3 = value;
                RaisePropertyChanged(() => CondRg3);
            }
        }

        /// <summary>
        /// First of four CondSampleRx floats, indexed 0 to 3 like the CondRg group. The two groups
        /// are separate fields, and nothing here keeps them in step.
        /// </summary>
        private float condSampleRx0;
        public float CondSampleRx0
        {
            get => condSampleRx0;
            set
            {
                if (condSampleRx0 == value)
                    return;
                condSampleRx0 = value;
                RaisePropertyChanged(() => CondSampleRx0);
            }
        }

        private float condSampleRx1;
        public float CondSampleRx1
        {
            get => condSampleRx1;
            set
            {
                if (condSampleRx1 == value)
                    return;
                condSampleRx1 = value;
                RaisePropertyChanged(() => CondSampleRx1);
            }
        }

        private float condSampleRx2;
        public float CondSampleRx2
        {
            get => condSampleRx2;
            set
            {
                if (condSampleRx2 == value)
                    return;
                condSampleRx2 = value;
                RaisePropertyChanged(() => CondSampleRx2);
            }
        }

        private float condSampleRx3;
        public float CondSampleRx3
        {
            get => condSampleRx3;
            set
            {
                if (condSampleRx3 == value)
                    return;
                condSampleRx3 = value;
                RaisePropertyChanged(() => CondSampleRx3);
            }
        }

        /// <summary>
        /// Single float. Assigning it raises only the CondTempCp notification and changes no other
        /// value.
        /// </summary>
        private float condTempCp;
        public float CondTempCp
        {
            get => condTempCp;
            set
            {
                if (condTempCp == value)
                    return;
                condTempCp = value;
                RaisePropertyChanged(() => CondTempCp);
            }
        }

        /// <summary>
        /// CondCondK, CondIntercept, CondPowFactor and CondRmeasure are separate floats. None is
        /// computed from another here, so each shows exactly what was last assigned.
        /// </summary>
        private float condCondK;
        public float CondCondK
        {
            get => condCondK;
            set
            {
                if (condCondK == value)
                    return;
                condCondK = value;
                RaisePropertyChanged(() => CondCondK);
            }
        }

        private float condIntercept;
        public float CondIntercept
        {
            get => condIntercept;
            set
            {
                if (condIntercept == value)
                    return;
                condIntercept = value;
                RaisePropertyChanged(() => CondIntercept);
            }
        }

        private float condPowFactor;
        public float CondPowFactor
        {
            get => condPowFactor;
            set
            {
                if (condPowFactor == value)
                    return;
                condPowFactor = value;
                RaisePropertyChanged(() => CondPowFactor);
            }
        }

        /// <summary>
        /// A float reading. Repeated identical readings are suppressed by the equality guard, so a
        /// bound view sees no event when the value has not changed.
        /// </summary>
        private float condRmeasure;
        public float CondRmeasure
        {
            get => condRmeasure;
            set
            {
                if (condRmeasure == value)
                    return;
                condRmeasure = value;
                RaisePropertyChanged(() => CondRmeasure);
            }
        }

        /// <summary>
        /// Stored as ushort, so only whole numbers from 0 to 65535 fit. The setter does not check
        /// which values are meaningful.
        /// </summary>
        private ushort condForm;
        public ushort CondForm
        {
            get => condForm;
            set
            {
                if (condForm == value)
                    return;
                condForm = value;
                RaisePropertyChanged(() => CondForm);
            }
        }

        /// <summary>
        /// Float factor. The exact equality rule applies, so 0.5f over 0.5f is skipped and 0.5f
        /// over 0.51f notifies.
        /// </summary>
        private float condTdsFactor;
        public float CondTdsFactor
        {
            get => condTdsFactor;
            set
            {
                if (condTdsFactor == value)
                    return;
                condTdsFactor = value;
                RaisePropertyChanged(() => CondTdsFactor);
            }
        }

        /// <summary>
        /// uint field holding 0 to 4294967295. It is wider than the ushort fields, and a negative
        /// value cannot be stored.
        /// </summary>
        private uint condSolution;
        public uint CondSolution
        {
            get => condSolution;
            set
            {
                if (condSolution == value)
                    return;
                condSolution = value;
                RaisePropertyChanged(() => CondSolution);
            }
        }

        /// <summary>
        /// Also uint. It has no link in code to CondSolution, so changing one never updates or
        /// notifies the other.
        /// </summary>
        private uint condUserDefineCond;
        public uint CondUserDefineCond
        {
            get => condUserDefineCond;
            set
            {
                if (condUserDefineCond == value)
                    return;
                condUserDefineCond = value;
                RaisePropertyChanged(() => CondUserDefineCond);
            }
        }

        /// <summary>
        /// The two ending-point limits are floats, while their Solution counterparts below are
        /// ushort. Fractional limits fit here but not in those counterparts.
        /// </summary>
        private float condEndingPointLimit;
        public float CondEndingPointLimit
        {
            get => condEndingPointLimit;
            set
            {
                if (condEndingPointLimit == value)
                    return;
                condEndingPointLimit = value;
                RaisePropertyChanged(() => CondEndingPointLimit);
            }
        }

        private float condEndingPointAbsLimit;
        public float CondEndingPointAbsLimit
        {
            get => condEndingPointAbsLimit;
            set
            {
                if (condEndingPointAbsLimit == value)
                    return;
                condEndingPointAbsLimit = value;
                RaisePropertyChanged(() => CondEndingPointAbsLimit);
            }
        }

        /// <summary>
        /// ushort companion to the float limit above. Values from 0 to 65535 are stored as given.
        /// </summary>
        private ushort condEndingPointLimitSolution;
        public ushort CondEndingPointLimitSolution
        {
            get => condEndingPointLimitSolution;
            set
            {
                if (condEndingPointLimitSolution == value)
                    return;
                condEndingPointLimitSolution = value;
                RaisePropertyChanged(() => CondEndingPointLimitSolution);
            }
        }

        private ushort condEndingPointAbsLimitSolution;
        public ushort CondEndingPointAbsLimitSolution
        {
            get => condEndingPointAbsLimitSolution;
            set
            {
                if (condEndingPointAbsLimitSolution == value)
                    return;
                condEndingPointAbsLimitSolution = value;
                RaisePropertyChanged(() => CondEndingPointAbsLimitSolution);
            }
        }

        /// <summary>
        /// A single ushort despite the List in its name. It holds one number, not a collection.
        /// </summary>
        private ushort condRList;
        public ushort CondRList
        {
            get => condRList;
            set
            {
                if (condRList == value)
                    return;
                condRList = value;
                RaisePropertyChanged(() => CondRList);
            }
        }

        //电导率标定
        private ReactiveCommand setCondCalibSolutionCommand;

        /// <summary>
        /// Commands for setting the calibration solution, calibrating, measuring and fetching test
        /// data each have their own field. Any of them can be replaced alone.
        /// </summary>
        public ReactiveCommand SetCondCalibSolutionCommand
        {
            get => setCondCalibSolutionCommand;
            set
            {
                if (Equals(setCondCalibSolutionCommand, value))
                    return;
                setCondCalibSolutionCommand = value;
                RaisePropertyChanged(() => SetCondCalibSolutionCommand);
            }
        }

        private ReactiveCommand calibrateCondCommand;

        public ReactiveCommand CalibrateCondCommand
        {
            get => calibrateCondCommand;
            set
            {
                if (Equals(calibrateCondCommand, value))
                    return;
                calibrateCondCommand = value;
                RaisePropertyChanged(() => CalibrateCondCommand);
            }
        }

        private ReactiveCommand measureCondCommand;

        public ReactiveCommand MeasureCondCommand
        {
            get => measureCondCommand;
            set
            {
                if (Equals(measureCondCommand, value))
                    return;
                measureCondCommand = value;
                RaisePropertyChanged(() => MeasureCondCommand);
            }
        }

        private ReactiveCommand condTestDataCommand;

        public ReactiveCommand CondTestDataCommand
        {
            get => condTestDataCommand;
            set
            {
                if (Equals(condTestDataCommand, value))
                    return;
                condTestDataCommand = value;
                RaisePropertyChanged(() => CondTestDataCommand);
            }
        }

        /// <summary>
        /// A float, unlike the uint CondSolution. A value such as 12.5 fits here but would have to
        /// be rounded or truncated to go into CondSolution; nothing here copies between the two.
        /// </summary>
        private float condCalibSolution;

        public float CondCalibSolution
        {
            get => condCalibSolution;
            set
            {
                if (condCalibSolution == value)
                    return;

                condCalibSolution = value;
                RaisePropertyChanged(() => CondCalibSolution);
            }
        }


        /// <summary>
        /// Temperature read command. Like every command here, it is stored by reference and
        /// announced only when a different instance, or null, replaces the current one.
        /// </summary>
        private ReactiveCommand temperatureReadCommand;

        public ReactiveCommand TemperatureReadCommand
        {
            get => temperatureReadCommand;
            set
            {
                if (Equals(temperatureReadCommand, value))
                    return;
                temperatureReadCommand = value;
                RaisePropertyChanged(() => TemperatureReadCommand);
            }
        }

    }
}
