namespace torsaTix.Model
{
    public enum CalResult : ushort
    {
        Idle,
        Calibrating,
        Success,
        Fail
    }

    public enum MetricUnit
    {
        /// <summary>
        /// Explicit values 16 to 18, so stored or transmitted codes stay fixed if members are
        /// reordered.
        /// </summary>
        InchGallon = 16,
        MeterLiter = 17,
        CentimeterLiter = 18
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
        UnknowError = 0
    }
}
