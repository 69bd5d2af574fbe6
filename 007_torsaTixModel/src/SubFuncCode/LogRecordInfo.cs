using torsaTix.Model;
using MvvmCross;
using MvvmCross.ViewModels;

namespace torsaTix.Model.SubFuncCode
{
    /// <summary>
    /// Several members share one Text key (the PTSA key is used five times), so the key alone does
    /// not tell the record type.
    /// </summary>
    public enum LogRecordType : byte
    {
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
        /// Fluorescein, Colorimetry and Turbidity have no Text key.
        /// </summary>
        Fluorescein = 0x21,
        
        Colorimetry = 0x31,

        Turbidity = 0x41,

        /// <summary>
        /// Old and new CT codes (0x51 and 0x81, 0x61 and 0x91) show the same text.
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

         /// <summary>
         /// This key repeats the PHORP key twice and differs from the one SP710_pH_ORP uses.
         /// </summary>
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
        /// Cond_Calibration and SP710_Cond_Calib share a key, as do the two PTSA calibration codes.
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

    }

    /// <summary>
    /// Values 5 to 253 are undefined, and NTU sits at 254.
    /// </summary>
    public enum UnitType : byte
    {
        /// <summary>
        /// ppm, ppb and NTU have no Text key.
        /// </summary>
        ppm = 0,
        [Text("DataLogRecord_UnitType_mgPerL")]
        Mgl = 1,
        ppb = 2,
        [Text("DataLogRecord_UnitType_ugPerL")]
        Ugl = 3,
        /// <summary>
        /// Empty maps to an empty text key.
        /// </summary>
        [Text("")]
        Empty = 4,
        NTU = 254
    }
}
