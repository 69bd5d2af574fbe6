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
    }
}
