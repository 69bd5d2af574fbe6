using System;

namespace torsaTix.Model.SubFuncCode
{
    /// <summary>
    /// One datalog record read by sub-function code (ModbusRtuSfcMaster.ReadDatalogRecord):
    /// the raw words, the record type and time, the parsed Log* record of its type and the
    /// display strings the datalog pages and CSV export show.
    /// The calibration records exist only where their class is compiled (the same symbols as
    /// their files).
    /// </summary>
    public class DatalogRecord
    {
        public DatalogRecord() { } // the upload serializes the records by data contract
        public DatalogRecord(bool fluorescein) { IsFluorescein = fluorescein; }

        public bool IsFluorescein { get; }
        public ushort[] Data { get; } = new ushort[32];
        public int No { get; set; }
        public LogRecordType LogRecord { get; set; }
        public string LogRecordTypeString { get; set; }
        public DateTime DataTime { get; set; }
        public string DataTimeString { get; set; }
        public string LogContent { get; set; } = "";
        public string LogFactoryContent { get; set; } = "";

        public string ValueString { get; set; }
        public string ProductName { get; set; }
        public string ProductFactor { get; set; }
        public string Methodname { get; set; }
        public string Form { get; set; }
        public string Voltage { get; set; }
        public string Conductivity { get; set; }
        public string Temperature { get; set; }
        public string pH { get; set; }
        public string ORP { get; set; }
        public string Fluorescein { get; set; }
        public byte ErrorCode { get; set; }
        public byte CalibType { get; set; }
        public float Solution { get; set; }
        public float F1 { get; set; }
        public float Cond_K { get; set; }
        public float ConductivitySolution { get; set; }
        public ushort T365Dark { get; set; }
        public ushort T365d { get; set; }
        public ushort S365Dark { get; set; }
        public ushort S365d { get; set; }
        public ushort T420Dark { get; set; }
        public ushort T420d { get; set; }
        public ushort S420Dark { get; set; }
        public ushort S420d { get; set; }

        public LogSP710PtsaMeasure SP710PtsaMeasure { get; } = new LogSP710PtsaMeasure();
        public LogSP380PPPolymerMeasure SP380PPPolymerMeasure { get; } = new LogSP380PPPolymerMeasure();
#if __PTSA__
        public LogSP710PtsaCalib SP710PtsaCalib { get; } = new LogSP710PtsaCalib();
#endif
#if __PPPOLYMER__
        public LogSP380PPPolymerCalib SP380PPPolymerCalib { get; } = new LogSP380PPPolymerCalib();
#endif
        public LogSP710CondTempMeasure SP710CondTempMeasure { get; } = new LogSP710CondTempMeasure();
        public LogSP710FlcnMeasure SP710FlcnMeasure { get; } = new LogSP710FlcnMeasure();
        public LogSP710pHORPMeasure SP710pHORPMeasure { get; } = new LogSP710pHORPMeasure();
        public LogSP710ColorMeasure SP710ColorMeasure { get; } = new LogSP710ColorMeasure();
#if __COND__
        public LogSP710CondCalib SP710CondCalib { get; } = new LogSP710CondCalib();
#endif
#if __FLORESCENCE__
        public LogSP710FlcnCalib SP710FlcnCalib { get; } = new LogSP710FlcnCalib();
#endif
#if __PH__
        public LogSP710pHCalib SP710pHCalib { get; } = new LogSP710pHCalib();
#endif
#if __ORP__
        public LogSP710ORPCalib SP710ORPCalib { get; } = new LogSP710ORPCalib();
#endif
#if __COLOR__
        public LogSP710ColorCalib SP710ColorCalib { get; } = new LogSP710ColorCalib();
#endif
        public LogSP710PowerOn SP710PowerOn { get; } = new LogSP710PowerOn();
        public LogSP710PowerOff SP710PowerOff { get; } = new LogSP710PowerOff();
        public LogSP710PtsaInitFailed SP710PtsaInitFailed { get; } = new LogSP710PtsaInitFailed();
    }
}
