namespace torsaTix.Model
{
    public enum RT1xxCalResult : ushort
    {
        [Text("CAL_RES_IdelOrBusy")]
         IdleOrBusy= 0x00,

        [Text("CalibrationResult_ST500_Success")]
        Success = 0x01,

        [Text("CAL_RES_AirCalFail")]
        CalibrationFail=0x02,

        [Text("CAL_RES_ComError")]
        ComError = 0xFFFD,

        [Text("CAL_RES_Timeout")]
        Timeout = 0xFFFE,

        /// <summary>
        /// UnknowError shares 0 with IdleOrBusy, so a raw 0 converts to whichever name enum lookup
        /// picks, not reliably to this one.
        /// </summary>
        [Text("CAL_RES_UNKONE_ERROR")]
        UnknowError = 0x00,
        // Names callers use: an alias joins a member under another name, others take unused values
        CommunicationError = ComError,
        None = 0xF001,
        ParameterError = 0xF002,
        ExportError = 0xF003,
        ServerDeviceFailure = 0xF004,
    }
}
