namespace torsaTix.Model
{
    /// <summary>
    /// RestoreFailed and RestoreSuccess share their codes with ST710CalResult; only two members
    /// carry a Text key.
    /// </summary>
    public enum LT635CalResult : ushort
    {
        //
        // 摘要:
        //     Cal range success.
        [Text("CAL_RES_SUCCESS")]
        RangeCalSuccess = 0x301,
        //
        // 摘要:
        //     Data format error.
        CmdFormatError = 0x200,
        //
        // 摘要:
        //     Restore failed.
        RestoreFailed = 0x203,
        //
        // 摘要:
        //     Restore success.
        RestoreSuccess = 0x205,
        //
        // 摘要:
        //     Unknown error.
        [Text("CAL_RES_UNKONE_ERROR")]
        UnknowError = 0x0,
        // Names callers use: an alias joins a member under another name, others take unused values
        Success = RangeCalSuccess,
        NoResult = 0xF001,
        WritingFailure = 0xF002,
    }
}
