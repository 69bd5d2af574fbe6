namespace torsaTix.Model
{
    public enum CalResult : ushort
    {
        Idle,
        Calibrating,
        Success,
        Fail,
        // Names callers use: an alias joins a member under another name, others take unused values
        Succeed = Success,
        Error = 0xF001,
        InvalidCalValue = 0xF002,
    }

    public enum MetricUnit
    {
        /// <summary>
        /// Explicit values 16 to 18, so stored or transmitted codes stay fixed if members are
        /// reordered.
        /// </summary>
        InchGallon = 16,
        MeterLiter = 17,
        CentimeterLiter = 18,
        // Names callers use, with unused values; MetricUnitExtension gives each its length/volume/density unit
        Inch = 32,
        INCHES = 33,
        INCH = 34,
        inHg = 35,
        MM = 36,
        MH2O = 37,
        M_CM = 38,
        E_UNIT = 39,
        InchFtGallon = 40,
        InchFtGalM3 = 41,
        MillimeterLitterM3 = 42,
    }

    public enum PPP4StatusResult : ushort
    {
        PPP4SearchCompleted = 0,
        PPP4Searching = 1,
        PPP4ReadSuccess = 2,
        PPP4SendCmdSuccess = 3,

        [TextAttribute("CAL_RES_ComError")] ComError = 0xfffd,
        [TextAttribute("CAL_RES_Timeout")] Timeout = 0xfffe,
        /// <summary>
        /// Shares value 0 with PPP4SearchCompleted, so converting 0 to a name cannot tell the two
        /// apart.
        /// </summary>
        [TextAttribute("CAL_RES_UNKONE_ERROR")]
        UnknowError = 0,
        // Names callers use: an alias joins a member under another name, others take unused values
        Succeed = 0xF001,
        Searching = 0xF002,
        NoResponse = 0xF003,
        COM_FAIL = 0xF004,
        DeviceExit = 0xF005,
        Reset = 0xF006,
        Ack = DeviceExit, // AbortScan's answer when the unit replies
    }
}
