/*
 * Writes device data read by a factory tab into CSV files in a folder beside the program. Each
 * public save method picks a file name, a head object and optional lists, and hands them to
 * CsvWrite. CsvWrite writes the head as one record and then each list as its own block. WriteRows
 * turns every object into name/value columns through Flatten, which walks public fields and
 * properties by reflection, base classes first. Lists marked with CsvHelper's Ignore are kept out
 * of the head row and passed as separate lists instead, so they get their own header and rows.
 * Save methods create a new timestamped file on each call, while AddOne methods append to one
 * fixed file and write its header only when the file is new.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using ReactiveUI.Legacy;
using torsaTix.Core;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// Base of the factory tabs: a device tab that writes what it reads to CSV files in the "Csv"
    /// folder beside the program. "Save" writes a new file per device and time, "AddOne" appends a
    /// row to one file per kind.
    /// </summary>
    public abstract class ModebusDeviceTabCsvViewModel : ModbusDeviceTabViewModel
    {
        /// <summary>
        /// Computed once from the base directory; the folder itself is created on each write, not
        /// here.
        /// </summary>
        public static string CsvFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Csv");

        protected ModebusDeviceTabCsvViewModel(string header, ModbusRtuDevice device, ProductId id) : base(header, device, id) { }

        /// <summary>Writes head as one record (with its header when the file is new), then each list
        /// as its own header and rows. Nested records and arrays are spread over columns
        /// ("Para.Rg[0]"). False when the file can't be written.</summary>
        protected bool CsvWrite(string file, bool append, object head, params IEnumerable[] lists)
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists, so it can run on
                // every write.
                Directory.CreateDirectory(CsvFolder);
                string path = Path.Combine(CsvFolder, file);
                // The header is left out only when appending to a file that already exists. The
                // first AddOne call on a new file gets a header and later calls do not; Save calls
                // always get one.
                bool header = !(append && File.Exists(path));
                using (var writer = new StreamWriter(path, append))
                using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
                {
                    // The head is wrapped in a one-element array so it is written as exactly one
                    // row.
                    WriteRows(csv, new[] { head }, header);
                    foreach (var list in lists)
                    {
                        if (list == null) continue;
                        // Ends an empty record, leaving a blank line between the previous block
                        // and this list's header.
                        csv.NextRecord();
                        WriteRows(csv, list, true);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The exception only goes to the console; the caller sees just false.
                Console.WriteLine(ex);
                return false;
            }
        }

        static void WriteRows(CsvWriter csv, IEnumerable rows, bool header)
        {
            foreach (var row in rows)
            {
                var cols = new List<KeyValuePair<string, object>>();
                Flatten("", row, cols, 0);
                // The header comes from the first row's column names and is then switched off for
                // the remaining rows.
                if (header) { foreach (var c in cols) csv.WriteField(c.Key); csv.NextRecord(); header = false; }
                foreach (var c in cols) csv.WriteField(c.Value);
                csv.NextRecord();
            }
        }

        static void Flatten(string name, object v, List<KeyValuePair<string, object>> cols, int depth)
        {
            // Fixed-size char buffers become one text column without trailing NULs, e.g.
            // {'A','B','\0'} gives "AB".
            if (v is char[] chars) v = new string(chars).TrimEnd('\0');
            var t = v?.GetType();
            // Leaf values, and anything nested deeper than 3 levels, become a single column under
            // the current name. Strings are caught here before the IEnumerable branch, so they are
            // not split into characters.
            if (v == null || v is string || t.IsPrimitive || t.IsEnum || v is decimal || depth > 3) { cols.Add(new KeyValuePair<string, object>(name, v)); return; }
            // Items get indexed names: a two-item "Para.Rg" gives "Para.Rg[0]" and "Para.Rg[1]". A
            // multidimensional array enumerates in row-major order as one flat run of indices.
            if (v is IEnumerable e) { int i = 0; foreach (var x in e) Flatten(name + "[" + i++ + "]", x, cols, depth + 1); return; }
            // The top-level row has an empty name, so its own members carry no prefix.
            string pre = name == "" ? "" : name + ".";
            var types = new List<Type>();
            // Insert(0) orders the chain base-first, so inherited columns such as PN, SN, MAC and
            // time come before the subclass's own.
            for (var b = t; b != null && b != typeof(object); b = b.BaseType) types.Insert(0, b);
            // DeclaredOnly keeps each member from being listed again for every derived type in the
            // chain.
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            foreach (var ty in types)
            {
                // Within each type, fields come before properties.
                foreach (var f in ty.GetFields(flags))
                    if (!f.IsDefined(typeof(IgnoreAttribute), true)) Flatten(pre + f.Name, f.GetValue(v), cols, depth + 1);
                // Indexers are skipped because GetValue would need index arguments; write-only
                // properties are skipped too.
                foreach (var p in ty.GetProperties(flags))
                    if (p.CanRead && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(IgnoreAttribute), true)) Flatten(pre + p.Name, p.GetValue(v), cols, depth + 1);
            }
        }

        /// <summary>
        /// Kind, serial number and local time to the second. Two saves of the same kind and SN in
        /// one second get the same name, and the second save overwrites the first.
        /// </summary>
        static string Name(string kind, string sn) => $"{kind}_{sn}_{DateTime.Now:yyyyMMddHHmmss}.csv";

        public bool CsvLevelSensorParaSave(CsvLevelSensorPara p) => CsvWrite(Name("LevelSensorPara", p.SN), false, p);
        public bool CsvLSP100ParaSave(CsvLSP100Para p) => CsvWrite(Name("LSP100Para", p.SN), false, p);
        /// <summary>
        /// LogList is marked Ignore on the head type, so it is written only here, as its own block
        /// after the head row.
        /// </summary>
        public bool CsvLSP100DatalogSave(LSP100Datalogs p) => CsvWrite(Name("LSP100Datalog", p.SN), false, p, p.LogList);
        public bool CsvMaBle2ParaSave(CsvMABLE2Para p) => CsvWrite(Name("MaBle2Para", p.SN), false, p);
        public bool CsvSP200ParaSave(CsvSP200Para p) => CsvWrite(Name("SP200Para", p.SN), false, p, p.LedInfo, p.MethodList);
        public bool CsvSP210ParaSave(CsvSP210Para p) => CsvWrite(Name("SP210Para", p.SN), false, p);
        public bool CsvSP308DataSave(CsvSP308Data p) => CsvWrite(Name("SP308Data", p.SN), false, p, p.DataList);
        public bool ExcelSP910ParaSave(CsvSP910Para p) => CsvWrite(Name("SP910Para", p.SN), false, p, p.Color1, p.Color2);
        public bool ExcelSP8xxSP9xx16mmTestDataSave(CsvSP8xxSP9xx16mmData p) => CsvWrite(Name("16mmTest", p.SN), false, p);
        /// <summary>
        /// AddOne methods append one row per call to a fixed file shared by every device.
        /// </summary>
        public bool CsvTemperatureCalAddOne(CsvTemperatureCal p) => CsvWrite("TemperatureCal.csv", true, p);
        public bool CsvpHORPCalAddOne(CsvpHorpCalibPara p) => CsvWrite("pHOrpCal.csv", true, p);
        /// <summary>One row per sample, the first DataNum slots of the arrays.</summary>
        public bool CsvpHOrpTestDataSave(CsvpHModelMeasureData p) => CsvWrite(Name("pHOrpTestData", p.SN), false, p,
            Enumerable.Range(0, p.DataNum).Select(i => new { pHValue = p.pHValue[i], pHVoltage = p.pHVoltage[i], OrpValue = p.OrpValue[i],
                OrpVoltage = p.OrpVoltage[i], Temp100Res = p.Temp100Res[i], TempC = p.TempC[i] }));
    }

    /// <summary>
    /// Because Flatten walks base types first, these four columns lead every file.
    /// </summary>
    public class CsvDeviceHead
    {
        public uint PN;
        public string SN;
        public string MAC;
        public string time;
    }

    public class CsvSysHead : CsvDeviceHead
    {
        public string SysDeviceName;
        public string SysHardVersion;
        public string SysSoftVersion;
    }

    public class CsvSysPowerHead : CsvSysHead
    {
        public ushort PowerOffTime;
        public ushort ScreenOffTime;
    }

    public class CsvLevelSensorPara : CsvSysPowerHead
    {
        public LevelSensorParameters Para;
        public CommParameters comm;
    }

    public class CsvLSP100Para : CsvSysPowerHead
    {
        public PressLevelSensorParameters Para;
    }

    public class LSP100Datalogs : CsvSysPowerHead
    {
        /// <summary>
        /// Ignore keeps the list out of the head row, so it is written only as the separate list
        /// passed to CsvWrite.
        /// </summary>
        [Ignore] public ReactiveList<LSP100MeasureDataLog> LogList;
    }

    public class CsvMABLE2Para : CsvSysHead
    {
        public MaBle2Para Para;
    }

    public class CsvSP200Para : CsvSysPowerHead
    {
        [Ignore] public ReactiveList<SP200ColorLed> LedInfo;
        public SP200ColorPara ColorPara;
        [Ignore] public ReactiveList<SP200ColorMethodList> MethodList;
    }

    public class CsvSP210Para : CsvSysHead
    {
        public SP210ColorPara Para;
        public SP700TemperatureParameter Temp;
    }

    public class CsvTemperatureCal : CsvDeviceHead
    {
        public float R0;
        public float R1;
        public float Rtda;
    }

    public class CsvSP308Data : CsvSysPowerHead
    {
        [Ignore] public List<SP308Data> DataList;
    }

    public class CsvSP910Para : CsvSysPowerHead
    {
        public string SysIsBrarelia;
        /// <summary>
        /// These start as new instances so their columns appear even when nothing has been read
        /// into them. A null member would give one empty column instead.
        /// </summary>
        public SP910PtsaParameter Ptsa = new SP910PtsaParameter();
        public SP910FluoresceinParameter1 Flcn1 = new SP910FluoresceinParameter1();
        public SP910FluoresceinParameter2 Flcn2 = new SP910FluoresceinParameter2();
        public SP910TurbidityParameter Turb = new SP910TurbidityParameter();
        public SP910MinMax[] ColorLedAutoCurrent;
        public ushort[] ColorLedCurrent;
        public byte[] ColorLedToPdMap;
        public int Color1Num;
        [Ignore] public SP910Method[] Color1;
        public int Color2Num;
        [Ignore] public SP910Method_2LED[] Color2;
    }

    public class CsvSP8xxSP9xx16mmData : CsvDeviceHead
    {
        public ushort[] ColorLedCurrent = new ushort[6];
        /// <summary>
        /// Flattened row-major as LedAD[0] to LedAD[41], so its 7×6 = 42 values take 42 columns.
        /// </summary>
        public ushort[,] LedAD = new ushort[7, 6];
        public double[] AVER = new double[6];
        public double[] STD = new double[6];
        public double[] RSD = new double[6];
    }

    public class CsvpHModelMeasureData : CsvSysHead
    {
        /// <summary>
        /// Each of these arrays needs at least DataNum entries, because the test-data save reads
        /// index 0 to DataNum-1 from all six.
        /// </summary>
        [Ignore] public float[] pHValue;
        [Ignore] public float[] pHVoltage;
        [Ignore] public float[] OrpValue;
        [Ignore] public float[] OrpVoltage;
        [Ignore] public float[] Temp100Res;
        [Ignore] public float[] TempC;
        public int DataNum;
    }

    /// <summary>pH/ORP calibration gathered over several factory commands.</summary>
    public class pHorpCalibPara
    {
        public uint PN;
        public string SN;
        public float pH4Voltage;
        public float pH7Voltage;
        public float pH10Voltage;
        public float pHAcidSlope;
        public float pHAcidIntercept;
        public float pHBaseSlope;
        public float pHBaseIntercept;
        public float pH918Value;
        public float OrpSolution;
        public float OrpValue;
        public float OrpSlope;
    }

    public class CsvpHorpCalibPara
    {
        public string MAC;
        public string time;
        /// <summary>
        /// Nested fields give columns such as "para.PN" and "para.pH7Voltage" after MAC and time.
        /// </summary>
        public pHorpCalibPara para;
    }
}
