/*
 * String constants for property-change notices on the SP360 factory tab. Each constant is built
 * with nameof on itself, so its value is the text of its own identifier. Renaming a constant
 * therefore changes the string it carries, and it stops matching a property of the old name.
 */
namespace torsaTix.PC.ViewModels
{
    /// <summary>Names of the SP360 factory tab's properties, as its change notices use them.</summary>
    public static class PropertyNames
    {
        /// <summary>
        /// Notice name of the nested boot view model.
        /// </summary>
        public const string BootViewModel = nameof(BootViewModel);
        /// <summary>
        /// The Fluorescein constants come in numbered sets, 1 to 3, one per channel entry.
        /// </summary>
        public const string FluoresceinAutoCurrentCommand = nameof(FluoresceinAutoCurrentCommand);
        /// <summary>
        /// Upper and lower auto-current limits, one pair per numbered entry.
        /// </summary>
        public const string FluoresceinAutoCurrentLimitMax1 = nameof(FluoresceinAutoCurrentLimitMax1);
        public const string FluoresceinAutoCurrentLimitMax2 = nameof(FluoresceinAutoCurrentLimitMax2);
        public const string FluoresceinAutoCurrentLimitMax3 = nameof(FluoresceinAutoCurrentLimitMax3);
        public const string FluoresceinAutoCurrentLimitMin1 = nameof(FluoresceinAutoCurrentLimitMin1);
        public const string FluoresceinAutoCurrentLimitMin2 = nameof(FluoresceinAutoCurrentLimitMin2);
        public const string FluoresceinAutoCurrentLimitMin3 = nameof(FluoresceinAutoCurrentLimitMin3);
        /// <summary>
        /// Name of the calibration solution setting.
        /// </summary>
        public const string FluoresceinCalSolution = nameof(FluoresceinCalSolution);
        public const string FluoresceinChangeLimit1 = nameof(FluoresceinChangeLimit1);
        public const string FluoresceinChangeLimit2 = nameof(FluoresceinChangeLimit2);
        public const string FluoresceinChangeLimit3 = nameof(FluoresceinChangeLimit3);
        public const string FluoresceinCt365 = nameof(FluoresceinCt365);
        /// <summary>
        /// Current, Di, Offset and Slope each carry three numbered names that must stay in step
        /// with the properties they name.
        /// </summary>
        public const string FluoresceinCurrent1 = nameof(FluoresceinCurrent1);
        public const string FluoresceinCurrent2 = nameof(FluoresceinCurrent2);
        public const string FluoresceinCurrent3 = nameof(FluoresceinCurrent3);
        public const string FluoresceinDi1 = nameof(FluoresceinDi1);
        public const string FluoresceinDi2 = nameof(FluoresceinDi2);
        public const string FluoresceinDi3 = nameof(FluoresceinDi3);
        public const string FluoresceinOffset1 = nameof(FluoresceinOffset1);
        public const string FluoresceinOffset2 = nameof(FluoresceinOffset2);
        public const string FluoresceinOffset3 = nameof(FluoresceinOffset3);
        /// <summary>
        /// Names ending in Command are the tab's commands, notified like any other property.
        /// </summary>
        public const string FluoresceinReadAdCommand = nameof(FluoresceinReadAdCommand);
        public const string FluoresceinReadCommand = nameof(FluoresceinReadCommand);
        public const string FluoresceinSlope1 = nameof(FluoresceinSlope1);
        public const string FluoresceinSlope2 = nameof(FluoresceinSlope2);
        public const string FluoresceinSlope3 = nameof(FluoresceinSlope3);
        public const string FluoresceinT365di = nameof(FluoresceinT365di);
        public const string FluoresceinWriteCommand = nameof(FluoresceinWriteCommand);
        /// <summary>
        /// Work status names pair a value with its get and set commands.
        /// </summary>
        public const string GetWorkStatusCommand = nameof(GetWorkStatusCommand);
        /// <summary>
        /// Name of the shared message text.
        /// </summary>
        public const string Message = nameof(Message);
        /// <summary>
        /// Time settings, each with its own set command below.
        /// </summary>
        public const string PowerOffTime = nameof(PowerOffTime);
        public const string ScreenOffTime = nameof(ScreenOffTime);
        public const string SetPowerOffTimeCommand = nameof(SetPowerOffTimeCommand);
        public const string SetScreenOffTimeCommand = nameof(SetScreenOffTimeCommand);
        public const string SetWorkStatusCommand = nameof(SetWorkStatusCommand);
        /// <summary>
        /// System names, read through SysReadCommand.
        /// </summary>
        public const string SysDeviceName = nameof(SysDeviceName);
        public const string SysFactoryDefaultCommand = nameof(SysFactoryDefaultCommand);
        public const string SysHardVersion = nameof(SysHardVersion);
        public const string SysProductNumber = nameof(SysProductNumber);
        public const string SysReadCommand = nameof(SysReadCommand);
        public const string SysSerial = nameof(SysSerial);
        public const string SysSetSerialCommand = nameof(SysSetSerialCommand);
        public const string SysSoftVersion = nameof(SysSoftVersion);
        public const string WorkStatus = nameof(WorkStatus);
        /// <summary>
        /// Kept with this exact spelling, because the string must match its property letter for
        /// letter.
        /// </summary>
        public const string isSupportUprage = nameof(isSupportUprage);
    }
}
