/*
 * Shows the records of one SP-710 datalog file and exports them to CSV. The base class drives
 * reading and passes each DatalogRecord to AddOrMergeLogRecord. That method formats the record's
 * type-specific data into one text line and appends a numbered row to SP710DatalogRecordList. The
 * list is bound to the page, handed over as the upload payload, and read by both CSV writers. It
 * is emptied when the page starts and when a read begins. Both writers emit product and serial
 * rows, then either an event table or a table that splits each Content into parameter, value and
 * unit columns.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.File;

using torsaTix.Model;
using torsaTix.Model.SubFuncCode;
using torsaTix.Modbus;
using torsaTix.Modbus.SubFuncCode;

using torsaTix.Core.Resources;

namespace torsaTix.Core.ViewModels.SP7X9X4X
{
    public class Sp710DatalogFileXFViewModel : SpDatalogFileXFViewModel
    {
        private System.Collections.ObjectModel.ObservableCollection<SP710DatalogRecord> _sP710DatalogRecordList;
        /// <summary>
        /// Rows shown on the page. Assigning a new collection raises a change notification, while
        /// Clear and Add on the existing instance rely on ObservableCollection's own change events.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<SP710DatalogRecord> SP710DatalogRecordList
        {
            get { return _sP710DatalogRecordList; }

            set
            {
                // Assigning the same collection again returns early, so bound views are not told
                // to rebind.
                if (Equals(SP710DatalogRecordList, value))
                {
                    return;
                }

                _sP710DatalogRecordList = value;
                RaisePropertyChanged(() => SP710DatalogRecordList);
            }
        }

        /// <summary>
        /// Page parameter kept from the constructor; only its SerialNum is read, for the SN row of
        /// both CSV exports.
        /// </summary>
        private DevicePageParameter currentSysparam;

        public Sp710DatalogFileXFViewModel(
            ModbusRtuDevice modbusDevice,
            DevicePageParameter param,
            SystemParam system
            ) : base(modbusDevice, param, system)
        {
            // Created here so that Clear, Count and Add in the overrides always have an instance
            // to work on.
            SP710DatalogRecordList = new System.Collections.ObjectModel.ObservableCollection<SP710DatalogRecord>(); // initial list
            currentSysparam = param;
        }
        public override async Task StartPage()
        {
            // Emptied before the base start so rows of a previously opened file are not shown or
            // exported together with the new one.
            SP710DatalogRecordList.Clear();

            await base.StartPage();
            // StartPage may change RecordCount by LogFileName
            RecordCount = LogFileName.LogCount.ToString();
        }

        public override void ReadRecordsTaskBegin()
        {
            // Clearing at the start of each read makes the Index numbering in AddOrMergeLogRecord
            // restart at 1, and keeps a re-read from duplicating rows.
            SP710DatalogRecordList.Clear();
        }
        public override void ReadRecordsTaskEnd()
        {
            base.ReadRecordsTaskEnd();
        }

        /// <summary>
        /// Answers from this subclass's own list, which is the collection AddOrMergeLogRecord
        /// fills.
        /// </summary>
        protected override bool hasRecords()
        {
            return SP710DatalogRecordList.Count > 0 ? true : false;
        }

        /// <summary>
        /// The same collection the page shows is handed to the base as the data to upload.
        /// </summary>
        protected override object UploadRecords => SP710DatalogRecordList;

        /// <summary>
        /// Turns one DatalogRecord into a display row. At most one branch matches on LogRecord, and
        /// each branch reads only the payload object for that type. A record whose type has no
        /// branch still gets added, with its time and type string but empty Content.
        /// </summary>
        public override void AddOrMergeLogRecord(DatalogRecord datalogRecord)
        {
            string logMessage = "";
            // 測定
            if (datalogRecord.LogRecord == LogRecordType.GET_PTSA_MEASURE)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP710PtsaMeasure.GetErrorMessage();
                // The separator after the error text is added only when that text is not empty.
                // For example, error "" and value "X" give "X", while error "E" gives "E, X".
                if (datalogRecord.SP710PtsaMeasure.GetErrorMessage() != ""){logMessage += ", ";}
                logMessage += datalogRecord.SP710PtsaMeasure.GetDisplayValue();
            }
            else if (datalogRecord.LogRecord == LogRecordType.GET_PPPOLYMER_MEASURE)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP380PPPolymerMeasure.GetErrorMessage();
                if (datalogRecord.SP380PPPolymerMeasure.GetErrorMessage() != ""){logMessage += ", ";}
                logMessage += datalogRecord.SP380PPPolymerMeasure.GetDisplayValue();
            }
            else if (datalogRecord.LogRecord == LogRecordType.GET_COND_TEMP_MEASURE)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP710CondTempMeasure.GetDisplayValue();
            }
            else if (datalogRecord.LogRecord == LogRecordType.GET_FLCN_MEASURE)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP710FlcnMeasure.GetDisplayValue();
            }
            else if (datalogRecord.LogRecord == LogRecordType.GET_PCH_ORP_MEASURE)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP710pHORPMeasure.GetDisplayValue();
            }
            else if (datalogRecord.LogRecord == LogRecordType.GET_COLOR_MEASURE)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP710ColorMeasure.GetDisplayValue();
            }

            // 較正
            else if (datalogRecord.LogRecord == LogRecordType.GET_PTSA_CALIB)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP710PtsaCalib.GetErrorMessage();
                // In the calibration branches the separator is unconditional, so an empty error
                // message leaves Content starting with ", ".
                logMessage += ", ";
                logMessage += datalogRecord.SP710PtsaCalib.GetCalibInfo();
            }
            else if (datalogRecord.LogRecord == LogRecordType.GET_PPPOLYMER_CALIB)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP380PPPolymerCalib.GetErrorMessage();
                logMessage += ", ";
                logMessage += datalogRecord.SP380PPPolymerCalib.GetCalibInfo();
            }
            else if (datalogRecord.LogRecord == LogRecordType.GET_COND_TEMP_CALIB)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP710CondCalib.GetErrorMessage();
                logMessage += ", ";
                logMessage += datalogRecord.SP710CondCalib.GetCalibInfo();
            }
            else if (datalogRecord.LogRecord == LogRecordType.GET_FLCN_CALIB)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP710FlcnCalib.GetErrorMessage();
                logMessage += ", ";
                logMessage += datalogRecord.SP710FlcnCalib.GetCalibInfo();
            }
            else if (datalogRecord.LogRecord == LogRecordType.GET_PCH_CALIB)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP710pHCalib.GetErrorMessage();
                logMessage += ", ";
                logMessage += datalogRecord.SP710pHCalib.GetCalibInfo();
            }
            else if (datalogRecord.LogRecord == LogRecordType.GET_ORP_CALIB)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP710ORPCalib.GetErrorMessage();
                logMessage += ", ";
                logMessage += datalogRecord.SP710ORPCalib.GetCalibInfo();
            }
            else if (datalogRecord.LogRecord == LogRecordType.GET_COLOR_CALIB)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP710ColorCalib.GetErrorMessage();
                logMessage += ", ";
                logMessage += datalogRecord.SP710ColorCalib.GetCalibInfo();
            }

            // 状態変化
            else if (datalogRecord.LogRecord == LogRecordType.GET_POWER_ON)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP710PowerOn.GetResetInfo();
            }
            else if (datalogRecord.LogRecord == LogRecordType.GET_POWER_OFF)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP710PowerOff.GetInfo();
            }
            else if (datalogRecord.LogRecord == LogRecordType.GET_PTSA_INIT_FAILED)
            {
                if (logMessage.Length > 0){logMessage += ", ";}
                logMessage += datalogRecord.SP710PtsaInitFailed.GetInfo();
            }

            else if (datalogRecord.LogRecord == LogRecordType.POWER_ON)
            {
                // These record types build Content only from ", "-prefixed fields, so it begins
                // with a comma. In the parameter-layout CSV, Split(',') then yields an empty first
                // part, which has no colon and becomes a row with "-" for Value and Units and an
                // empty Message.
                logMessage += (", " + datalogRecord.ProductName);
                logMessage += (", " + datalogRecord.ValueString);
                logMessage += (", " + datalogRecord.Conductivity);
                logMessage += (", " + datalogRecord.Temperature);
            }
            else if (datalogRecord.LogRecord == LogRecordType.CH_CHANGE)
            {
                logMessage += (", " + datalogRecord.pH);
                logMessage += (", " + datalogRecord.ORP);
            }
            else if (datalogRecord.LogRecord == LogRecordType.ALARM)
            {
                logMessage += (", " + datalogRecord.ProductName);
                logMessage += (", " + datalogRecord.ValueString);
            }
            else if (datalogRecord.LogRecord == LogRecordType.SP710_PTSA_CALIB)
            {
                // With ErrorCode 0 the solution value is shown with two decimals; any other code
                // shows the localized failure text instead.
                if (datalogRecord.ErrorCode == 0)
                {
                    logMessage += (", " + datalogRecord.Solution.ToString("F2"));
                }
                else
                {
                    logMessage += (", " + Resources.Resources.UserDialog_Fail);
                }
            }
            else if (datalogRecord.LogRecord == LogRecordType.SP710_COND_CALIB)
            {
                if (datalogRecord.ErrorCode == 0)
                {
                    // CalibType 0 adds only the conductivity solution; any other type adds the
                    // conductivity solution followed by Solution, both with two decimals.
                    if(datalogRecord.CalibType == 0){
                        logMessage += (", " + datalogRecord.ConductivitySolution.ToString("F2"));
                    }else{
                        logMessage += (", " + datalogRecord.ConductivitySolution.ToString("F2"));
                        logMessage += (", " + datalogRecord.Solution.ToString("F2"));
                    }
                }
                else
                {
                    logMessage += (", " + Resources.Resources.UserDialog_Fail);
                }
            }
            // Index is 1-based and sequential within the current list; for example, the fourth
            // record added after a clear gets "4".
            int no = SP710DatalogRecordList.Count + 1;
            // Time uses a two-digit year and a 24-hour clock. It contains colons, but the CSV
            // writers split only Content, never Time.
            SP710DatalogRecord record = new SP710DatalogRecord
            {
                Index = no.ToString(),
                Time = datalogRecord.DataTime.ToString("yy/MM/dd HH:mm:ss"),
                Type = datalogRecord.LogRecordTypeString,
                Content = logMessage
            };

            SP710DatalogRecordList.Add(record);
        }
        /// <summary>
        /// Builds the whole export as one string, with the same rows as WriteRecordsToCsv. Every
        /// field is followed by a comma, so each line ends in an empty column, and lines are
        /// separated by "\n".
        /// </summary>
        protected override string GetCsvString()
        {
            string csvString = "";
            // 行の作成
            // 1行目 : 品番
            csvString += "PN,";
            csvString += (ProductId.ToString() + ",");
            csvString += "\n";
            // 2行目 : SN
            csvString += "SN,";
            // The "SN:" prefix is stripped so only the number lands in the cell.
            csvString += (currentSysparam.SerialNum.Replace("SN:", "") + ",");
            csvString += "\n";
            // A file name containing "EVENT" selects the three-column event layout. Any other name
            // selects the parameter layout, which parses Content.
            if (LogFileName.FileName.Contains("EVENT"))
            {
                // 3行目 : ヘッダ行
                csvString += "Datetime,";
                csvString += "Type,";
                csvString += "Content,";
                csvString += "\n";

                // レコード行の作成
                foreach (SP710DatalogRecord record in SP710DatalogRecordList)
                {
                    csvString += (record.Time + ",");
                    csvString += (record.Type + ",");
                    csvString += (record.Content + ",");
                    csvString += "\n";
                }
            }
            else
            {
                // 3行目 : ヘッダ行
                csvString += "Datetime,";
                csvString += "Parameter,";
                csvString += "Value,";
                csvString += "Units,";
                csvString += "Message,";
                csvString += "\n";

                // レコード行の作成
                foreach (SP710DatalogRecord record in SP710DatalogRecordList)
                {
                    // Each comma-separated part of Content becomes its own CSV row. Parts after
                    // the first keep the leading space from ", ", which carries into the Parameter
                    // cell.
                    string[] elements = record.Content.Split(',');
                    foreach (string s1 in elements)
                    {
                        string[] s2 = s1.Split(':');
                        // Only a part with exactly one colon is read as name, value and unit. For
                        // example, " Temp: 25.0 C" splits into " Temp" and " 25.0 C"; splitting
                        // the latter on spaces gives "", "25.0", "C", so index 1 is the value and
                        // index 2 the unit.
                        if (s2 != null && s2.Length == 2)
                        {
                            csvString += (record.Time + ",");
                            csvString += (s2[0] + ",");
                            string[] s3 = s2[1].Split(' ');
                            // With no value after the colon the row holds only time and parameter;
                            // with a value but no unit the Units cell is left out.
                            if (s3 != null && s3.Length > 1)
                            {
                                csvString += (s3[1] + ",");
                                if (s3.Length > 2)
                                {
                                    csvString += (s3[2] + ",");
                                }
                            }
                            csvString += "\n";
                        }
                        else
                        {
                            // A part with no colon, or with more than one, is kept whole in the
                            // Message column, with the record type as parameter and "-" for value
                            // and units.
                            csvString += (record.Time + ",");
                            csvString += (record.Type + ",");
                            csvString += ("-,");
                            csvString += ("-,");
                            csvString += (s1 + ",");
                            csvString += "\n";
                        }
                    }
                }
            }

            return csvString;
        }
        /// <summary>
        /// Writes the same layout as GetCsvString through CsvHelper, which takes care of field
        /// separators and line ends. A row can have fewer fields than the header when its value or
        /// unit is missing.
        /// </summary>
        protected override void WriteRecordsToCsv(CsvHelper.CsvWriter csv)
        {
            // 行の作成
            // 1行目 : 品番
            csv.WriteField("PN");
            csv.WriteField(ProductId.ToString());
            csv.NextRecord();
            // 2行目 : SN
            csv.WriteField("SN");
            csv.WriteField(currentSysparam.SerialNum.Replace("SN:", ""));
            csv.NextRecord();
            if (LogFileName.FileName.Contains("EVENT"))
            {
                // 3行目 : ヘッダ行
                csv.WriteField("Datetime");
                csv.WriteField("Type");
                csv.WriteField("Content");
                csv.NextRecord();

                // レコード行の作成
                foreach (SP710DatalogRecord record in SP710DatalogRecordList)
                {
                    csv.WriteField(record.Time);
                    csv.WriteField(record.Type);
                    csv.WriteField(record.Content);
                    csv.NextRecord();
                }
            }
            else
            {
                // 3行目 : ヘッダ行
                csv.WriteField("Datetime");
                csv.WriteField("Parameter");
                csv.WriteField("Value");
                csv.WriteField("Units");
                csv.WriteField("Message");
                csv.NextRecord();

                // レコード行の作成
                foreach (SP710DatalogRecord record in SP710DatalogRecordList)
                {
                    // Same splitting rules as in GetCsvString: one row per comma-separated part,
                    // with value and unit taken from indices 1 and 2 of the text after the colon.
                    string[] elements = record.Content.Split(',');
                    foreach (string s1 in elements)
                    {
                        string[] s2 = s1.Split(':');
                        if (s2 != null && s2.Length == 2)
                        {                            
                            csv.WriteField(record.Time);
                            csv.WriteField(s2[0]);
                            string[] s3 = s2[1].Split(' ');
                            if (s3 != null && s3.Length > 1)
                            {
                                csv.WriteField(s3[1]);
                                if (s3.Length > 2)
                                {
                                    csv.WriteField(s3[2]);
                                }
                            }
                            csv.NextRecord();
                        }
                        else
                        {
                            csv.WriteField(record.Time);
                            csv.WriteField(record.Type);
                            csv.WriteField("-");
                            csv.WriteField("-");
                            csv.WriteField(s1);
                            csv.NextRecord();
                        }
                    }
                }
            }

        }
    }
}
