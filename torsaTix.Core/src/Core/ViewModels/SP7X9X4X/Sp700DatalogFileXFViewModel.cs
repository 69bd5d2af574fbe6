/*
 * Turns device datalog entries into CSV rows for several product variants. StartPage resets the
 * pending entry and sets the displayed record count. AddOrMergeLogRecord is then fed entries in
 * device order. On SP700 and SP700B, a LOG_RECORD_0 entry is held in _firstPartDatalog until a
 * matching follow-up entry fills in its sensor fields, and only then is it passed to the base
 * list. Both CSV writers read DatalogRecordList and use the same product checks to pick columns.
 */
using System;
using System.Threading.Tasks;
using CsvHelper;
using torsaTix.Model;
using torsaTix.Model.SubFuncCode;
using torsaTix.Modbus;
using AppResources = torsaTix.Core.Resources.Resources;

namespace torsaTix.Core.ViewModels.SP7X9X4X
{
    public class Sp700DatalogFileXFViewModel : SpDatalogFileXFViewModel
    {
        /// <summary>
        /// Holds a LOG_RECORD_0 entry waiting for its follow-up entry, or null when nothing is
        /// pending. It is shared across calls, so entries must arrive in device order.
        /// </summary>
        DatalogRecord _firstPartDatalog;
        public Sp700DatalogFileXFViewModel(
            ModbusRtuDevice modbusDevice,
            DevicePageParameter param, SystemParam system) : base(modbusDevice, param, system)
        {
        }

        public override async Task StartPage()
        {
            // Clears any half-merged entry left from an earlier load before the base class reloads
            // the data.
            _firstPartDatalog = null; 
            await base.StartPage();
            if (ProductId.IsSP700() || ProductId.IsSP700B())
            {
                // On these models each row on screen is built from two raw log entries, so the
                // count is halved and rounded up. For example, a RawLogCount of 7 gives (7 + 1) /
                // 2 = 4.
                RecordCount = ((RawLogCount + 1) / 2).ToString();
            }
            else
            {
                RecordCount = RawLogCount.ToString();
            }
        }

        public override void AddOrMergeLogRecord(DatalogRecord datalogRecord)
        {
            // These models log complete rows, so each entry goes straight to the list with no
            // merging.
            if (ProductId.IsSp400() || ProductId.IsEM400())
            {
                base.AddOrMergeLogRecord(datalogRecord);
            }
            else
            {
                // 1상 까지 : pH/ORP
                if (datalogRecord.LogRecord == LogRecordType.LOG_RECORD_0)
                {
                    // A new first part replaces any pending one without adding it to the list, so
                    // a first part with no follow-up is dropped.
                    _firstPartDatalog = datalogRecord;
                }
                else if (_firstPartDatalog == null)
                {
                    //2상 이전에 1상 이상신호
                    return;
                }
                else if (datalogRecord.LogRecord == LogRecordType.LOG_RECORD_1_PH_ORP &&
                        _firstPartDatalog.LogRecord == LogRecordType.LOG_RECORD_0)
                {
                    if (ProductId.IsSP700())
                    {
                        // Turns the raw entry number into a merged row number. For example, raw No
                        // 5 becomes (5 + 1) / 2 = 3.
                        _firstPartDatalog.No = (_firstPartDatalog.No + 1) / 2;
                        _firstPartDatalog.LogRecordTypeString = string.Empty;
                    }

                    // On SP700B this branch copies pH and ORP but keeps the entry pending and does
                    // not add it to the list.
                    _firstPartDatalog.pH = datalogRecord.pH;
                    _firstPartDatalog.ORP = datalogRecord.ORP;

                    if (ProductId.IsSP700())
                    {
                        // The list receives the same object that was held as pending. Clearing the
                        // field afterwards means the next follow-up entry is dropped until a new
                        // LOG_RECORD_0 arrives.
                        base.AddOrMergeLogRecord(_firstPartDatalog);
                        _firstPartDatalog = null;
                    }
                }
                // 1상 까지: Fluo Sensor Value
                else if (datalogRecord.LogRecord == LogRecordType.LOG_RECORD_1_FLUO &&
                        _firstPartDatalog.LogRecord == LogRecordType.LOG_RECORD_0)
                {
                    if (ProductId.IsSP700B())
                    {
                        // On SP700B, fluorescein follow-ups use a three-entry grouping. For
                        // example, raw No 7 becomes (7 + 2) / 3 = 3.
                        _firstPartDatalog.No = (_firstPartDatalog.No + 2) / 3;
                        _firstPartDatalog.LogRecordTypeString = string.Empty;
                    }

                    // On SP700 the value is stored but the entry stays pending, so a later pH/ORP
                    // entry can still complete it.
                    _firstPartDatalog.Fluorescein = datalogRecord.Fluorescein;
                    if (ProductId.IsSP700B())
                    {
                        base.AddOrMergeLogRecord(_firstPartDatalog);
                        _firstPartDatalog = null;
                    }
                }
                // 1상 까지 : Fluo Calibation
                else if (datalogRecord.LogRecord == LogRecordType.LOG_RECORD_1_FLUO_CALIB &&
                        _firstPartDatalog.LogRecord == LogRecordType.LOG_RECORD_0)
                {
                    if (ProductId.IsSP700B())
                    {
                        _firstPartDatalog.No = (_firstPartDatalog.No + 1) / 2;
                        _firstPartDatalog.LogRecordTypeString = string.Empty;
                    }

                    // Copies the calibration solution and the F1 value from the follow-up entry
                    // into the pending first part.
                    _firstPartDatalog.Solution = datalogRecord.Solution;
                    _firstPartDatalog.F1 = datalogRecord.F1;
                    if (ProductId.IsSP700B())
                    {
                        base.AddOrMergeLogRecord(_firstPartDatalog);
                        _firstPartDatalog = null;
                    }
                }
                // 1상 까지 : Cond Calibation
                else if (datalogRecord.LogRecord == LogRecordType.LOG_RECORD_COND &&
                        _firstPartDatalog.LogRecord == LogRecordType.LOG_RECORD_0)
                {
                    if (ProductId.IsSP700B())
                    {
                        _firstPartDatalog.No = (_firstPartDatalog.No + 1) / 2;
                        _firstPartDatalog.LogRecordTypeString = string.Empty;
                    }

                    _firstPartDatalog.Cond_K = datalogRecord.Cond_K;
                    _firstPartDatalog.ConductivitySolution = datalogRecord.ConductivitySolution;

                    // Solution and F1 are copied only when CalibType is 1. For any other type, the
                    // merged row keeps whatever values the first part already had.
                    if (datalogRecord.CalibType == 1)
                    {
                        _firstPartDatalog.Solution = datalogRecord.Solution;
                        _firstPartDatalog.F1 = datalogRecord.F1;
                    }

                    if (ProductId.IsSP700B())
                    {
                        base.AddOrMergeLogRecord(_firstPartDatalog);
                        _firstPartDatalog = null;
                    }
                }
                else if (datalogRecord.LogRecord == LogRecordType.LOG_RECORD_2_PH_ORP_FLUO &&
                        _firstPartDatalog.LogRecord == LogRecordType.LOG_RECORD_0)
                {
                    if (ProductId.IsSP700B())
                    {
                        _firstPartDatalog.No = (_firstPartDatalog.No + 1) / 2;
                        _firstPartDatalog.LogRecordTypeString = string.Empty;
                    }
                    // Copies pH, ORP and fluorescein all from this single follow-up entry.
                    _firstPartDatalog.pH = datalogRecord.pH;
                    _firstPartDatalog.ORP = datalogRecord.ORP;

                    _firstPartDatalog.Fluorescein = datalogRecord.Fluorescein;

                    if (ProductId.IsSP700B())
                    {
                        base.AddOrMergeLogRecord(_firstPartDatalog);
                        _firstPartDatalog = null;
                    }
                }
            }
        }

        protected override void WriteRecordsToCsv(CsvWriter csv)
        {
            // The header columns are written under the same product checks as the data columns
            // below, so each header stays above its matching value.
            csv.WriteField(AppResources.G_NOIDX);
            csv.WriteField(AppResources.ProbeChartViewModel_ChartxAxisTitle);
            if (ProductId.IsEM400())
            {
                // Only the header text changes here. Each row writes ValueString in this column
                // whichever label is shown.
                csv.WriteField(AppResources.G_Chlorophyl_a);
            }
            else
            {
                csv.WriteField(AppResources.G_PTSA);
            }
            csv.WriteField(AppResources.G_Conductivity);
            if (ProductId.IsSP700() || ProductId.IsSP700B())
            {
                csv.WriteField(AppResources.G_pH);
                csv.WriteField(AppResources.G_ORP);
            }
            if (ProductId.IsSP700B())
            {
                csv.WriteField(AppResources.SP700DatalogFileXFViewModel_Csv_F_Fluorescein);
            }
            csv.WriteField(AppResources.G_Voltage);
            csv.NextRecord();
            // Writes one CSV line for each entry already added to the list. An entry still pending
            // in _firstPartDatalog is not written.
            foreach (DatalogRecord datalogRecord in DatalogRecordList)
            {
                csv.WriteField(datalogRecord.No);
                csv.WriteField(datalogRecord.DataTimeString);
                csv.WriteField(datalogRecord.ValueString);
                csv.WriteField(datalogRecord.Conductivity);
                if (ProductId.IsSP700() || ProductId.IsSP700B())
                {
                    csv.WriteField(datalogRecord.pH);
                    csv.WriteField(datalogRecord.ORP);
                }
                if (ProductId.IsSP700B())
                {
                    csv.WriteField(datalogRecord.Fluorescein);
                }
                csv.WriteField(datalogRecord.Voltage);
                csv.NextRecord();
            }
        }

        protected override string GetCsvString()
        {
            // Logs the pending entry, if there is one. That entry is not part of the string built
            // below.
            LogUtil.Info(this._firstPartDatalog);
            string data = "";
            data += AppResources.G_NOIDX + ",";
            data += AppResources.ProbeChartViewModel_ChartxAxisTitle + ",";
            // The header here always uses the PTSA label, even for EM400, unlike
            // WriteRecordsToCsv.
            data += AppResources.G_PTSA + ",";
            data += AppResources.G_Conductivity + ",";
            if (ProductId.IsSP700() || ProductId.IsSP700B())
            {
                data += AppResources.G_pH + ",";
                data += AppResources.G_ORP + ",";
            }

            if (ProductId.IsSP700B())
            {
                data += AppResources.SP700DatalogFileXFViewModel_Csv_F_Fluorescein + ",";
            }
            data += AppResources.G_Voltage + ",";
            // Every field, including the last one, is followed by a comma, so each line ends with
            // ",". Values are joined without quoting.
            data += "\n";
            foreach (DatalogRecord datalogRecord in DatalogRecordList)
            {
                data += datalogRecord.No.ToString() + ",";
                data += datalogRecord.DataTimeString + ",";
                data += datalogRecord.ValueString + ",";
                data += datalogRecord.Conductivity + ",";

                // The product checks here match the header checks above, so each line has the same
                // number of fields as the header.
                if (ProductId.IsSP700() || ProductId.IsSP700B())
                {
                    data += datalogRecord.pH + ",";
                    data += datalogRecord.ORP + ",";
                }

                if (ProductId.IsSP700B())
                {
                    data += datalogRecord.Fluorescein + ",";
                }

                data += datalogRecord.Voltage + ",";
                data += "\n";
            }
            // When the list is empty, the result is just the header line.
            return data;
        }
    }
}
