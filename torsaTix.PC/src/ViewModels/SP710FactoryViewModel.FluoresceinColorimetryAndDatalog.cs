/*
 * Holds the bindable state of the fluorescein and colorimetric calibration screens and browses
 * datalog files stored on the device, with every device read going through _sfcMaster.
 * ReadFileList runs first: it reads the datalog info and file names, fills SLogFileNameList and
 * LogFileNameList, and sizes the LogList and LogListFileName caches. Either ReadLogFile overload
 * then reads one file's records into FileLogRecordList and into that file's LogList slot.
 * SelectChangeShowLogFile shows a file that was already read, from that cache, with no device
 * traffic. All of this depends on SLogFileNameList, LogList and LogListFileName using the same
 * positions, which ReadFileList sets up.
 */
using MvvmCross;
using ReactiveUI;
using ReactiveUI.Legacy;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;

using torsaTix.Core.Services;
using torsaTix.Modbus;
using torsaTix.Model;
using torsaTix.Model.SubFuncCode;
using torsaTix.PC.Constant;

using Acr.UserDialogs;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.ViewModels
{
    partial class SP710FactoryViewModel : ModebusDeviceTabCsvViewModel
    {
        /// <summary>
        /// The device connection used by ReadFileList, ClearAllDataLog and both ReadLogFile
        /// overloads. ClearAllDataLog is the only one of these that checks it for null.
        /// </summary>
        SP700ModbusRtuMaster _sfcMaster;

        #region Fluorescein Sensor Calibration
        /// <summary>
        /// Backing field for the first of many bound properties that share one pattern. The setter
        /// returns early when the value is unchanged, so no PropertyChanged fires. A new value
        /// raises PropertyChanged with the name taken from ConstantString, so that constant must
        /// match the property name the view binds to.
        /// </summary>
        ushort fluoresceincS470Low;
        public ushort FluoresceincS470Low
        {
            get
            {
                return fluoresceincS470Low;
            }
            set
            {
                if (this.fluoresceincS470Low == value)
                {
                    return;
                }
                this.fluoresceincS470Low = value;
                this.RaisePropertyChanged(ConstantString.FluoresceincS470Low);
            }
        }
        ushort fluoresceincS470Mid;
        public ushort FluoresceincS470Mid
        {
            get
            {
                return fluoresceincS470Mid;
            }
            set
            {
                if (this.fluoresceincS470Mid == value)
                {
                    return;
                }
                this.fluoresceincS470Mid = value;
                this.RaisePropertyChanged(ConstantString.FluoresceincS470Mid);
            }
        }
        ushort fluoresceincS470High;
        public ushort FluoresceincS470High
        {
            get
            {
                return fluoresceincS470High;
            }
            set
            {
                if (this.fluoresceincS470High == value)
                {
                    return;
                }
                this.fluoresceincS470High = value;
                this.RaisePropertyChanged(ConstantString.FluoresceincS470High);
            }
        }
        /// <summary>
        /// Min/max pairs for the low, mid and high levels. They are plain ushort values with no
        /// check that min is below max, so any ordering set here is stored as given.
        /// </summary>
        ushort fluoresceinLowAutoMin;
        public ushort FluoresceinLowAutoMin
        {
            get
            {
                return fluoresceinLowAutoMin;
            }
            set
            {
                if (this.fluoresceinLowAutoMin == value)
                {
                    return;
                }
                this.fluoresceinLowAutoMin = value;
                this.RaisePropertyChanged(ConstantString.FluoresceinLowAutoMin);
            }
        }
        ushort fluoresceinLowAutoMax;
        public ushort FluoresceinLowAutoMax
        {
            get
            {
                return fluoresceinLowAutoMax;
            }
            set
            {
                if (this.fluoresceinLowAutoMax == value)
                {
                    return;
                }
                this.fluoresceinLowAutoMax = value;
                this.RaisePropertyChanged(ConstantString.FluoresceinLowAutoMax);
            }
        }
        ushort fluoresceinMidAutoMin;
        public ushort FluoresceinMidAutoMin
        {
            get
            {
                return fluoresceinMidAutoMin;
            }
            set
            {
                if (this.fluoresceinMidAutoMin == value)
                {
                    return;
                }
                this.fluoresceinMidAutoMin = value;
                this.RaisePropertyChanged(ConstantString.FluoresceinMidAutoMin);
            }
        }
        ushort fluoresceinMidAutoMax;
        public ushort FluoresceinMidAutoMax
        {
            get
            {
                return fluoresceinMidAutoMax;
            }
            set
            {
                if (this.fluoresceinMidAutoMax == value)
                {
                    return;
                }
                this.fluoresceinMidAutoMax = value;
                this.RaisePropertyChanged(ConstantString.FluoresceinMidAutoMax);
            }
        }
        ushort fluoresceinHighAutoMin;
        public ushort FluoresceinHighAutoMin
        {
            get
            {
                return fluoresceinHighAutoMin;
            }
            set
            {
                if (this.fluoresceinHighAutoMin == value)
                {
                    return;
                }
                this.fluoresceinHighAutoMin = value;
                this.RaisePropertyChanged(ConstantString.FluoresceinHighAutoMin);
            }
        }
        ushort fluoresceinHighAutoMax;
        public ushort FluoresceinHighAutoMax
        {
            get
            {
                return fluoresceinHighAutoMax;
            }
            set
            {
                if (this.fluoresceinHighAutoMax == value)
                {
                    return;
                }
                this.fluoresceinHighAutoMax = value;
                this.RaisePropertyChanged(ConstantString.FluoresceinHighAutoMax);
            }
        }
        /// <summary>
        /// One change limit per level (low, mid, high). These use the same setter pattern with no
        /// range check.
        /// </summary>
        ushort fluoresceinChangeLimitLow;
        public ushort FluoresceinChangeLimitLow
        {
            get
            {
                return fluoresceinChangeLimitLow;
            }
            set
            {
                if (this.fluoresceinChangeLimitLow == value)
                {
                    return;
                }
                this.fluoresceinChangeLimitLow = value;
                this.RaisePropertyChanged(ConstantString.FluoresceinChangeLimitLow);
            }
        }
        ushort fluoresceinChangeLimitMid;
        public ushort FluoresceinChangeLimitMid
        {
            get
            {
                return fluoresceinChangeLimitMid;
            }
            set
            {
                if (this.fluoresceinChangeLimitMid == value)
                {
                    return;
                }
                this.fluoresceinChangeLimitMid = value;
                this.RaisePropertyChanged(ConstantString.FluoresceinChangeLimitMid);
            }
        }
        ushort fluoresceinChangeLimitHigh;
        public ushort FluoresceinChangeLimitHigh
        {
            get
            {
                return fluoresceinChangeLimitHigh;
            }
            set
            {
                if (this.fluoresceinChangeLimitHigh == value)
                {
                    return;
                }
                this.fluoresceinChangeLimitHigh = value;
                this.RaisePropertyChanged(ConstantString.FluoresceinChangeLimitHigh);
            }
        }

        /// <summary>
        /// Uses the WPF Visibility enum, so a view can bind an element's Visibility to it directly.
        /// Visible, Hidden and Collapsed compare as distinct values.
        /// </summary>
        Visibility fluoresceinVisibility;
        public Visibility FluoresceinVisibility
        {
            get
            {
                return fluoresceinVisibility;
            }
            set
            {
                if (this.fluoresceinVisibility == value)
                {
                    return;
                }
                this.fluoresceinVisibility = value;
                this.RaisePropertyChanged(ConstantString.FluoresceinVisibility);
            }
        }

        #region auto cal low
        /// <summary>
        /// Each of the low, mid and high auto-calibration regions holds four ushort settings:
        /// start, step, max and min. The setters store them as given, without checking them against
        /// each other.
        /// </summary>
        ushort flcnAutoStartLow;
        public ushort FlcnAutoStartLow
        {
            get
            {
                return flcnAutoStartLow;
            }
            set
            {
                if (this.flcnAutoStartLow == value)
                {
                    return;
                }
                this.flcnAutoStartLow = value;
                this.RaisePropertyChanged(ConstantString.FlcnAutoStartLow);
            }
        }
        ushort flcnAutoStepLow;
        public ushort FlcnAutoStepLow
        {
            get
            {
                return flcnAutoStepLow;
            }
            set
            {
                if (this.flcnAutoStepLow == value)
                {
                    return;
                }
                this.flcnAutoStepLow = value;
                this.RaisePropertyChanged(ConstantString.FlcnAutoStepLow);
            }
        }
        ushort flcnAutoMaxLow;
        public ushort FlcnAutoMaxLow
        {
            get
            {
                return flcnAutoMaxLow;
            }
            set
            {
                if (this.flcnAutoMaxLow == value)
                {
                    return;
                }
                this.flcnAutoMaxLow = value;
                this.RaisePropertyChanged(ConstantString.FlcnAutoMaxLow);
            }
        }
        ushort flcnAutoMinLow;
        public ushort FlcnAutoMinLow
        {
            get
            {
                return flcnAutoMinLow;
            }
            set
            {
                if (this.flcnAutoMinLow == value)
                {
                    return;
                }
                this.flcnAutoMinLow = value;
                this.RaisePropertyChanged(ConstantString.FlcnAutoMinLow);
            }
        }
        #endregion

        #region auto cal mid
        ushort flcnAutoStartMid;
        public ushort FlcnAutoStartMid
        {
            get
            {
                return flcnAutoStartMid;
            }
            set
            {
                if (this.flcnAutoStartMid == value)
                {
                    return;
                }
                this.flcnAutoStartMid = value;
                this.RaisePropertyChanged(ConstantString.FlcnAutoStartMid);
            }
        }
        ushort flcnAutoStepMid;
        public ushort FlcnAutoStepMid
        {
            get
            {
                return flcnAutoStepMid;
            }
            set
            {
                if (this.flcnAutoStepMid == value)
                {
                    return;
                }
                this.flcnAutoStepMid = value;
                this.RaisePropertyChanged(ConstantString.FlcnAutoStepMid);
            }
        }
        ushort flcnAutoMaxMid;
        public ushort FlcnAutoMaxMid
        {
            get
            {
                return flcnAutoMaxMid;
            }
            set
            {
                if (this.flcnAutoMaxMid == value)
                {
                    return;
                }
                this.flcnAutoMaxMid = value;
                this.RaisePropertyChanged(ConstantString.FlcnAutoMaxMid);
            }
        }
        ushort flcnAutoMinMid;
        public ushort FlcnAutoMinMid
        {
            get
            {
                return flcnAutoMinMid;
            }
            set
            {
                if (this.flcnAutoMinMid == value)
                {
                    return;
                }
                this.flcnAutoMinMid = value;
                this.RaisePropertyChanged(ConstantString.FlcnAutoMinMid);
            }
        }

        #endregion

        #region auto cal high
        ushort flcnAutoStartHigh;
        public ushort FlcnAutoStartHigh
        {
            get
            {
                return flcnAutoStartHigh;
            }
            set
            {
                if (this.flcnAutoStartHigh == value)
                {
                    return;
                }
                this.flcnAutoStartHigh = value;
                this.RaisePropertyChanged(ConstantString.FlcnAutoStartHigh);
            }
        }
        ushort flcnAutoStepHigh;
        public ushort FlcnAutoStepHigh
        {
            get
            {
                return flcnAutoStepHigh;
            }
            set
            {
                if (this.flcnAutoStepHigh == value)
                {
                    return;
                }
                this.flcnAutoStepHigh = value;
                this.RaisePropertyChanged(ConstantString.FlcnAutoStepHigh);
            }
        }
        ushort flcnAutoMaxHigh;
        public ushort FlcnAutoMaxHigh
        {
            get
            {
                return flcnAutoMaxHigh;
            }
            set
            {
                if (this.flcnAutoMaxHigh == value)
                {
                    return;
                }
                this.flcnAutoMaxHigh = value;
                this.RaisePropertyChanged(ConstantString.FlcnAutoMaxHigh);
            }
        }
        ushort flcnAutoMinHigh;
        public ushort FlcnAutoMinHigh
        {
            get
            {
                return flcnAutoMinHigh;
            }
            set
            {
                if (this.flcnAutoMinHigh == value)
                {
                    return;
                }
                this.flcnAutoMinHigh = value;
                this.RaisePropertyChanged(ConstantString.FlcnAutoMinHigh);
            }
        }

        #endregion

        /// <summary>
        /// The command properties only hold command instances. Setting a different instance raises
        /// PropertyChanged so bound controls pick up the new command. Setting the same instance, or
        /// null twice, does nothing.
        /// </summary>
        ReactiveCommand flcnSetCurCommand;
        public ReactiveCommand FlcnSetCurCommand
        {
            get
            {
                return flcnSetCurCommand;
            }
            set
            {
                if (Object.Equals(this.flcnSetCurCommand, value))
                {
                    return;
                }
                this.flcnSetCurCommand = value;
                this.RaisePropertyChanged(ConstantString.FlcnSetCurCommand);
            }
        }

        ReactiveCommand flcnGetCurCommand;
        public ReactiveCommand FlcnGetCurCommand
        {
            get
            {
                return flcnGetCurCommand;
            }
            set
            {
                if (Object.Equals(this.flcnGetCurCommand, value))
                {
                    return;
                }
                this.flcnGetCurCommand = value;
                this.RaisePropertyChanged(ConstantString.FlcnGetCurCommand);
            }
        }
        ReactiveCommand flcnPCAutoCurCommand;
        public ReactiveCommand FlcnPCAutoCurCommand
        {
            get
            {
                return flcnPCAutoCurCommand;
            }
            set
            {
                if (Object.Equals(this.flcnPCAutoCurCommand, value))
                {
                    return;
                }
                this.flcnPCAutoCurCommand = value;
                this.RaisePropertyChanged(ConstantString.FlcnPCAutoCurCommand);
            }
        }
        #endregion

        #region Colorimetric Sensor Calibration

        /// <summary>
        /// The setter compares the incoming list with the current one through the property getter,
        /// which returns the same field. Object.Equals is true for the same reference, so assigning
        /// the same list instance again raises no PropertyChanged.
        /// </summary>
        ReactiveList<Sp700ColorMethod> colorimetryMethodList;
        public ReactiveList<Sp700ColorMethod> ColorimetryMethodList
        {
            get
            {
                return colorimetryMethodList;
            }
            set
            {
                if (Object.Equals(this.ColorimetryMethodList, value))
                {
                    return;
                }
                this.colorimetryMethodList = value;
                this.RaisePropertyChanged(ConstantString.ColorimetryMethodList);
            }
        }
        ReactiveCommand readMethodCommad;
        public ReactiveCommand ReadMethodCommad
        {
            get
            {
                return readMethodCommad;
            }
            set
            {
                if (Object.Equals(this.readMethodCommad, value))
                {
                    return;
                }
                this.readMethodCommad = value;
                this.RaisePropertyChanged(ConstantString.ReadMethodCommad);
            }
        }
        ReactiveCommand writeMethodCommad;
        public ReactiveCommand WriteMethodCommad
        {
            get
            {
                return writeMethodCommad;
            }
            set
            {
                if (Object.Equals(this.writeMethodCommad, value))
                {
                    return;
                }
                this.writeMethodCommad = value;
                this.RaisePropertyChanged(ConstantString.WriteMethodCommad);
            }
        }

        #region Colorimetry sensor calibration

        /// <summary>
        /// The method ID is a ushort, so it can range from 0 to 65535.
        /// </summary>
        ushort colorCurMethodID;
        public ushort ColorCurMethodID
        {
            get
            {
                return colorCurMethodID;
            }
            set
            {
                if (this.colorCurMethodID == value)
                {
                    return;
                }
                this.colorCurMethodID = value;
                this.RaisePropertyChanged(ConstantString.ColorCurMethodID);
            }
        }
        /// <summary>
        /// The equality test is an exact float comparison. Assigning NaN always counts as a change
        /// and raises PropertyChanged, because NaN never equals itself.
        /// </summary>
        float colorCalSampleValue;
        public float ColorCalSampleValue
        {
            get
            {
                return colorCalSampleValue;
            }
            set
            {
                if (this.colorCalSampleValue == value)
                {
                    return;
                }
                this.colorCalSampleValue = value;
                this.RaisePropertyChanged(ConstantString.ColorCalSampleValue);
            }
        }
        /// <summary>
        /// The compact getter style here behaves exactly like the expanded getters above.
        /// </summary>
        ReactiveCommand colorSetCurMethodCommand;
        public ReactiveCommand ColorSetCurMethodCommand
        {
            get { return colorSetCurMethodCommand; }
            set
            {
                if (Object.Equals(this.colorSetCurMethodCommand, value))
                {
                    return;
                }

                this.colorSetCurMethodCommand = value;
                this.RaisePropertyChanged(ConstantString.ColorSetCurMethodCommand);
            }
        }
        ReactiveCommand colorZeroCurMethodCommand;
        public ReactiveCommand ColorZeroCurMethodCommand
        {
            get { return colorZeroCurMethodCommand; }
            set
            {
                if (Object.Equals(this.colorZeroCurMethodCommand, value))
                {
                    return;
                }

                this.colorZeroCurMethodCommand = value;
                this.RaisePropertyChanged(ConstantString.ColorZeroCurMethodCommand);
            }
        }
        ReactiveCommand colorMeasureCurMethodCommand;
        public ReactiveCommand ColorMeasureCurMethodCommand
        {
            get { return colorMeasureCurMethodCommand; }
            set
            {
                if (Object.Equals(this.colorMeasureCurMethodCommand, value))
                {
                    return;
                }

                this.colorMeasureCurMethodCommand = value;
                this.RaisePropertyChanged(ConstantString.ColorMeasureCurMethodCommand);
            }
        }
        ReactiveCommand colorCalBlankCommand;
        public ReactiveCommand ColorCalBlankCommand
        {
            get { return colorCalBlankCommand; }
            set
            {
                if (Object.Equals(this.colorCalBlankCommand, value))
                {
                    return;
                }

                this.colorCalBlankCommand = value;
                this.RaisePropertyChanged(ConstantString.ColorCalBlankCommand);
            }
        }
        ReactiveCommand colorSetSampleValueCommand;
        public ReactiveCommand ColorSetSampleValueCommand
        {
            get { return colorSetSampleValueCommand; }
            set
            {
                if (Object.Equals(this.colorSetSampleValueCommand, value))
                {
                    return;
                }

                this.colorSetSampleValueCommand = value;
                this.RaisePropertyChanged(ConstantString.ColorSetSampleValueCommand);
            }
        }
        ReactiveCommand colorCalSlopeCommand;
        public ReactiveCommand ColorCalSlopeCommand
        {
            get { return colorCalSlopeCommand; }
            set
            {
                if (Object.Equals(this.colorCalSlopeCommand, value))
                {
                    return;
                }

                this.colorCalSlopeCommand = value;
                this.RaisePropertyChanged(ConstantString.ColorCalSlopeCommand);
            }
        }
        ReactiveCommand colorSetDefaultCommand;
        public ReactiveCommand ColorSetDefaultCommand
        {
            get { return colorSetDefaultCommand; }
            set
            {
                if (Object.Equals(this.colorSetDefaultCommand, value))
                {
                    return;
                }

                this.colorSetDefaultCommand = value;
                this.RaisePropertyChanged(ConstantString.ColorSetDefaultCommand);
            }
        }


        #endregion
        #endregion

        /// <summary>
        /// Rebuilds the list of datalog files from the device. It clears every displayed list and
        /// cache, reads the file info once, then the file names and each file's record count. It
        /// then creates one empty LogList slot per file, so ReadLogFile has a slot to store records
        /// in.
        /// </summary>
        public async Task ReadFileList()
        {
            // The lists are cleared before any device read. A failed read therefore leaves empty
            // lists rather than entries from an earlier device or session.
            LogFileNameList.Clear();
            SLogFileNameList.Clear();
            FileLogRecordList.Clear();
            FileLogName = "";

            // Until the names are read again, these are null. The null checks in both ReadLogFile
            // overloads then skip caching records.
            this.LogList = null;
            this.LogListFileName = null;
            this.FileName = null;

            // The loading dialog is disposed at the end of the using block. It covers only the
            // info and name reads; the per-file count reads below run after it has closed.
            IUserDialogs dialog = Mvx.Resolve<IUserDialogs>();
            using (var progress = dialog.Loading("Reading data logs...", maskType: MaskType.Gradient))
            {
                // FileInfo is cached. Once a read succeeds, later calls reuse it and do not
                // refresh DatalogFilesNum. Only a failed read (null) is retried on the next call.
                if (FileInfo == null)
                {
                    FileInfo = await _sfcMaster.ReadDatalogInfo();
                    if (FileInfo != null)
                    {
                        DatalogFilesNum = FileInfo.FileNumber;
                    }
                }
                // File names can only be requested with a known file info, because the read needs
                // it. If the info read failed, FileName stays null.
                if (FileInfo != null)
                {
                    FileName = await _sfcMaster.ReadDatalogFileNames(FileInfo);
                }
            }
            if (FileName != null)
            {
                bool bFirstFile = true;
                // The arrays are sized to the number of names the device returned. With zero names
                // both arrays are empty and neither loop runs.
                this.LogList = new List<DatalogRecord>[FileName.FileNames.Count];
                this.LogListFileName = new string[FileName.FileNames.Count];
                for (int i=0;i<this.LogList.Length;i++)
                {
                    LogList[i] = new List<DatalogRecord>();
                    LogListFileName[i] = "";
                }

                // Position i in SLogFileNameList, LogFileNameList, LogList and LogListFileName
                // always refers to the same file name. SelectChangeShowLogFile relies on this
                // alignment.
                for (int i = 0; i < FileName.FileNames.Count; i++)
                {
                    this.LogList[i].Clear();
                    LogFileName name = new LogFileName();
                    // Display indexes are 1-based. The third name (i = 2) gets Index 3, and
                    // ReadLogFile subtracts 1 to address file 2 on the device.
                    name.Index = (ushort)(i + 1);
                    name.FileName = FileName.FileNames[i];
                    LogFileNameList.Add(name);
                    DataLogFile file = new DataLogFile(i + 1);
                    file.Index = (ushort)(i + 1);
                    file.FileName = FileName.FileNames[i];
                    file.RecordCount = 0;

                    // bFirstFile is only set to false in the else branch, which is never reached
                    // while it is true. As a result, the record count is requested for every file
                    // in this loop.
                    if (bFirstFile == true)
                    {
                        ushort count = await _sfcMaster.ReadDatalogFileLogCount(FileName.FileNames[i], (int)FileInfo.NameLength);
                        // A count of zero leaves RecordCount at 0. Both ReadLogFile overloads
                        // treat 0 as not yet known and ask the device again.
                        if (count != 0)
                        {
                            file.RecordCount = count;
                        }
                    }
                    else
                    {
                        bFirstFile = false;
                    }

                    SLogFileNameList.Add(file);
                }

            }
        }

        /// <summary>
        /// Asks the device to clear its datalog. It leaves SLogFileNameList, FileLogRecordList and
        /// the LogList cache unchanged until ReadFileList runs again.
        /// </summary>
        public async Task ClearAllDataLog()
        {
            // With no master connection the call returns without doing anything and without
            // reporting it.
            if (_sfcMaster == null)
            {
                return;
            }
            await _sfcMaster.ClearDatalog();
        }

        /// <summary>
        /// Reads every record of one file into FileLogRecordList and its LogList slot. Only
        /// logFileNames[0] is used, so the list must hold at least one entry; an empty list throws
        /// ArgumentOutOfRangeException. FileInfo must already be set by ReadFileList whenever the
        /// device is asked for the count.
        /// </summary>
        public async Task ReadLogFile(List<DataLogFile> logFileNames)
        {
            // Clearing EnableFilesList disables the file list while records load, so another file
            // cannot be chosen mid-read. It is set back to true only when the method finishes
            // normally.
            EnableFilesList = false;
            int Index = 0;
            FileLogRecordList.Clear();

            // FileLogName is set before the search, so the header shows the requested name even if
            // no entry in SLogFileNameList matches.
            FileLogName = logFileNames[0].FileName;
            // Linear search by exact string equality; with duplicate names the first match wins.
            // If nothing matches, Index stays 0 and RecordCount keeps whatever value the caller's
            // object already had.
            for (int i=0;i<SLogFileNameList.Count;i++)
            {
                if (SLogFileNameList[i].FileName == logFileNames[0].FileName)
                {
                    // A stored count of 0 means unknown, so the device is asked again. The answer
                    // is written both to the caller's object and to the list entry, so the next
                    // call reuses it.
                    if (SLogFileNameList[i].RecordCount == 0)
                    {
                        logFileNames[0].RecordCount = await _sfcMaster.ReadDatalogFileLogCount(logFileNames[0].FileName, (int)FileInfo.NameLength);
                        SLogFileNameList[i].RecordCount = logFileNames[0].RecordCount;
                    }
                    else
                    {
                        logFileNames[0].RecordCount = SLogFileNameList[i].RecordCount;
                    }
                    // Index is the file's position in SLogFileNameList, and therefore also its
                    // LogList slot.
                    Index = i;
                    break;
                }
            }
            // The bounds check covers a null cache or a cache that is smaller than the list. In
            // both cases records are still displayed but not cached.
            if (this.LogList != null && this.LogList.Length >= Index + 1)
            {
                this.LogList[Index].Clear();
                this.LogListFileName[Index] = this.FileLogName;
            }

            // Reads records one at a time, from 0 up to RecordCount minus 1. For example, with
            // RecordCount 3 the loop asks for records 0, 1 and 2.
            for (int i = 0; i < logFileNames[0].RecordCount; i++)
            {
                // The device file number is the 1-based display Index minus 1. The product check
                // selects the record format passed to the reader.
                DatalogRecord record = await _sfcMaster.ReadDatalogRecord((UInt16)(logFileNames[0].Index - 1), i, ProductId.IsSP700B());
                // A null record ends the loop early. Records read before it stay displayed and
                // cached, and nothing reports the shortfall.
                if (record == null)
                {
                    break;
                }

                // Each device record becomes a DataLog row using the record's own number as its
                // Index, not the loop position.
                DataLog log = new DataLog((ushort)record.No);
                log.Index = (ushort)record.No;
                log.Type = record.LogRecordTypeString;
                log.Time = record.DataTimeString;
                log.Content = record.LogFactoryContent;
                FileLogRecordList.Add(log);
                // The raw DatalogRecord is kept in the cache so SelectChangeShowLogFile can
                // rebuild rows later without reading from the device.
                if (this.LogList != null && this.LogList.Length >= Index + 1)
                {
                    this.LogList[Index].Add(record);
                }
            }
            EnableFilesList = true;
        }

        /// <summary>
        /// Paged variant that reads num records starting at position index. It follows the same
        /// lookup, count refresh and caching rules as the full read. The file's cache slot is
        /// cleared first, so it holds only the latest page.
        /// </summary>
        public async Task ReadLogFile(List<DataLogFile> logFileNames, int index, int num)
        {
            EnableFilesList = false;
            // nIndex plays the same role as Index in the full read: it defaults to slot 0 when no
            // name matches.
            int nIndex = 0;

            FileLogRecordList.Clear();
            FileLogName = logFileNames[0].FileName;
            for (int i = 0; i < SLogFileNameList.Count; i++)
            {
                if (SLogFileNameList[i].FileName == logFileNames[0].FileName)
                {
                    if (SLogFileNameList[i].RecordCount == 0)
                    {
                        logFileNames[0].RecordCount = await _sfcMaster.ReadDatalogFileLogCount(logFileNames[0].FileName, (int)FileInfo.NameLength);
                        SLogFileNameList[i].RecordCount = logFileNames[0].RecordCount;
                    }
                    else
                    {
                        logFileNames[0].RecordCount = SLogFileNameList[i].RecordCount;
                    }
                    nIndex = i;
                    break;
                }
            }
            // The slot is cleared before the range check. If the early return below is taken, this
            // file's cache and FileLogRecordList are both left empty.
            if (this.LogList != null && this.LogList.Length >= nIndex + 1)
            {
                this.LogList[nIndex].Clear();
                this.LogListFileName[nIndex] = this.FileLogName;
            }

            // A start position at or past the record count reads nothing. In that case the method
            // sets EnableFilesList back to true and returns.
            if (index >= logFileNames[0].RecordCount)
            {
                EnableFilesList = true;
                return;
            }
            // Clamps the page to the end of the file. With RecordCount 50, index 40 and num 20,
            // num becomes 10 and records 40 to 49 are read. A negative num makes the loop below
            // run zero times.
            if (num + index > logFileNames[0].RecordCount)
            {
                num = logFileNames[0].RecordCount - index;
            }

            // i is the absolute record position, not a page-relative one, so the device is asked
            // for positions index through index + num - 1.
            for (int i = index; i < index + num; i++)
            {
                DatalogRecord record = await _sfcMaster.ReadDatalogRecord((UInt16)(logFileNames[0].Index - 1), i, ProductId.IsSP700B());
                // As in the full read, a null record ends the page early and the rows read before
                // it remain.
                if (record == null)
                {
                    break;
                }

                DataLog log = new DataLog((ushort)record.No);
                log.Index = (ushort)record.No;
                log.Type = record.LogRecordTypeString;
                log.Time = record.DataTimeString;
                log.Content = record.LogFactoryContent;
                FileLogRecordList.Add(log);
                if (this.LogList != null && this.LogList.Length >= nIndex + 1)
                {
                    this.LogList[nIndex].Add(record);
                }
            }
            // Reached only after the loop completes or breaks on a null record.
            EnableFilesList = true;
        }
        /// <summary>
        /// Shows a previously read file from the LogList cache without touching the device. The
        /// parameter hides the FileName field, so comparisons in this method use the string
        /// argument. LogListFileName must already have been created by ReadFileList.
        /// </summary>
        public void SelectChangeShowLogFile(string FileName)
        {
            int sel = -1;
            // Slots hold an empty name until that file has been read, so only files loaded by a
            // ReadLogFile overload are normally found. The first matching slot wins.
            for (int i = 0; i < LogListFileName.Length; i++)
            {
                if (FileName == LogListFileName[i])
                {
                    sel = i;
                    break;
                }
            }

            // An unknown name leaves FileLogRecordList and FileLogName unchanged.
            if (sel < 0)
            {
                return;
            }

            FileLogRecordList.Clear();
            // Relies on SLogFileNameList and LogListFileName sharing positions, as ReadFileList
            // built them.
            FileLogName = SLogFileNameList[sel].FileName;

            // After a paged read the slot holds only the last page, so only those records are
            // shown here.
            for (int i = 0; i < LogList[sel].Count; i++) {
                var record = LogList[sel][i];

                DataLog log = new DataLog((ushort)record.No);
                log.Index = (ushort)record.No;
                log.Type = record.LogRecordTypeString;
                log.Time = record.DataTimeString;
                log.Content = record.LogFactoryContent;
                FileLogRecordList.Add(log);
            }
        }

        /// <summary>
        /// Set by ReadFileList from the file count in the datalog info. It changes only when that
        /// info is read fresh.
        /// </summary>
        public int DatalogFilesNum
        {
            get
            {
                return datalogFilesNum;
            }
            set
            {
                if (this.datalogFilesNum == value)
                {
                    return;
                }
                this.datalogFilesNum = value;
                this.RaisePropertyChanged(ConstantString.DatalogFilesNum);
            }
        }

        /// <summary>
        /// Compared with ordinal string equality, so names differing only in case count as
        /// different and raise PropertyChanged.
        /// </summary>
        public string FileLogName
        {
            get
            {
                return fileLogName;
            }
            set
            {
                if (String.Equals(this.fileLogName, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.fileLogName = value;
                this.RaisePropertyChanged(ConstantString.FileLogName);
            }
        }

        /// <summary>
        /// The datalog command properties follow the same holder pattern as the calibration
        /// commands above.
        /// </summary>
        ReactiveCommand readFileListCommand;
        public ReactiveCommand ReadFileListCommand
        {
            get
            {
                return readFileListCommand;
            }
            set
            {
                if (Object.Equals(this.readFileListCommand, value))
                {
                    return;
                }
                this.readFileListCommand = value;
                this.RaisePropertyChanged(ConstantString.ReadFileListCommand);
            }
        }

        ReactiveCommand clearDataLogCommand;
        public ReactiveCommand ClearDataLogCommand
        {
            get
            {
                return clearDataLogCommand;
            }
            set
            {
                if (Object.Equals(this.clearDataLogCommand, value))
                {
                    return;
                }
                this.clearDataLogCommand = value;
                this.RaisePropertyChanged(ConstantString.ClearDataLogCommand);
            }
        }

        ReactiveCommand readFileContentCommand;
        public ReactiveCommand ReadFileContentCommand
        {
            get
            {
                return readFileContentCommand;
            }
            set
            {
                if (Object.Equals(this.readFileContentCommand, value))
                {
                    return;
                }
                this.readFileContentCommand = value;
                this.RaisePropertyChanged(ConstantString.ReadFileContentCommand);
            }
        }
        ReactiveCommand deleteLogFileCommand;
        public ReactiveCommand DeleteLogFileCommand
        {
            get
            {
                return deleteLogFileCommand;
            }
            set
            {
                if (Object.Equals(this.deleteLogFileCommand, value))
                {
                    return;
                }
                this.deleteLogFileCommand = value;
                this.RaisePropertyChanged(ConstantString.DeleteLogFileCommand);
            }
        }
        /// <summary>
        /// Holds one LogFileName per device file name, filled by ReadFileList in device order with
        /// 1-based indexes.
        /// </summary>
        ObservableCollection<LogFileName> logFileNameList;
        public ObservableCollection<LogFileName> LogFileNameList
        {
            get
            {
                return logFileNameList;
            }
            set
            {
                if (Object.Equals(this.LogFileNameList, value))
                {
                    return;
                }
                this.logFileNameList = value;
                this.RaisePropertyChanged(ConstantString.LogFileNameList);
            }
        }
        /// <summary>
        /// The file list that both ReadLogFile overloads search by name. Its entries' RecordCount
        /// values act as a cache, where 0 means not yet known.
        /// </summary>
        ReactiveList<DataLogFile> sLogFileNameList;
        public ReactiveList<DataLogFile> SLogFileNameList
        {
            get
            {
                return sLogFileNameList;
            }
            set
            {
                if (Object.Equals(this.SLogFileNameList, value))
                {
                    return;
                }
                this.sLogFileNameList = value;
                this.RaisePropertyChanged(ConstantString.SLogFileNameList);
            }
        }

        /// <summary>
        /// The rows currently shown. Both ReadLogFile overloads and SelectChangeShowLogFile clear
        /// it before adding rows.
        /// </summary>
        ReactiveList<DataLog> fileLogRecordList;
        public ReactiveList<DataLog> FileLogRecordList
        {
            get
            {
                return fileLogRecordList;
            }
            set
            {
                if (Object.Equals(this.FileLogRecordList, value))
                {
                    return;
                }
                this.fileLogRecordList = value;
                this.RaisePropertyChanged(ConstantString.FileLogRecordList);
            }
        }
        
        int datalogFilesNum; 
        string fileLogName;
        /// <summary>
        /// The datalog info and file names are public fields with no change notification. FileInfo
        /// is cached across ReadFileList calls, and its NameLength is passed with every count
        /// request.
        /// </summary>
        public DatalogFileInfo FileInfo;
        public DatalogFileNames FileName;

        /// <summary>
        /// One record list per file, indexed like SLogFileNameList. Null before ReadFileList has
        /// read the names, or when that read failed.
        /// </summary>
        public List<DatalogRecord>[] LogList;
        /// <summary>
        /// Names the file whose records sit in the matching LogList slot. It starts empty and is
        /// set when a ReadLogFile overload fills the slot.
        /// </summary>
        public string[] LogListFileName;

        /// <summary>
        /// False while a ReadLogFile overload is reading records, and true again when it finishes.
        /// </summary>
        public bool EnableFilesList
        {
            get
            {
                return enableFilesList;
            }
            set
            {
                if (this.enableFilesList == value)
                {
                    return;
                }
                this.enableFilesList = value;
                this.RaisePropertyChanged(ConstantString.EnableFilesList);
            }
        }

        bool enableFilesList;
    }

    /// <summary>
    /// One row of the datalog file list. Index is 1-based and RecordCount uses 0 to mean not yet
    /// read.
    /// </summary>
    public class DataLogFile
    {
        public ushort Index { get; set; }
        public string FileName { get; set; }
        public int RecordCount { get; set; }

        /// <summary>
        /// Starts with a placeholder name and a zero count. The name is overwritten by
        /// ReadFileList.
        /// </summary>
        public DataLogFile(int index)
        {
            this.Index = (ushort)index;
            this.FileName = "FileName";
            this.RecordCount = 0;
        }
        /// <summary>
        /// Chains to the index constructor, then copies only the file name. RecordCount is reset to
        /// 0, so the copy's count is read again when it is next needed.
        /// </summary>
        public DataLogFile(int index, DataLogFile file) : this(index)
        {
            this.Index = (ushort)index;
            this.FileName = file.FileName;
            this.RecordCount = 0;
        }
    }

    /// <summary>
    /// One displayed datalog row, built from a DatalogRecord by both ReadLogFile overloads and
    /// SelectChangeShowLogFile.
    /// </summary>
    public class DataLog
    {
        public ushort Index { get; set; }
        public string Time { get; set; }
        public string Type { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Placeholder time, type and content that remain visible only if a caller does not
        /// overwrite them.
        /// </summary>
        public DataLog(int index)
        {
            this.Index = (ushort)index;
            this.Time = "0000.00.00";
            this.Type = "Unknown";
            this.Content = "";
        }
        /// <summary>
        /// Copies time, type and content from another row under a new index. The index passed in is
        /// truncated to ushort.
        /// </summary>
        public DataLog(int index, DataLog log) : this(index)
        {
            this.Index = (ushort)index;
            this.Time = log.Time;
            this.Type = log.Type;
            this.Content = log.Content;
        }
    }
}
