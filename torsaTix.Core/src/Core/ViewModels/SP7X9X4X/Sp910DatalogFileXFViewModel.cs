/*
 * Shows SP-910 datalog records held in the base class's DatalogRecordList and exports them to CSV,
 * either as one string or through a CsvHelper writer. Both exports write a header row of localized
 * column titles, then one row per record in the same eight-column order. StartPage lets the base
 * start run, then sets RecordCount from RawLogCount. Plain field-only classes for a log posting
 * are also defined: PostClass carries a name, a serial number, a list of LogClass entries and an
 * UploadLocation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using MvvmCross.Commands;

using MvvmCross.Navigation;
using MvvmCross.Plugin.File;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Xamarin.Forms.Xaml;
using Xamarin.Forms;

using torsaTix.Model;
using torsaTix.Model.SubFuncCode;
using torsaTix.Modbus;
using torsaTix.Modbus.SubFuncCode;

using torsaTix.Core.Resources;

namespace torsaTix.Core.ViewModels.SP7X9X4X
{
    public class Sp910DatalogFileXFViewModel : SpDatalogFileXFViewModel
    {
        public Sp910DatalogFileXFViewModel(
            ModbusRtuDevice modbusDevice,
            DevicePageParameter param,
            SystemParam system
            ) : base(modbusDevice, param, system)
        {
        }
        public override async Task StartPage()
        {
            await base.StartPage();
            // Set after the base start so it reflects RawLogCount as it stands once the base has
            // run.
            RecordCount = RawLogCount.ToString();
        }

        protected override string GetCsvString()
        {
            // The record list is written to the log before the export is built.
            LogUtil.Info(DatalogRecordList);

            string csvString = "";
            // 行の作成
            // 1行目
            csvString += (Resources.Resources.G_NOIDX + ",");
            csvString += (Resources.Resources.ProbeChartViewModel_ChartxAxisTitle + ",");
            csvString += (Resources.Resources.G_Type + ",");
            csvString += (Resources.Resources.G_Value + ",");
            csvString += (Resources.Resources.G_ProductName + ",");
            csvString += (Resources.Resources.G_MethodName + ",");
            csvString += (Resources.Resources.G_Form + ",");
            csvString += (Resources.Resources.G_Voltage + ",");
            csvString += "\n";

            // レコード行の作成
            foreach (DatalogRecord record in DatalogRecordList)
            {
                // Every field, including the last, is followed by a comma, so each line ends with
                // an empty column; lines end in "\n".
                csvString += (record.No.ToString() + ",");
                csvString += (record.DataTimeString + ",");
                csvString += (record.LogRecordTypeString + ",");
                csvString += (record.ValueString + ",");
                csvString += (record.ProductName + ",");
                csvString += (record.Methodname + ",");
                csvString += (record.Form + ",");
                csvString += (record.Voltage + ",");
                csvString += "\n";
            }
            return csvString;
        }

        protected override void WriteRecordsToCsv(CsvHelper.CsvWriter csv)
        {
            // 行の作成
            // 1行目
            csv.WriteField(Resources.Resources.G_NOIDX);
            csv.WriteField(Resources.Resources.ProbeChartViewModel_ChartxAxisTitle);
            csv.WriteField(Resources.Resources.G_Type);
            csv.WriteField(Resources.Resources.G_Value);
            csv.WriteField(Resources.Resources.G_ProductName);
            csv.WriteField(Resources.Resources.G_MethodName);
            csv.WriteField(Resources.Resources.G_Form);
            csv.WriteField(Resources.Resources.G_Voltage);
            csv.NextRecord();

            // レコード行の作成
            foreach (DatalogRecord record in DatalogRecordList)
            {
                // No is passed to CsvHelper as it is, while the string version calls ToString on
                // it.
                csv.WriteField(record.No);
                csv.WriteField(record.DataTimeString);
                csv.WriteField(record.LogRecordTypeString);
                csv.WriteField(record.ValueString);
                csv.WriteField(record.ProductName);
                csv.WriteField(record.Methodname);
                csv.WriteField(record.Form);
                csv.WriteField(record.Voltage);
                csv.NextRecord();
            }
        }
    }

    /// <summary>
    /// Plain data holder for one log entry: type, value and time, all as strings.
    /// </summary>
    public class LogClass
    {
        public string Type;
        public string Value;
        public string Datetime;
    }

    /* ログ位置情報格納用類 */
    public class UploadLocation
    {
        public double Latitude;
        public double Longitude;
    }

    /* Post用パラメタ格納用類 */
    public class PostClass
    {
        /// <summary>
        /// SN holds the serial number text. Logs and Location have no initializer, so they stay
        /// null until assigned.
        /// </summary>
        public string Name;
        public string SN;
        public List<LogClass> Logs;
        public UploadLocation Location;
    }

}
