/*
 * Each constant equals its own identifier through nameof, so renaming one also renames its text.
 * They run in ordinal order and group by prefix into colour method, datalog file, fluorescence
 * current and fluorescein limit names.
 */
namespace torsaTix.PC.Constant
{
    /// <summary>Names of the factory view models' bound properties and commands, for their change notices.</summary>
    public static class ConstantString
    {
        /// <summary>
        /// Each value is the identifier's own text, e.g. "ClearDataLogCommand", so a notice raised
        /// with it matches only a property of exactly that name.
        /// </summary>
        public const string ClearDataLogCommand = nameof(ClearDataLogCommand);
        /// <summary>
        /// Ten colour names run down to ColorZeroCurMethodCommand, then comes the method list; in
        /// ordinal order a capital Z sorts before a lowercase i.
        /// </summary>
        public const string ColorCalBlankCommand = nameof(ColorCalBlankCommand);
        public const string ColorCalSampleValue = nameof(ColorCalSampleValue);
        public const string ColorCalSlopeCommand = nameof(ColorCalSlopeCommand);
        public const string ColorCurMethodID = nameof(ColorCurMethodID);
        public const string ColorMeasureCurMethodCommand = nameof(ColorMeasureCurMethodCommand);
        public const string ColorSetCurMethodCommand = nameof(ColorSetCurMethodCommand);
        public const string ColorSetDefaultCommand = nameof(ColorSetDefaultCommand);
        public const string ColorSetSampleValueCommand = nameof(ColorSetSampleValueCommand);
        public const string ColorZeroCurMethodCommand = nameof(ColorZeroCurMethodCommand);
        public const string ColorimetryMethodList = nameof(ColorimetryMethodList);
        /// <summary>
        /// Five datalog file names; the rest of that group (LogFileNameList, the ReadFile commands,
        /// SLogFileNameList) sit near the end because of the ordinal order.
        /// </summary>
        public const string DatalogFilesNum = nameof(DatalogFilesNum);
        public const string DeleteLogFileCommand = nameof(DeleteLogFileCommand);
        public const string EnableFilesList = nameof(EnableFilesList);
        public const string FileLogName = nameof(FileLogName);
        public const string FileLogRecordList = nameof(FileLogRecordList);
        /// <summary>
        /// Twelve Flcn auto values (Max, Min, Start and Step, each for High, Low and Mid), followed
        /// by the three current commands.
        /// </summary>
        public const string FlcnAutoMaxHigh = nameof(FlcnAutoMaxHigh);
        public const string FlcnAutoMaxLow = nameof(FlcnAutoMaxLow);
        public const string FlcnAutoMaxMid = nameof(FlcnAutoMaxMid);
        public const string FlcnAutoMinHigh = nameof(FlcnAutoMinHigh);
        public const string FlcnAutoMinLow = nameof(FlcnAutoMinLow);
        public const string FlcnAutoMinMid = nameof(FlcnAutoMinMid);
        public const string FlcnAutoStartHigh = nameof(FlcnAutoStartHigh);
        public const string FlcnAutoStartLow = nameof(FlcnAutoStartLow);
        public const string FlcnAutoStartMid = nameof(FlcnAutoStartMid);
        public const string FlcnAutoStepHigh = nameof(FlcnAutoStepHigh);
        public const string FlcnAutoStepLow = nameof(FlcnAutoStepLow);
        public const string FlcnAutoStepMid = nameof(FlcnAutoStepMid);
        public const string FlcnGetCurCommand = nameof(FlcnGetCurCommand);
        public const string FlcnPCAutoCurCommand = nameof(FlcnPCAutoCurCommand);
        public const string FlcnSetCurCommand = nameof(FlcnSetCurCommand);
        /// <summary>
        /// Thirteen fluorescein names: a change limit and auto max/min per range, a visibility
        /// flag, then cS470 per range. The lowercase c places those last three after Visibility.
        /// </summary>
        public const string FluoresceinChangeLimitHigh = nameof(FluoresceinChangeLimitHigh);
        public const string FluoresceinChangeLimitLow = nameof(FluoresceinChangeLimitLow);
        public const string FluoresceinChangeLimitMid = nameof(FluoresceinChangeLimitMid);
        public const string FluoresceinHighAutoMax = nameof(FluoresceinHighAutoMax);
        public const string FluoresceinHighAutoMin = nameof(FluoresceinHighAutoMin);
        public const string FluoresceinLowAutoMax = nameof(FluoresceinLowAutoMax);
        public const string FluoresceinLowAutoMin = nameof(FluoresceinLowAutoMin);
        public const string FluoresceinMidAutoMax = nameof(FluoresceinMidAutoMax);
        public const string FluoresceinMidAutoMin = nameof(FluoresceinMidAutoMin);
        public const string FluoresceinVisibility = nameof(FluoresceinVisibility);
        public const string FluoresceincS470High = nameof(FluoresceincS470High);
        public const string FluoresceincS470Low = nameof(FluoresceincS470Low);
        public const string FluoresceincS470Mid = nameof(FluoresceincS470Mid);
        public const string LogFileNameList = nameof(LogFileNameList);
        public const string ReadFileContentCommand = nameof(ReadFileContentCommand);
        public const string ReadFileListCommand = nameof(ReadFileListCommand);
        /// <summary>
        /// Spellings such as ReadMethodCommad are the exact strings raised, so the bound property
        /// carries the same spelling.
        /// </summary>
        public const string ReadMethodCommad = nameof(ReadMethodCommad);
        public const string SLogFileNameList = nameof(SLogFileNameList);
        public const string WriteMethodCommad = nameof(WriteMethodCommad);
    }
}
