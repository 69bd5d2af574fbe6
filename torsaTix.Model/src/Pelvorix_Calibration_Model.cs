namespace torsaTix.Model
{
    public enum ST588CalResult : ushort
    {
        /// <summary>
        /// Success has no Text key and shares 0 with UnknowError.
        /// </summary>
        Success = 0x00,

        [Text("CAL_RES_ProbePollution")]
        SenorPollution = 0x01,

        [Text("CAL_RES_DISampleError")]
        DISampleError = 0x02,

        [Text("CAL_RES_SampleTooHigh")]
        SampleTooHign = 0x03,

        [Text("CAL_RES_SampleTooLow")]
        SampleTooLow = 0x04,

        [Text("CAL_RES_SlopeError")]
        SlopeError = 0x05,

        [Text("CAL_RES_ComError")]
        ComError = 0xFFFD,

        [Text("CAL_RES_Timeout")]
        Timeout = 0xFFFE,

        /// <summary>
        /// Same value as Success; a raw 0 cannot tell them apart by value.
        /// </summary>
        [Text("CAL_RES_UNKONE_ERROR")]
        UnknowError = 0x00,
        // Names callers use: an alias joins a member under another name, others take unused values
        Succeeded = Success, HM1500CalSuccess = Success, OK = Success,
        RestoreSuccess = 0x205, Succeed = RestoreSuccess, SUCCESS = RestoreSuccess, RestoreSucceeded = RestoreSuccess,
        ERR_UNKNOWN = 0xF001,
        UNKNOWN = 0xF002,
        HM1500CalUnknow = 0xF003,
        Error = 0xF004,
        ErrorFailed = 0xF005,
        TimeoutFailed = 0xF006,
        Fail = 0xF007,
    }
    
   
    public enum ST60xTCalResult : ushort
    {
        /// <summary>
        /// SlopeError is 3 here, while ST588 uses 3 for SampleTooHign and 5 for SlopeError.
        /// </summary>
        Success = 0x00,

        [Text("CAL_RES_ProbePollution")]
        SenorPollution = 0x01,

        [Text("CAL_RES_DISampleError")]
        DISampleError = 0x02,

        [Text("CAL_RES_SlopeError")]
        SlopeError = 0x03,

        [Text("CAL_RES_ComError")]
        ComError = 0xFFFD,

        [Text("CAL_RES_Timeout")]
        Timeout = 0xFFFE,

        [Text("CAL_RES_UNKONE_ERROR")]
        UnknowError = 0x00,
        // Names callers use: an alias joins a member under another name, others take unused values
        SUCCESS = Success,
        UNKNOWN = 0xF001,
        Fail = 0xF002,
    }

    /// <summary>
    /// Same codes as ST60xTCalResult, kept as a separate type.
    /// </summary>
    public enum ST750CalResult : ushort
    {
        Success = 0x00,

       
        [Text("CAL_RES_ProbePollution")]//传感器被污染
        SenorPollution = 0x01,

      
        [Text("CAL_RES_DISampleError")]
        DISampleError = 0x02,

        /*校准斜率值或偏移量校准失败*/
        [Text("CAL_RES_SlopeError")]
        SlopeError = 0x03,

        [Text("CAL_RES_ComError")]
        ComError = 0xFFFD,

        [Text("CAL_RES_Timeout")]
        Timeout = 0xFFFE,

        [Text("CAL_RES_UNKONE_ERROR")]
        UnknowError = 0x00,
        // Names callers use: an alias joins a member under another name, others take unused values
        Restore_Success = 0x205,
        CalError = 0xF001,
        Other_Err = 0xF002,
    }
}
