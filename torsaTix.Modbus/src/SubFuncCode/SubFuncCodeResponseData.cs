/*
 * Adds a reply's error code and slave address to the payload bytes and decodes that payload into
 * model objects: a CL file, datalog file info, a single 16-bit value or one datalog record.
 * ParseDataLogRecord reads a header (number, Unix time and record type) and copies the payload
 * into the record as 16-bit words. It then branches on the type: measure, calibration and event
 * types hand the words to per-type parsers, while probe-info types read floats and text at fixed
 * byte offsets and end in one formatted value string. Unknown types yield null.
 */
using System;
using System.Text;
using torsaTix.Model;
using torsaTix.Model.Solrario;
using torsaTix.Model.SubFuncCode;

namespace torsaTix.Modbus.SubFuncCode
{
    /// <summary>
    /// Inherits DataBytes, so the parsers below read the payload that SubFuncCodeResponse copied
    /// from byte 4 of the frame onward.
    /// </summary>
    public class SubFuncCodeResponseData : SubFuncCodeRequestData
    {
        public byte ErrorCode { get; set; }
        public byte SlaveAddress { get; set; }

        public ClFile ParseClFile()
        {
            // Any non-zero error code returns null before a byte of the payload is read.
            if (ErrorCode != 0)
                return null;

            // Offsets are one past those SubFuncCodeRequestData writes for a CL file, because
            // DataBytes[0] is the frame's error code byte. The name is at 1–16, P1 at 17, P2 at 21
            // and the factor at 25.
            return new ClFile(Encoding.UTF8.GetString(DataBytes, 1, 16).TrimEnd('\0'), 
                BitConverter.ToSingle(DataBytes,25)) { P1 = BitConverter.ToSingle(DataBytes, 17), P2 = BitConverter.ToSingle(DataBytes, 21) };
        }

        /// <summary>
        /// Reads big-endian from index 0: the 4-byte info reply carries no error-code byte.
        /// </summary>
        public DatalogFileInfo ParseDatalogInfo()
        {
            return new DatalogFileInfo()
            {
                FileNumber = NetworkEndian.ToUInt16(DataBytes, 0),
                NameLength = NetworkEndian.ToUInt16(DataBytes, 2)
            };
        }

        public UInt16 ToUInt16()
        {
            // Reads the first two payload bytes as a big-endian value.
            return NetworkEndian.ToUInt16(DataBytes, 0);
        }

        public DatalogRecord ParseDataLogRecord(bool fluorescein)
        {
            
            // fluorescein is passed only to the record's constructor, and this method does not
            // read it again.
            DatalogRecord record = new DatalogRecord(fluorescein);

            System.UInt16 recordNo = BitConverter.ToUInt16(DataBytes, 0);
            int dataLen = this.DataBytes.Length;

            // Counts whole 16-bit words after the first two bytes. An odd trailing byte is ignored,
            // and the count is capped at record.Data's length.
            dataLen = (int)Math.Floor((dataLen - 2) *1.0  / 2.0);


            if (dataLen > record.Data.Length)
                dataLen = record.Data.Length;

            // Words are read from offset 2, so the word count above excludes the first two bytes.
            for (int i = 0; i < dataLen; i++)
                record.Data[i] = BitConverter.ToUInt16(this.DataBytes, 2 * i + 2);

            // No reuses bytes 2–3, the same bytes that fill record.Data[0].
            record.No = BitConverter.ToUInt16(this.DataBytes, 2);
            // Byte 8 picks the record type, and with it the branch below.
            record.LogRecord = (LogRecordType)this.DataBytes[8];
            record.LogRecordTypeString = record.LogRecord.ToText();
            // A little-endian signed count of seconds since 1970-01-01 sits at offsets 4–7 and is
            // added with no time-zone change, so 86400 gives 70/01/02 00:00:00.
            int sec = BitConverter.ToInt32(DataBytes, 4);
            record.DataTime = new DateTime(1970, 1, 1) + TimeSpan.FromSeconds(sec);
            record.DataTimeString = record.DataTime.ToString("yy/MM/dd HH:mm:ss");

            // These are the defaults for the final formatting. A type that leaves them alone still
            // gets a ValueString of "0" plus the POLYMER unit's text, because 0 never exceeds
            // float.MaxValue and no decimals are asked for.
            var val = 0.0f;
            int deciDigits = 0;
            float upperLimit = float.MaxValue;
            

            var units = UnitType.POLYMER;
            // The measure, calibration and event types below each parse the same record.Data word
            // array with a type-specific parser and take a user text and a factory text from it.
            switch (record.LogRecord)
            {
                // PTSA
                case LogRecordType.PtsaMeasure:
                    record.SP710PtsaMeasure.Parse(record.Data);
                    record.LogContent = record.SP710PtsaMeasure.GetInfo();
                    record.LogFactoryContent = record.SP710PtsaMeasure.GetFactoryInfo();
                    break;
                // Polymer
                case LogRecordType.PolymerMeasure:
                    record.SP380PPPolymerMeasure.Parse(record.Data);
                    record.LogContent = record.SP380PPPolymerMeasure.GetInfo();
                    record.LogFactoryContent = record.SP380PPPolymerMeasure.GetFactoryInfo();
                    break;
                // PTSA/Polymer Calibration
                case LogRecordType.PtsaM2024PolymerCalibration:
                    record.SP380PPPolymerCalib.Parse(record.Data);
                    // Calibration types append to LogContent with += instead of replacing it. ORP
                    // calibration is the one that assigns.
                    record.LogContent += record.SP380PPPolymerCalib.GetCalibInfo();
                    record.LogFactoryContent = record.SP380PPPolymerCalib.GetFactoryCalibInfo();
                    break;
                // COND+TEMP
                case LogRecordType.CondTempMeasure:
                    record.SP710CondTempMeasure.Parse(record.Data);
                    record.LogContent = record.SP710CondTempMeasure.GetInfo();
                    record.LogFactoryContent = record.SP710CondTempMeasure.GetFactoryInfo();
                    break;
                // FLCN
                case LogRecordType.FlcnMeasure:
                    record.SP710FlcnMeasure.Parse(record.Data);
                    record.LogContent = record.SP710FlcnMeasure.GetInfo();
                    record.LogFactoryContent = record.SP710FlcnMeasure.GetFactoryInfo();
                    break;
                // pH/ORP
                case LogRecordType.PhOrpMeasure:
                    record.SP710pHORPMeasure.Parse(record.Data);
                    record.LogContent = record.SP710pHORPMeasure.GetInfo();
                    record.LogFactoryContent = record.SP710pHORPMeasure.GetFactoryInfo();
                    break;
                // Color
                case LogRecordType.ColorMeasure:
                    record.SP710ColorMeasure.Parse(record.Data);
                    record.LogContent = record.SP710ColorMeasure.GetInfo();
                    record.LogFactoryContent = record.SP710ColorMeasure.GetFactoryInfo();
                    break;
                // PTSA Calibration
                case LogRecordType.PtsaM810Calibration:
                    record.SP710PtsaCalib.Parse(record.Data);
                    record.LogContent += record.SP710PtsaCalib.GetCalibInfo();
                    record.LogFactoryContent = record.SP710PtsaCalib.GetFactoryCalibInfo();
                    break;
                // COND Calibration
                case LogRecordType.CondM810Calibration:
                    record.SP710CondCalib.Parse(record.Data);
                    record.LogContent += record.SP710CondCalib.GetCalibInfo();
                    record.LogFactoryContent = record.SP710CondCalib.GetFactoryCalibInfo();
                    break;
                // Fluorescein Calibration
                case LogRecordType.FlcnM810Calibration:
                    record.SP710FlcnCalib.Parse(record.Data);
                    record.LogContent += record.SP710FlcnCalib.GetCalibInfo();
                    record.LogFactoryContent = record.SP710FlcnCalib.GetFactoryCalibInfo();
                    break;
                // pH Calibration
                case LogRecordType.PhM810Calibration:
                    record.SP710pHCalib.Parse(record.Data);
                    record.LogContent += record.SP710pHCalib.GetCalibInfo();
                    record.LogFactoryContent = record.SP710pHCalib.GetFactoryCalibInfo();
                    break;
                // ORP Calibration
                case LogRecordType.OrpCalibration:
                    record.SP710ORPCalib.Parse(record.Data);
                    record.LogContent = record.SP710ORPCalib.GetCalibInfo();
                    record.LogFactoryContent = record.SP710ORPCalib.GetFactoryCalibInfo();
                    break;
                // Color Calibration
                case LogRecordType.ColorM380Calibration:
                    record.SP710ColorCalib.Parse(record.Data);
                    record.LogContent += record.SP710ColorCalib.GetCalibInfo();
                    record.LogFactoryContent = record.SP710ColorCalib.GetFactoryCalibInfo();
                    break;
                // INSTRUMENT RESET
                case LogRecordType.InstrumentReset:
                    record.SP710PowerOn.Parse(record.Data);
                    record.LogContent = record.SP710PowerOn.GetResetInfo();
                    record.LogFactoryContent = record.SP710PowerOn.GetFactoryResetInfo();
                    break;
                // INSTRUMENT POWER OFF
                case LogRecordType.InstrumentPowerOff:
                    record.SP710PowerOff.Parse(record.Data);
                    record.LogContent = record.SP710PowerOff.GetInfo();
                    record.LogFactoryContent = record.SP710PowerOff.GetFactoryInfo();
                    break;
                // PTSA Init Failed
                case LogRecordType.PtsaInitFailed:
                    record.SP710PtsaInitFailed.Parse(record.Data);
                    record.LogContent = record.SP710PtsaInitFailed.GetInfo();
                    record.LogFactoryContent = record.SP710PtsaInitFailed.GetFactoryInfo();
                    break;
                case LogRecordType.PROBEINFORAW:
                    // The product name is two 8-byte fields at 17 and 25, each stripped of
                    // trailing NULs and joined without a separator. The factor at 33, limit at 37,
                    // value at 42 and voltage at 46 are floats, and the voltage is shown with two
                    // decimals.
                    record.ProductName = Encoding.UTF8.GetString(this.DataBytes, 17, 8).TrimEnd('\0') +
                        Encoding.UTF8.GetString(this.DataBytes, 25, 8).TrimEnd('\0');
                    record.ProductFactor = BitConverter.ToSingle(this.DataBytes, 33).ToString();
                    record.Voltage = BitConverter.ToSingle(this.DataBytes, 46).ToString("F2") + " V";
                    val = BitConverter.ToSingle(this.DataBytes, 42);
                    upperLimit = BitConverter.ToSingle(this.DataBytes, 37);
                    deciDigits = 2;
                    break;
                case LogRecordType.PROBEINFORAW1:
                case LogRecordType.PROBEINFORAW2:
                    record.ProductName = Encoding.UTF8.GetString(this.DataBytes, 17, 8).TrimEnd('\0') +
                        Encoding.UTF8.GetString(this.DataBytes, 25, 8).TrimEnd('\0');
                    var factor = BitConverter.ToSingle(this.DataBytes, 33);//单位为NTU／AFU，
                    record.ProductFactor = factor.ToString();
                    upperLimit = BitConverter.ToSingle(DataBytes, 37);//NTU／AFU
                    // The value is scaled by 1000 over the factor, so 0.5 with factor 2 gives 250.
                    // A zero factor makes a positive value infinite, which then prints in the ">
                    // limit" form.
                    val = BitConverter.ToSingle(this.DataBytes, 42) * 1000 / factor;
                    units = UnitType.NTU_AFU;
                    deciDigits = 2;
                    record.Voltage = BitConverter.ToSingle(this.DataBytes, 46).ToString("F2") + " V";
                    break;
                case LogRecordType.PROBEINFOFLUOR:
                    // The method name is 16 bytes at 17, and the factor text lists the three
                    // floats at 33, 37 and 41, so the limit below is the second of them. The value
                    // at 45 keeps the default units and zero decimals.
                    record.Methodname = Encoding.UTF8.GetString(this.DataBytes, 17, 16).TrimEnd('\0');
                    record.ProductFactor = BitConverter.ToSingle(this.DataBytes, 33).ToString() + ", " 
                        + BitConverter.ToSingle(this.DataBytes, 37).ToString() + ", " 
                        + BitConverter.ToSingle(this.DataBytes, 41).ToString();
                    val = BitConverter.ToSingle(this.DataBytes, 45);//ppb
                    // The limit is the float at offset 37, as in the records with the same name
                    // and factor layout, and is multiplied by 1000.
                    upperLimit = BitConverter.ToSingle(this.DataBytes, 37) * 1000;
                    record.Voltage = BitConverter.ToSingle(this.DataBytes, 49).ToString("F2") + " V";
                    break;
                case LogRecordType.PROBEINFOPPM:
                    // Limit at 17, value at 25 and voltage at 29 match the layout of
                    // PROBEINFO2_01, which differs only in giving unitless output with one
                    // decimal.
                    record.Voltage = BitConverter.ToSingle(this.DataBytes, 29).ToString("F2") + " V";
                    deciDigits = 2;
                    units = UnitType.PPM;
                    val = BitConverter.ToSingle(this.DataBytes, 25);
                    upperLimit = BitConverter.ToSingle(this.DataBytes, 17);
                    break;
                case LogRecordType.PROBEINFO2_01:
                    record.Voltage = BitConverter.ToSingle(this.DataBytes, 29).ToString("F2") + " V";
                    units = UnitType.NONE;
                    deciDigits = 1;
                    val = BitConverter.ToSingle(this.DataBytes, 25);
                    upperLimit = BitConverter.ToSingle(this.DataBytes, 17);
                    break;
                case LogRecordType.PROBEINFO0_1:
                    // Layout: 16-byte name at 17, factor 33, limit 37, error byte 41, value 42,
                    // conductivity 46, voltage 60 and temperature 122. DataBytes must therefore be
                    // at least 126 bytes long.
                    record.ProductName = Encoding.UTF8.GetString(this.DataBytes, 17, 16).TrimEnd('\0');
                    record.ProductFactor = BitConverter.ToSingle(this.DataBytes, 33).ToString();
                    record.Conductivity = BitConverter.ToSingle(this.DataBytes, 46).ToString("F2") + " uS";
                    record.Temperature = BitConverter.ToSingle(this.DataBytes, 122).ToString("F1") + " F";
                    record.Voltage = BitConverter.ToSingle(this.DataBytes, 60).ToString("F2") + " V";
                    record.ErrorCode = DataBytes[41];
                    upperLimit= BitConverter.ToSingle(this.DataBytes, 37);
                    val = (BitConverter.ToSingle(this.DataBytes, 42));
                    // Error 0 formats a number. PTSA stays in ppb with one decimal; any other
                    // product becomes value × 1000 / factor in ug/L, so 0.2 with factor 4 gives
                    // 50.00. Codes 1, 2, 4 and 8 set fixed text, and other non-zero codes leave
                    // ValueString unset here.
                    if (record.ErrorCode == 0)
                    {
                        if (record.ProductName == "PTSA")
                        {
                            units = UnitType.PPB;
                            deciDigits = 1;
                        }
                        else
                        {
                            val = (float)(val * 1000.0 / BitConverter.ToSingle(this.DataBytes, 33));
                            units = UnitType.UGL;
                            deciDigits = 2;
                        }
                    }
                    else if (record.ErrorCode == 1)
                        record.ValueString = "UNDER RANGE";
                    else if (record.ErrorCode == 2)
                        record.ValueString = "OVER RANGE";
                    else if (record.ErrorCode == 4)
                        record.ValueString = "TURBIDITY TOO HIGH";
                    else if (record.ErrorCode == 8)
                        record.ValueString = "COLOR TOO HIGH";
                    break;
                case LogRecordType.PROBEINFO0_2:
                    // Only pH at 17 (two decimals) and ORP at 21 (whole mV) are read, so the value
                    // string falls back to the defaults.
                    record.pH = BitConverter.ToSingle(this.DataBytes, 17).ToString("F2");
                    record.ORP = BitConverter.ToSingle(this.DataBytes, 21).ToString("F0")+" mV";
                    break;
                case LogRecordType.PROBEINFO_FLUOR2:
                    // The limit at 17 and value at 25 come before the 16-byte product name at 33
                    // and the factor at 49. A name of exactly "Fluorescein" keeps ppb with one
                    // decimal.
                    upperLimit = BitConverter.ToSingle(this.DataBytes, 17);
                    val = BitConverter.ToSingle(this.DataBytes, 25);//ppb
                    record.ProductName = Encoding.UTF8.GetString(this.DataBytes, 33, 16).TrimEnd('\0');
                    record.ProductFactor = BitConverter.ToSingle(this.DataBytes, 49).ToString();
                    
                    if (record.ProductName == "Fluorescein")
                    {
                        units = UnitType.PPB;
                        deciDigits = 1;
                    }
                    else
                    {
                        // Scaled to ug/L by 1000 divided by the product factor at offset 49.
                        val = (float) (val * 1000.0 / BitConverter.ToSingle(this.DataBytes, 49));
                        units = UnitType.UGL;
                        deciDigits = 2;
                    }
                    break;
                case LogRecordType.PROBEINFO0_2_1:
                    // Reads the same pH and ORP fields as PROBEINFO0_2, plus a limit at 29 and a
                    // value at 37 shown with one decimal and the default units.
                    record.pH = BitConverter.ToSingle(this.DataBytes, 17).ToString("F2");
                    record.ORP = BitConverter.ToSingle(this.DataBytes, 21).ToString("F0") + " mV";
                    upperLimit = BitConverter.ToSingle(DataBytes, 29);
                    val = BitConverter.ToSingle(DataBytes, 37);
                    deciDigits = 1;
                    break;
                case LogRecordType.PROBEINFO0_4:
                {
                    // Error byte at 17 and solution float at 18, then eight 16-bit counts in host
                    // byte order at even offsets 24 through 38: four for 365 and four for 420.
                    record.ErrorCode = DataBytes[17];
                    record.Solution = BitConverter.ToSingle(this.DataBytes, 18);
                    record.F1 = BitConverter.ToSingle(this.DataBytes, 22);

                    record.T365Dark = BitConverter.ToUInt16(this.DataBytes, 24);
                    record.T365d = BitConverter.ToUInt16(this.DataBytes, 26);
                    record.S365Dark = BitConverter.ToUInt16(this.DataBytes, 28);
                    record.S365d = BitConverter.ToUInt16(this.DataBytes, 30);

                    record.T420Dark = BitConverter.ToUInt16(this.DataBytes, 32);
                    record.T420d = BitConverter.ToUInt16(this.DataBytes, 34);
                    record.S420Dark = BitConverter.ToUInt16(this.DataBytes, 36);
                    record.S420d = BitConverter.ToUInt16(this.DataBytes, 38);
                }

                    break;
                case LogRecordType.PROBEINFO0_3:
                {
                    // Error byte at 17 and calibration type at 18. Cond_K and the conductivity
                    // solution are floats at 19 and 23, Solution is a 16-bit value at 27, and F1
                    // is a float at 31.
                    record.ErrorCode = DataBytes[17];
                    record.CalibType = DataBytes[18];
                    record.Cond_K = BitConverter.ToSingle(this.DataBytes, 19);
                    record.ConductivitySolution = BitConverter.ToSingle(this.DataBytes, 23);
                    record.Solution = BitConverter.ToUInt16(this.DataBytes, 27);
                    record.F1 =BitConverter.ToSingle(this.DataBytes, 31);
                }

                    break;
                default:
                   // An unrecognised type returns null and discards the partly filled record.
                   return null;
            }

            // RAW1 and RAW2 results go to Fluorescein instead of ValueString. A value above the
            // limit prints as "> " followed by the limit, so a limit of 100 with two decimals
            // gives "> 100.00" and then the unit text.
            if (record.LogRecord == LogRecordType.PROBEINFORAW1 || record.LogRecord == LogRecordType.PROBEINFORAW2)
            {
                if(val > upperLimit)
                    record.Fluorescein = "> " + upperLimit.ToString("F" + deciDigits.ToString()) + " " + units.ToText();
                else
                    record.Fluorescein = val.ToString("F" + deciDigits.ToString()) + " " + units.ToText();
            }
                
            else if (record.LogRecord == LogRecordType.PROBEINFO0_1 && record.ErrorCode == 0|| record.LogRecord != LogRecordType.PROBEINFO0_1)
            {
                if (val > upperLimit)
                    record.ValueString = "> " + upperLimit.ToString("F" + deciDigits.ToString()) + " " + (units == UnitType.PERCENT ? "%" : units.ToText());
                else
                    record.ValueString = val.ToString("F" + deciDigits.ToString()) + " " + (units == UnitType.PERCENT ? "%" : units.ToText());
            }

            return record;
        }
    }
}
