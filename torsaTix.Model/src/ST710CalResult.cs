namespace torsaTix.Model
{
    /// <summary>
    /// Values are ushort codes reported by the instrument; 0xFFFD and 0x0 are for communication
    /// failure and an unknown result.
    /// </summary>
    public enum ST710CalResult : ushort
    {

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
        //     Communication error
        [Text("CAL_RES_ComError")]
        ComError = 0xFFFD,
        //
        // 摘要:
        //     Unknown error.
        [Text("CAL_RES_UNKONE_ERROR")]
        UnknowError = 0x0,
        // Names callers use: an alias joins a member under another name, others take unused values
        RestoreSucceed = RestoreSuccess, ST710CalParamRresultSucess = RestoreSuccess, Success = RestoreSuccess,
        NoResponse = 0xF001,
        UnExpectedError = 0xF002,
        Undefined = 0xF003,
        ST710CalParamRresultEnd = 0xF004,
    }
}
