/*
 * Defines the byte codes of log record types and of measurement units, each member carrying a Text
 * key where one is set. Many names share a value. The alias block joins caller names to an
 * existing member and repeats that member's Text key, while names without a match get values no
 * other member holds. Static extension properties add upper-case unit names that return existing
 * UnitType members.
 */
using torsaTix.Model;
using MvvmCross;
using MvvmCross.ViewModels;

namespace torsaTix.Model.SubFuncCode
{
    /// <summary>
    /// Because one value has several names, Enum.ToString or GetName on a value may return any of
    /// them, so compare and store records by value, never by name.
    /// </summary>
    public enum LogRecordType : byte
    {
        /// <summary>
        /// The values in this first group all end in hex digit 2. The measurement codes end in 1 or
        /// 6, and the calibrations in 3. A new code should keep clear of every value listed.
        /// </summary>
        [Text("DataLogRecord_Type_RESET")]
        RESET=0x02,

        [Text("DataLogRecord_Type_Shutdown")]
        Shut_down = 0x12,

        [Text("DataLogRecord_Type_PowerOn")]
        SP710_Power_On = 0x22,

        [Text("DataLogRecord_Type_PowerOff")]
        SP710_Power_Off = 0x32,
        
        [Text("DataLogRecord_Type_PtsaInitFail")]
        SP710_Ptsa_Init_Failed = 0x42,

        [Text("DataLogRecord_Type_PTSA")]
        Ptsa = 0x11,
        
        /// <summary>
        /// Fluorescein, Colorimetry and Turbidity carry no Text attribute, unlike the members
        /// around them.
        /// </summary>
        Fluorescein = 0x21,
        
        Colorimetry = 0x31,

        Turbidity = 0x41,

        /// <summary>
        /// Ptsa, CT_PTSA_old, CT_PTSA, SP700_PTSA and SP710_PTSA are distinct values sharing one
        /// Text key, so the same text stands for different codes.
        /// </summary>
        [Text("DataLogRecord_Type_PTSA")]
        CT_PTSA_old = 0x51,
        
        
        [Text("DataLogRecord_Type_Colorimetry")]
        CT_Colorimetry_old = 0x61,
      
        [Text("DataLogRecord_Type_PTSA")]
        CT_PTSA = 0x81,

        [Text("DataLogRecord_Type_Colorimetry")]
        CT_Colorimetry = 0x91,




        [Text("DataLogRecord_Type_PTSA")] 
            SP700_PTSA=0xA1,

         [Text("DataLogRecord_Type_PHORPDataLogRecord_Type_PHORP")] 
            SP700_PH_ORP=0xB1,
         

            [Text("DataLogRecord_Type_Fluorescein")]
        SP700B_Fluorescein = 0xC1,
       
        [Text("DataLogRecord_Type_PHORPFluorescein")] 
            SP700B_PhORP_Fluorescein=0xD1,

        //SP710
        [Text("DataLogRecord_Type_PTSA")]
        SP710_PTSA = 0x16,

        [Text("DataLogRecord_Type_CondTemp")]
        SP710_Cond_Temp = 0x26,

        [Text("DataLogRecord_Type_Fluorescein")]
        SP710_Flcn = 0x36,

        [Text("DataLogRecord_Type_PHORP")]
        SP710_pH_ORP = 0x46,

        [Text("DataLogRecord_Type_Colorimetry")]
        SP710_Color = 0x56,

        [Text("DataLogRecord_Type_Chl_a")]
        EM400_Chl_a = 0x66,

        [Text("DataLogRecord_Type_Polymer")]
        SP380PP_Polymer = 0x76,

        [Text("DataLogRecord_Type_ExEm")]
        DR1300_Measure_Color =0x86,

        /// <summary>
        /// Cond_Calibration and SP710_Cond_Calib hold different values yet share the CondCalib key;
        /// Ptsa_Calibration and SP710_PTSA_Calib likewise share PtsaCalib.
        /// </summary>
        [Text("DataLogRecord_Type_CondCalib")]
        Cond_Calibration = 0x33,

        [Text("DataLogRecord_Type_PtsaCalib")]
        Ptsa_Calibration = 0x43,

        [Text("DataLogRecord_Type_PtsaCalib")]
        SP710_PTSA_Calib = 0x53,

        [Text("DataLogRecord_Type_CondCalib")]
        SP710_Cond_Calib = 0x63,

        [Text("DataLogRecord_Type_FluoresceinCalib")]
        SP710_Flcn_Calib = 0x73,

        [Text("DataLogRecord_Type_pHCalib")]
        SP710_pH_Calib = 0x83,

        [Text("DataLogRecord_Type_ORPCalib")]
        SP710_ORP_Calib = 0x93,

        [Text("DataLogRecord_Type_ColorimetryCalib")]
        SP710_Color_Calib = 0xA3,

        [Text("DataLogRecord_Type_PolymerCalib")]
        SP380PP_Polymer_Calib = 0xB3,
        // Names callers use: the names of a record type the Log* classes carry (their Type) join that member;
        // the others take unused values
        [Text("DataLogRecord_Type_PTSA")] PtsaMeasure = SP710_PTSA,
        /// <summary>
        /// Each alias repeats its target's Text key, so both names of one value hold the same key;
        /// changing a member's key means changing its aliases too.
        /// </summary>
        [Text("DataLogRecord_Type_PTSA")] GET_PTSA_MEASURE = SP710_PTSA,
        [Text("DataLogRecord_Type_Polymer")] PolymerMeasure = SP380PP_Polymer,
        [Text("DataLogRecord_Type_Polymer")] GET_PPPOLYMER_MEASURE = SP380PP_Polymer,
        [Text("DataLogRecord_Type_PolymerCalib")] PtsaM2024PolymerCalibration = SP380PP_Polymer_Calib,
        [Text("DataLogRecord_Type_PolymerCalib")] GET_PPPOLYMER_CALIB = SP380PP_Polymer_Calib,
        [Text("DataLogRecord_Type_CondTemp")] CondTempMeasure = SP710_Cond_Temp,
        [Text("DataLogRecord_Type_CondTemp")] GET_COND_TEMP_MEASURE = SP710_Cond_Temp,
        [Text("DataLogRecord_Type_Fluorescein")] FlcnMeasure = SP710_Flcn,
        [Text("DataLogRecord_Type_Fluorescein")] GET_FLCN_MEASURE = SP710_Flcn,
        [Text("DataLogRecord_Type_PHORP")] PhOrpMeasure = SP710_pH_ORP,
        [Text("DataLogRecord_Type_PHORP")] GET_PCH_ORP_MEASURE = SP710_pH_ORP,
        [Text("DataLogRecord_Type_Colorimetry")] ColorMeasure = SP710_Color,
        [Text("DataLogRecord_Type_Colorimetry")] GET_COLOR_MEASURE = SP710_Color,
        [Text("DataLogRecord_Type_PtsaCalib")] PtsaM810Calibration = SP710_PTSA_Calib,
        [Text("DataLogRecord_Type_PtsaCalib")] GET_PTSA_CALIB = SP710_PTSA_Calib,
        [Text("DataLogRecord_Type_PtsaCalib")] SP710_PTSA_CALIB = SP710_PTSA_Calib,
        [Text("DataLogRecord_Type_CondCalib")] CondM810Calibration = SP710_Cond_Calib,
        [Text("DataLogRecord_Type_CondCalib")] GET_COND_TEMP_CALIB = SP710_Cond_Calib,
        [Text("DataLogRecord_Type_CondCalib")] SP710_COND_CALIB = SP710_Cond_Calib,
        [Text("DataLogRecord_Type_FluoresceinCalib")] FlcnM810Calibration = SP710_Flcn_Calib,
        [Text("DataLogRecord_Type_FluoresceinCalib")] GET_FLCN_CALIB = SP710_Flcn_Calib,
        [Text("DataLogRecord_Type_pHCalib")] PhM810Calibration = SP710_pH_Calib,
        [Text("DataLogRecord_Type_pHCalib")] GET_PCH_CALIB = SP710_pH_Calib,
        [Text("DataLogRecord_Type_ORPCalib")] OrpCalibration = SP710_ORP_Calib,
        [Text("DataLogRecord_Type_ORPCalib")] GET_ORP_CALIB = SP710_ORP_Calib,
        [Text("DataLogRecord_Type_ColorimetryCalib")] ColorM380Calibration = SP710_Color_Calib,
        [Text("DataLogRecord_Type_ColorimetryCalib")] GET_COLOR_CALIB = SP710_Color_Calib,
        /// <summary>
        /// InstrumentReset and GET_POWER_ON name the power-on code 0x22, not RESET at 0x02.
        /// </summary>
        [Text("DataLogRecord_Type_PowerOn")] InstrumentReset = SP710_Power_On,
        [Text("DataLogRecord_Type_PowerOn")] GET_POWER_ON = SP710_Power_On,
        [Text("DataLogRecord_Type_PowerOff")] InstrumentPowerOff = SP710_Power_Off,
        [Text("DataLogRecord_Type_PowerOff")] GET_POWER_OFF = SP710_Power_Off,
        [Text("DataLogRecord_Type_PtsaInitFail")] PtsaInitFailed = SP710_Ptsa_Init_Failed,
        [Text("DataLogRecord_Type_PtsaInitFail")] GET_PTSA_INIT_FAILED = SP710_Ptsa_Init_Failed,
        /// <summary>
        /// These names need values no other member holds. They count down from 0xFF, the top of the
        /// byte range, to 0xEB, and 0xEA below them is also free.
        /// </summary>
        ALARM = 0xFF,
        CH_CHANGE = 0xFE,
        POWER_ON = 0xFD,
        LOG_RECORD_0 = 0xFC,
        LOG_RECORD_1_FLUO = 0xFB,
        LOG_RECORD_1_FLUO_CALIB = 0xFA,
        LOG_RECORD_1_PH_ORP = 0xF9,
        LOG_RECORD_2_PH_ORP_FLUO = 0xF8,
        LOG_RECORD_COND = 0xF7,
        PROBEINFO0_1 = 0xF6,
        PROBEINFO0_2 = 0xF5,
        PROBEINFO0_2_1 = 0xF4,
        PROBEINFO0_3 = 0xF3,
        PROBEINFO0_4 = 0xF2,
        PROBEINFO2_01 = 0xF1,
        PROBEINFOFLUOR = 0xF0,
        PROBEINFOPPM = 0xEF,
        PROBEINFORAW = 0xEE,
        PROBEINFORAW1 = 0xED,
        PROBEINFORAW2 = 0xEC,
        PROBEINFO_FLUOR2 = 0xEB,
    }

    /// <summary>
    /// ppm, ppb and NTU have no Text attribute, while Empty maps to an empty key.
    /// </summary>
    public enum UnitType : byte
    {
        ppm = 0,
        [Text("DataLogRecord_UnitType_mgPerL")]
        Mgl = 1,
        ppb = 2,
        [Text("DataLogRecord_UnitType_ugPerL")]
        Ugl = 3,
        [Text("")]
        Empty = 4,
        /// <summary>
        /// NTU sits at 254 and the names from NONE take 0xF0 to 0xF3, all apart from the codes 0 to
        /// 4.
        /// </summary>
        NTU = 254,
        // Names callers use, with unused values
        NONE = 0xF0,
        NTU_AFU = 0xF1,
        PERCENT = 0xF2,
        POLYMER = 0xF3,
    }

    // The names the Modbus masters give the units above.
    public static class UnitTypeNames
    {
        /// <summary>
        /// These are static properties, not enum members, so they cannot serve where a constant is
        /// needed, such as case labels or attribute arguments; UnitType.PPB returns the same value
        /// as UnitType.ppb.
        /// </summary>
        extension(UnitType)
        {
            public static UnitType PPB => UnitType.ppb;
            public static UnitType PPM => UnitType.ppm;
            public static UnitType UGL => UnitType.Ugl;
        }
    }
}
