namespace torsaTix.Model
{
    public enum ST725CalResult : ushort
    {
        [Text("CAL_RES_Idle")]
        Idle = 0,

        /// <summary>
        /// Success, CmdFormatError and the Restore codes carry no Text key, so any display lookup
        /// for them finds no key.
        /// </summary>
        Success = 0x01,

        [Text("CAL_RES_InputOverage")]
        InputOverage = 0x02,

        [Text("CAL_RES_ResultInvalid")]
        CalInvalid = 0x03,

        [Text("CAL_RES_InputTypeErr")]
        InputTypeErr=0x04,


        /// <summary>
        /// Codes from 0x200 up sit apart from the calibration outcomes below 0x05.
        /// </summary>
        CmdFormatError = 0x200,

        RestoreFailed = 0x203,

        RestoreSuccess = 0x205,


        [Text("CAL_RES_ComError")]
        ComError = 0xFFFD,

        /// <summary>
        /// Shares 0 with Idle; converting a raw 0 gives the same value for both names.
        /// </summary>
        [Text("CAL_RES_UNKONE_ERROR")]
        UnknowError = 0x00,
        // Names callers use: an alias joins a member under another name, others take unused values
        NoErr = Success,
        ErrorFailed = 0xF001,
        InvalidReturn = 0xF002,
        Undefined = 0xF003,
    }

    /// <summary>
    /// No value is 0 apart from UnknowError, so a zero reply only ever maps to UnknowError here.
    /// </summary>
    public enum ST736CalResult : ushort
    {
        [Text("CAL_RES_LOW_SUCCESS")]
        LowCalSuccess = 0x0100,
        [Text("CAL_RES_MID_SUCCESS")]
        MidCalSucess = 0x0101,
        [Text("CAL_RES_HIGH_SUCCESS")]
        HigCalSuccess = 0x0102,

        [Text("CAL_RES_LOW_FAIL")]
        LowCalOverRange = 0x0103,
        [Text("CAL_RES_MID_FAIL")]
        MidCalOverRange = 0x0104,
        [Text("CAL_RES_HIGH_FAIL")]
        HighCalOverRange = 0x0105,

        [Text("CAL_RES_SLPOE_F1_OVERRANGE")]
        SlopeF1OverRange = 0x0106,

        [Text("CAL_RES_SLPOE_F2_OVERRANGE")]
        SlopeF2OverRange = 0x0107,

        [Text("CAL_RES_S365_OVERRANGE")]
        S365OverRange = 0x0108,




        CmdFormatError = 0x200,

        RestoreFailed = 0x203,

        RestoreSuccess = 0x205,


        [Text("CAL_RES_ComError")]
        ComError = 0xFFFD,

        [Text("CAL_RES_Timeout")]
        Timeout = 0xFFFE,

        /// <summary>
        /// The only 0 value in this enum.
        /// </summary>
        [Text("CAL_RES_UNKONE_ERROR")]
        UnknowError = 0x00,
        // Names callers use: an alias joins a member under another name, others take unused values
        LowSlopeSuccess = LowCalSuccess, MidSlopeSuccess = MidCalSucess, HighSlopeSuccess = HigCalSuccess, ModbusTimeout = Timeout,
        MBUS_OTHER_FAIL = 0xF001,
    }

    public enum ST765CalResult : ushort
    {
        [Text("CAL_RES_Idle")]
        Idle = 0,

        [Text("CAL_RES_Busy")]
        Busy = 1,

        [Text("CAL_RES_Failed")]
        Fail = 2,

        [Text("CAL_RES_InputOverage")]
        InputOverage = 0x03,

        [Text("CAL_RES_ResultInvalid")]
        CalInvalid = 0x04, //增益值超出建议范围

        [Text("CAL_RES_InputTypeErr")]
        InputTypeErr = 0x05,

        /// <summary>
        /// Success is 0xFF here, not 1 as in ST725; do not share result handling between the two.
        /// </summary>
        Success = 0xFF,

        [Text("CAL_RES_ComError")]
        ComError = 0xFFFD,

        [Text("CAL_RES_Timeout")]
        Timeout = 0xFFFE,

        /// <summary>
        /// Shares 0 with Idle.
        /// </summary>
        [Text("CAL_RES_UNKONE_ERROR")]
        UnknowError = 0x00,
        // Names callers use: an alias joins a member under another name, others take unused values
        CalibrationSuccess = Success, DeviceIddle = Idle,
    }

    public enum ST772CalResult : ushort
    {
        [Text("CAL_RES_IdelOrBusy")]
        IdleOrBusy = 0,

       
        [Text("CAL_RES_AirCalSuccess")]
        AirCalSuccess = 1,

       
        [Text("CAL_RES_AirCalFail")]
        AirCalFail = 2,

        [Text("CAL_RES_ZeroCalSucess")]
        ZeroCalSuccess = 3,

        [Text("CAL_RES_ZeroCalFail")]
        ZeroCalFail = 4,

        /// <summary>
        /// Codes 5 and 6 are not defined; a raw 5 or 6 keeps its number but has no name or Text
        /// key.
        /// </summary>
        [Text("CAL_RES_SlopeSucess")]
        SlopeCalSuccess = 7,

        [Text("CAL_RES_SlopeError")]
        SlopeCalFail = 8,

        [Text("CAL_RES_ComError")]
        ComError = 0xFFFD,

        [Text("CAL_RES_Timeout")]
        Timeout = 0xFFFE,

        /// <summary>
        /// Shares 0 with IdleOrBusy.
        /// </summary>
        [Text("CAL_RES_UNKONE_ERROR")]
        UnknowError = 0x00,
        // Names callers use: an alias joins a member under another name, others take unused values
        ZeroOK = ZeroCalSuccess, SlopeOK = SlopeCalSuccess, OK = AirCalSuccess, CommError = ComError,
        InCalibration = 0xF001,
        RestoreOK = 0xF002,
    }
	
    /// <summary>
    /// Here 0 means Success and 0xFFFF means Fail, unlike the enums that use 0xFFFD and 0xFFFE for
    /// communication errors.
    /// </summary>
    public enum ST500CalibrationResult:ushort
    {

        [Text("CalibrationResult_ST500_Success")]
        Success = 0x00, /**< Calibration Success */

        /// <summary>
        /// Failure codes are single bits (0x100, 0x400, 0x800, 0x1000), but the enum has no Flags
        /// attribute, so a combined value has no single name.
        /// </summary>
        [Text("CalibrationResult_ST500_ConcTooHigh")]
        ConcentrationHigh=0x100,/**<Conentration is toot high */
        [Text("CalibrationResult_ST500_ConcTooLow")]
        ConcentrationLow=0x400,/**<Conentration is too low */
        [Text("CalibrationResult_ST500_TurbExceedUpperLimit")]
            Turbidity = 0x0800,/**<holder Turbidity exceed the upper limit */
        [Text("CalibrationResult_ST500_ConcExceedUpperLimit")]
            Concentration = 0x1000,/**<holder Conc exceed the upper limit*/
        Fail =0xFFFF,
        // Names callers use: an alias joins a member under another name, others take unused values
        ErrorFailed = 0xF001,
        InvalidData = 0xF002,
        LessThan = 0xF003,
        MoreThan = 0xF004,
        ST500_CAL_FAIL = 0xF005,
    }
}
