/*
 * Decodes analyzer log entries that arrive as at least 32 Modbus registers, with one class per
 * record type. Each Parse takes register 0 as Index and registers 1–2 as the 32-bit Time. It then
 * turns the registers from 3 onward into a byte array read at offsets 0 to 57. In that array, byte
 * 0 is a type code, bytes 1–8 are four little-endian 16-bit ids, bytes 9–55 are a type-specific
 * body and bytes 56–57 are the CRC. Every class except LogItem rejects a type code other than its
 * own Type constant. All of them finish by comparing the stored CRC with one computed over
 * registers 0 through 30. Several classes then turn the parsed values into display text.
 */
using System;

namespace torsaTix.Model
{
    /// <summary>
    /// Generic entry that keeps the 47 body bytes raw in Item and stores the type byte without
    /// checking it, so it accepts any record type.
    /// </summary>
    public class LogItem
    {
        public ushort Index;
        public uint Time;
        public byte Type;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;
        public byte[] Item = new byte[47];
        public ushort Crc16;

        public bool Parse(ushort[] response)
        {
            // Fewer than 32 registers returns false before any field changes; extra registers are
            // ignored.
            if (response.Length < 32)
                return false;
            Index = response[0];
            // Registers 2 and 1 are passed to GetUInt32 in that order, so register 2 supplies the
            // high-order half of Time.
            Time = Modbus.Utility.ModbusUtility.GetUInt32(response[2],response[1]);
            // Every byte offset used below indexes this array; its bytes 56 and 57 fall in
            // register 31, the last register the length check requires.
            var bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 3, 29);
            Type = bytes[0];
            // Each id is little-endian because the higher offset is multiplied by 0x100: bytes 34
            // 12 give 0x1234.
            CustomId = (ushort)(bytes[2] * 0x100 + bytes[1]);
            FacilityId= (ushort)(bytes[4] * 0x100 + bytes[3]);
            SystemId = (ushort)(bytes[6] * 0x100 + bytes[5]);
            SampleId = (ushort)(bytes[8] * 0x100 + bytes[7]);
            for (int i = 0; i < Item.Length; i++)
                Item[i] = bytes[i + 9];
            Crc16 = (ushort)(bytes[57] * 0x100 + bytes[56]);
            // The checksum covers registers 0 through 30, which are Index, Time and every payload
            // register before the one holding Crc16. Its first byte is compared with the low byte
            // of Crc16 and its second with the high byte.
            var crc16 = Modbus.Utility.ModbusUtility.CalculateCrc(Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 0, 31));
            // On a mismatch the fields filled above keep the rejected record's values, so callers
            // must act on the returned bool rather than on the fields.
            if (crc16[0] != (Crc16 & 0xFF) || crc16[1] != ((Crc16 >> 8) & 0xFF))
                return false;
            return true;
        }
    }

    /// <summary>
    /// Record with type 0x11. Its body holds a 16-character Name, Factor, MaxRange, a one-byte
    /// error bit set, the measured Value and a Voltage.
    /// </summary>
    public class LogPtsa
    {
        public ushort Index;
        public uint Time;
        public const byte Type = 0x11;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;
        public char[] Name = new char[16];
        public float Factor;
        public float MaxRange;
        public byte[] Rsv = new byte[14];
        public byte ErrorCode;
        public float Value;
        public float Voltage;
        public ushort Crc16;

        /// <summary>
        /// Bit flags combined in ErrorCode; GetErrorMessage reports each set bit.
        /// </summary>
        public const byte ErrorColor = 0x01;
        public const byte ErrorTurbidity = 0x02;
        public const byte ErrorOver = 0x04;
        public const byte ErrorUnder = 0x08;

        public bool Parse(ushort[] response)
        {
            if (response.Length < 32)
                return false;
            Index = response[0];
            Time = Modbus.Utility.ModbusUtility.GetUInt32(response[2], response[1]);
            var bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 3, 29);
            // A different type code returns false with Index and Time already overwritten and
            // every other field left as before.
            if (Type != bytes[0])
                return false;
            CustomId = (ushort)(bytes[2] * 0x100 + bytes[1]);
            FacilityId = (ushort)(bytes[4] * 0x100 + bytes[3]);
            SystemId = (ushort)(bytes[6] * 0x100 + bytes[5]);
            SampleId = (ushort)(bytes[8] * 0x100 + bytes[7]);
            // Each byte becomes one char directly. Trailing zero bytes stay in the array and are
            // trimmed only when the name is displayed.
            for (int i = 0; i < Name.Length; i++)
                Name[i] = (char)bytes[i + 9];
            // Factor occupies bytes 25–28, right after the name at 9–24. ErrorCode is a single
            // byte at 33, so Value starts at 34 and Voltage at 38.
            Factor = BitConverter.ToSingle(bytes,25);
            MaxRange = BitConverter.ToSingle(bytes, 29);
            ErrorCode = bytes[33];
            Value = BitConverter.ToSingle(bytes, 34);
            Voltage = BitConverter.ToSingle(bytes, 38);
            for (int i = 0; i < Rsv.Length; i++)
                Rsv[i] = bytes[i + 42];
            Crc16 = (ushort)(bytes[57] * 0x100 + bytes[56]);
            var crc16 = Modbus.Utility.ModbusUtility.CalculateCrc(Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (crc16[0] != (Crc16 & 0xFF) || crc16[1] != ((Crc16>>8) & 0xFF))
                return false;
            return true;
        }

        /// <summary>
        /// Appends one phrase for each set bit in the fixed order color, turbidity, over, under,
        /// joined by commas, and adds '!' only if anything was added. Error 0x05 gives 'Color too
        /// high,Over range!', 0 gives an empty string, and bits above 0x08 are ignored.
        /// </summary>
        public string GetErrorMessage(byte error)
        {
            string message = "";
            if ((error & ErrorColor) != 0)
            {
                if (message.Length > 0)
                    message += ",";
                message += "Color too high";
            }
            if ((error & ErrorTurbidity) != 0)
            {
                if (message.Length > 0)
                    message += ",";
                message += "Turbidity too high";
            }
            if ((error & ErrorOver) != 0)
            {
                if (message.Length > 0)
                    message += ",";
                message += "Over range";
            }
            if ((error & ErrorUnder) != 0)
            {
                if (message.Length > 0)
                    message += ",";
                message += "Under range";
            }
            if (message.Length > 0)
                message += "!";
            return message;
        }

        /// <summary>
        /// Formats the ErrorCode stored by the last Parse.
        /// </summary>
        public string GetErrorMessage()
        {
            return GetErrorMessage(ErrorCode);
        }

        /// <summary>
        /// Picks unit and scaling by the trimmed name. 'PTSA' shows Value unscaled in ppb, and any
        /// other name shows Value * 1000 / Factor in ppm. When Value exceeds MaxRange, MaxRange is
        /// shown instead with a '&gt;' prefix and converted the same way.
        /// </summary>
        public string GetDisplayValue()
        {
            var str = "";
            var name = new string(Name).TrimEnd('\0');
            if (name == "PTSA")
            {
                if (Value <= MaxRange)
                {
                    var v = Value;
                    str = name + ": " + v.ToString() + "ppb";
                }
                else
                {
                    var v = MaxRange;
                    str = name + ": >" + v.ToString() + "ppb";
                }
            }
            else
            {
                if (Value <= MaxRange)
                {
                    // For Value 2.5 and Factor 50 this is 2.5 * 1000 / 50 = 50, shown as 'name:
                    // 50ppm'. A Factor of 0 gives Infinity or NaN rather than an exception.
                    // ToString uses the current culture, so the decimal separator can vary.
                    var v = Value * 1000 / Factor;
                    str = name + ": " + v.ToString() + "ppm";
                }
                else
                {
                    var v = MaxRange * 1000 / Factor;
                    str = name + ": >" + v.ToString() + "ppm";
                }
            }

            return str;
        }
    }

    /// <summary>
    /// Type 0x51 variant of the PTSA record. Its 16 name bytes are split into an 8-character Head
    /// and an 8-character Name, and the float at 25 is stored in f and used where LogPtsa uses
    /// Factor.
    /// </summary>
    public class LogPtsaCTOld
    {
        public ushort Index;
        public uint Time;
        public const byte Type = 0x51;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;
        public char[] Head = new char[8];
        public char[] Name = new char[8];
        public float f;
        public float MaxRange;
        public byte[] Rsv = new byte[14];
        public byte ErrorCode;
        public float Value;
        public float Voltage;
        public ushort Crc16;

        public const byte ErrorColor = 0x01;
        public const byte ErrorTurbidity = 0x02;
        public const byte ErrorOver = 0x04;
        public const byte ErrorUnder = 0x08;

        public bool Parse(ushort[] response)
        {
            if (response.Length < 32)
                return false;
            Index = response[0];
            Time = Modbus.Utility.ModbusUtility.GetUInt32(response[2], response[1]);
            var bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 3, 29);
            if (Type != bytes[0])
                return false;
            CustomId = (ushort)(bytes[2] * 0x100 + bytes[1]);
            FacilityId = (ushort)(bytes[4] * 0x100 + bytes[3]);
            SystemId = (ushort)(bytes[6] * 0x100 + bytes[5]);
            SampleId = (ushort)(bytes[8] * 0x100 + bytes[7]);
            // Head takes bytes 9–16 and Name takes 17–24, the same 16 bytes LogPtsa reads as one
            // name.
            for (int i = 0; i < Head.Length; i++)
                Head[i] = (char)bytes[i + 9];
            for (int i = 0; i < Name.Length; i++)
                Name[i] = (char)bytes[i + 17];
            f = BitConverter.ToSingle(bytes, 25);
            MaxRange = BitConverter.ToSingle(bytes, 29);
            ErrorCode = bytes[33];
            Value = BitConverter.ToSingle(bytes, 34);
            Voltage = BitConverter.ToSingle(bytes, 38);
            for (int i = 0; i < Rsv.Length; i++)
                Rsv[i] = bytes[i + 42];
            Crc16 = (ushort)(bytes[57] * 0x100 + bytes[56]);
            var crc16 = Modbus.Utility.ModbusUtility.CalculateCrc(Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (crc16[0] != (Crc16 & 0xFF) || crc16[1] != ((Crc16 >> 8) & 0xFF))
                return false;
            return true;
        }

        /// <summary>
        /// Uses the same bit-to-phrase mapping and ordering as LogPtsa.GetErrorMessage.
        /// </summary>
        public string GetErrorMessage(byte error)
        {
            string message = "";
            if ((error & ErrorColor) != 0)
            {
                if (message.Length > 0)
                    message += ",";
                message += "Color too high";
            }
            if ((error & ErrorTurbidity) != 0)
            {
                if (message.Length > 0)
                    message += ",";
                message += "Turbidity too high";
            }
            if ((error & ErrorOver) != 0)
            {
                if (message.Length > 0)
                    message += ",";
                message += "Over range";
            }
            if ((error & ErrorUnder) != 0)
            {
                if (message.Length > 0)
                    message += ",";
                message += "Under range";
            }
            if (message.Length > 0)
                message += "!";
            return message;
        }

        public string GetErrorMessage()
        {
            return GetErrorMessage(ErrorCode);
        }

        /// <summary>
        /// Head and Name are trimmed separately and joined without a separator. Only Head 'CL' with
        /// Name '01' selects the unscaled ppb form; every other pair is divided by f and shown in
        /// ppm.
        /// </summary>
        public string GetDisplayValue()
        {
            var str = "";
            var head = new string(Head).TrimEnd('\0');
            var name = new string(Name).TrimEnd('\0');
            if (head == "CL" && name == "01")
            {
                if (Value <= MaxRange)
                {
                    var v = Value;
                    str = head + name + ": " + v.ToString() + "ppb";
                }
                else
                {
                    var v = MaxRange;
                    str = head + name + ": >" + v.ToString() + "ppb";
                }
            }
            else
            {
                if (Value <= MaxRange)
                {
                    var v = Value * 1000 / f;
                    str = head + name + ": " + v.ToString() + "ppm";
                }
                else
                {
                    var v = MaxRange * 1000 / f;
                    str = head + name + ": >" + v.ToString() + "ppm";
                }
            }

            return str;
        }
    }

    /// <summary>
    /// Type 0x81 record with the LogPtsa byte layout, storing the float at 25 in f.
    /// </summary>
    public class LogPtsaCT
    {
        public ushort Index;
        public uint Time;
        public const byte Type = 0x81;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;
        public char[] Name = new char[16];
        public float f;
        public float MaxRange;
        public byte[] Rsv = new byte[14];
        public byte ErrorCode;
        public float Value;
        public float Voltage;
        public ushort Crc16;

        public const byte ErrorColor = 0x01;
        public const byte ErrorTurbidity = 0x02;
        public const byte ErrorOver = 0x04;
        public const byte ErrorUnder = 0x08;

        public bool Parse(ushort[] response)
        {
            if (response.Length < 32)
                return false;
            Index = response[0];
            Time = Modbus.Utility.ModbusUtility.GetUInt32(response[2], response[1]);
            var bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 3, 29);
            if (Type != bytes[0])
                return false;
            CustomId = (ushort)(bytes[2] * 0x100 + bytes[1]);
            FacilityId = (ushort)(bytes[4] * 0x100 + bytes[3]);
            SystemId = (ushort)(bytes[6] * 0x100 + bytes[5]);
            SampleId = (ushort)(bytes[8] * 0x100 + bytes[7]);
            for (int i = 0; i < Name.Length; i++)
                Name[i] = (char)bytes[i + 9];
            f = BitConverter.ToSingle(bytes, 25);
            MaxRange = BitConverter.ToSingle(bytes, 29);
            ErrorCode = bytes[33];
            Value = BitConverter.ToSingle(bytes, 34);
            Voltage = BitConverter.ToSingle(bytes, 38);
            for (int i = 0; i < Rsv.Length; i++)
                Rsv[i] = bytes[i + 42];
            Crc16 = (ushort)(bytes[57] * 0x100 + bytes[56]);
            var crc16 = Modbus.Utility.ModbusUtility.CalculateCrc(Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (crc16[0] != (Crc16 & 0xFF) || crc16[1] != ((Crc16 >> 8) & 0xFF))
                return false;
            return true;
        }

        public string GetErrorMessage(byte error)
        {
            string message = "";
            if ((error & ErrorColor) != 0)
            {
                if (message.Length > 0)
                    message += ",";
                message += "Color too high";
            }
            if ((error & ErrorTurbidity) != 0)
            {
                if (message.Length > 0)
                    message += ",";
                message += "Turbidity too high";
            }
            if ((error & ErrorOver) != 0)
            {
                if (message.Length > 0)
                    message += ",";
                message += "Over range";
            }
            if ((error & ErrorUnder) != 0)
            {
                if (message.Length > 0)
                    message += ",";
                message += "Under range";
            }
            if (message.Length > 0)
                message += "!";
            return message;
        }

        public string GetErrorMessage()
        {
            return GetErrorMessage(ErrorCode);
        }

        /// <summary>
        /// The ppb case is chosen by the whole trimmed name 'CL01', which equals the Head plus Name
        /// text that LogPtsaCTOld builds for its ppb case.
        /// </summary>
        public string GetDisplayValue()
        {
            string str = "";
            var name = new string(Name).TrimEnd('\0');
            if (name == "CL01")
            {
                if (Value <= MaxRange)
                {
                    var v = Value;
                    str = name + ": " + v.ToString() + "ppb";
                }
                else
                {
                    var v = MaxRange;
                    str = name + ": >" + v.ToString() + "ppb";
                }
            }
            else
            {
                if (Value <= MaxRange)
                {
                    var v = Value * 1000 / f;
                    str = name + ": " + v.ToString() + "ppm";
                }
                else
                {
                    var v = MaxRange * 1000 / f;
                    str = name + ": >" + v.ToString() + "ppm";
                }
            }

            return str;
        }
    }

    /// <summary>
    /// Type 0x21 record with its own body order: MaxRange at 9, a 32-bit ErrorCode at 13, Value at
    /// 17 and Voltage at 21. These are followed by the 16-character Name at 25–40, Factor at 41 and
    /// 11 reserved bytes at 45–55.
    /// </summary>
    public class LogFluorescein
    {
        public ushort Index;
        public uint Time;
        public const byte Type = 0x21;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;
        public float MaxRange;
        public int ErrorCode;
        public float Value;
        public float Voltage;
        public char[] Name = new char[16];
        public float Factor;
        public byte[] Rsv = new byte[11];
        public ushort Crc16;

        public bool Parse(ushort[] response)
        {
            if (response.Length < 32)
                return false;
            Index = response[0];
            Time = Modbus.Utility.ModbusUtility.GetUInt32(response[2], response[1]);
            var bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 3, 29);
            if (Type != bytes[0])
                return false;
            CustomId = (ushort)(bytes[2] * 0x100 + bytes[1]);
            FacilityId = (ushort)(bytes[4] * 0x100 + bytes[3]);
            SystemId = (ushort)(bytes[6] * 0x100 + bytes[5]);
            SampleId = (ushort)(bytes[8] * 0x100 + bytes[7]);
            MaxRange = BitConverter.ToSingle(bytes, 9);
            // ErrorCode is a four-byte int read in host byte order, unlike the one-byte codes of
            // the PTSA records.
            ErrorCode = BitConverter.ToInt32(bytes, 13);
            Value = BitConverter.ToSingle(bytes, 17);
            Voltage = BitConverter.ToSingle(bytes, 21);
            for (int i = 0; i < Name.Length; i++)
                Name[i] = (char)bytes[i + 25];
            Factor = BitConverter.ToSingle(bytes, 41);

            for (int i = 0; i < Rsv.Length; i++)
                Rsv[i] = bytes[i + 45];
            Crc16 = (ushort)(bytes[57] * 0x100 + bytes[56]);
            var crc16 = Modbus.Utility.ModbusUtility.CalculateCrc(Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (crc16[0] != (Crc16 & 0xFF) || crc16[1] != ((Crc16 >> 8) & 0xFF))
                return false;
            return true;
        }

        /// <summary>
        /// Reports only whether any error is set: nonzero gives 'Error!' and zero gives an empty
        /// string. Individual bits are not decoded.
        /// </summary>
        public string GetErrorMessage(int error)
        {
            string message = "";
            if (error != 0)
                message = "Error!";
            return message;
        }

        public string GetErrorMessage()
        {
            return GetErrorMessage(ErrorCode);
        }
    }

    /// <summary>
    /// Type 0x31 record carrying a 16-bit Id, an 8-character Name, a 6-character Form with
    /// FormFactor, a unit code turned into text during parsing, and a DecNum byte kept as read.
    /// </summary>
    public class LogColorimetry
    {
        public ushort Index;
        public uint Time;
        public const byte Type = 0x31;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;
        public ushort Id;
        public char[] Name = new char[8];
        public float MaxRange;
        public char[] Form = new char[6];
        public float FormFactor;
        public byte UnitId;
        public string Unit;
        public float Value;
        public byte DecNum;
        public float Voltage;
        public byte[] Rsv = new byte[13];
        public ushort Crc16;

        public bool Parse(ushort[] response)
        {
            if (response.Length < 32)
                return false;
            Index = response[0];
            Time = Modbus.Utility.ModbusUtility.GetUInt32(response[2], response[1]);
            var bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 3, 29);
            if (Type != bytes[0])
                return false;
            CustomId = (ushort)(bytes[2] * 0x100 + bytes[1]);
            FacilityId = (ushort)(bytes[4] * 0x100 + bytes[3]);
            SystemId = (ushort)(bytes[6] * 0x100 + bytes[5]);
            SampleId = (ushort)(bytes[8] * 0x100 + bytes[7]);
            // Id is little-endian in bytes 9–10, which moves Name to 11–18 and MaxRange to 19–22.
            Id = (ushort)(bytes[10] * 0x100 + bytes[9]);
            for (int i = 0; i < Name.Length; i++)
                Name[i] = (char)bytes[i + 11];
            MaxRange = BitConverter.ToSingle(bytes, 19);
            for (int i = 0; i < Form.Length; i++)
                Form[i] = (char)bytes[i + 23];
            FormFactor = BitConverter.ToSingle(bytes, 29);
            UnitId = bytes[33];
            // Unit is resolved here so it is available as text after Parse; an unknown code leaves
            // it empty.
            Unit = GetUnit(UnitId);
            Value = BitConverter.ToSingle(bytes, 34);
            DecNum = bytes[38];
            // DecNum takes the single byte at 38, so Voltage starts at the odd offset 39 and Rsv
            // runs from 43 to 55.
            Voltage = BitConverter.ToSingle(bytes, 39);
            for (int i = 0; i < Rsv.Length; i++)
                Rsv[i] = bytes[i + 43];
            Crc16 = (ushort)(bytes[57] * 0x100 + bytes[56]);
            var crc16 = Modbus.Utility.ModbusUtility.CalculateCrc(Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (crc16[0] != (Crc16 & 0xFF) || crc16[1] != ((Crc16 >> 8) & 0xFF))
                return false;
            return true;
        }

        /// <summary>
        /// Maps 0 to ppm, 1 to mg/L, 2 to ppb and 4 to ug/L; 3 and every other code give an empty
        /// string. Inside this method the parameter Id hides the Id field.
        /// </summary>
        public string GetUnit(byte Id)
        {
            switch (Id)
            {
                case 0:
                    return "ppm";
                case 1:
                    return "mg/L";
                case 2:
                    return "ppb";
                case 4:
                    return "ug/L";
                default:
                    return "";
            }
        }
    }

    /// <summary>
    /// Type 0x61 record with Head at 9–16 and Name at 17–24. MaxRange, p1, p2, Value and Voltage
    /// follow as consecutive floats from byte 25, then 11 reserved bytes at 45–55.
    /// </summary>
    public class LogColorimetryCTOld
    {
        public ushort Index;
        public uint Time;
        public const byte Type = 0x61;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;
        public char[] Head=new char[8];
        public char[] Name=new char[8];
        public float MaxRange;
        public float p1;
        public float p2;
        public float Value;
        public float Voltage;
        public byte[] Rsv = new byte[11];
        public ushort Crc16;

        public bool Parse(ushort[] response)
        {
            if (response.Length < 32)
                return false;
            Index = response[0];
            Time = Modbus.Utility.ModbusUtility.GetUInt32(response[2],response[1]);
            var bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 3, 29);
            if (Type != bytes[0])
                return false;
            CustomId = (ushort)(bytes[2] * 0x100 + bytes[1]);
            FacilityId = (ushort)(bytes[4] * 0x100 + bytes[3]);
            SystemId = (ushort)(bytes[6] * 0x100 + bytes[5]);
            SampleId = (ushort)(bytes[8] * 0x100 + bytes[7]);
            for (int i = 0; i < Head.Length; i++)
                Head[i] = (char)bytes[i + 9];
            for (int i = 0; i < Name.Length; i++)
                Name[i] = (char)bytes[i + 17];
            MaxRange = BitConverter.ToSingle(bytes,25);
            p1 = BitConverter.ToSingle(bytes, 29);
            p2 = BitConverter.ToSingle(bytes, 33);
            Value = BitConverter.ToSingle(bytes, 37);
            Voltage = BitConverter.ToSingle(bytes, 41);
            for (int i = 0; i < Rsv.Length; i++)
                Rsv[i] = bytes[i + 45];
            Crc16 = (ushort)(bytes[57] * 0x100 + bytes[56]);
            var crc16 = Modbus.Utility.ModbusUtility.CalculateCrc(Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (crc16[0] != (Crc16 & 0xFF) || crc16[1] != ((Crc16 >> 8) & 0xFF))
                return false;
            return true;
        }

        /// <summary>
        /// Always labels Value as ppm without scaling. It appends '(Over range)' after the unit
        /// only when Value is strictly greater than MaxRange. Head 'CL', Name '02' and Value 1.5
        /// give 'CL02: 1.5ppm'.
        /// </summary>
        public string GetDisplayValue()
        {
            string str = "";
            var head = new string(Head).TrimEnd('\0');
            var name = new string(Name).TrimEnd('\0');
            str = head + name + ": " + Value.ToString() + "ppm";
            if (Value > MaxRange)
                str += "(Over range)";
            return str;
        }
    }

    /// <summary>
    /// Type 0x91 record with the same float layout as the 0x61 record but a single 16-character
    /// Name at 9–24.
    /// </summary>
    public class LogColorimetryCT
    {
        public ushort Index;
        public uint Time;
        public const byte Type = 0x91;
        public ushort CustomId;
        public ushort FacilityId;
        public ushort SystemId;
        public ushort SampleId;
        public char[] Name = new char[16];
        public float MaxRange;
        public float p1;
        public float p2;
        public float Value;
        public float Voltage;
        public byte[] Rsv=new byte[11];
        public ushort Crc16;

        public bool Parse(ushort[] response)
        {
            if (response.Length < 32)
                return false;
            Index = response[0];
            Time = Modbus.Utility.ModbusUtility.GetUInt32(response[2],response[1]);
            var bytes = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 3, 29);
            if (Type != bytes[0])
                return false;
            CustomId = (ushort)(bytes[2] * 0x100 + bytes[1]);
            FacilityId = (ushort)(bytes[4] * 0x100 + bytes[3]);
            SystemId = (ushort)(bytes[6] * 0x100 + bytes[5]);
            SampleId = (ushort)(bytes[8] * 0x100 + bytes[7]);
            for (int i = 0; i < Name.Length; i++)
                Name[i] = (char)bytes[i + 9];
            MaxRange = BitConverter.ToSingle(bytes, 25);
            p1 = BitConverter.ToSingle(bytes, 29);
            p2 = BitConverter.ToSingle(bytes, 33);
            Value = BitConverter.ToSingle(bytes, 37);
            Voltage = BitConverter.ToSingle(bytes, 41);
            for (int i = 0; i < Rsv.Length; i++)
                Rsv[i] = bytes[i + 45];
            Crc16 = (ushort)(bytes[57] * 0x100 + bytes[56]);
            var crc16 = Modbus.Utility.ModbusUtility.CalculateCrc(Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 0, 31));
            if (crc16[0] != (Crc16 & 0xFF) || crc16[1] != ((Crc16 >> 8) & 0xFF))
                return false;
            return true;
        }

        /// <summary>
        /// Builds the same text as the 0x61 record, with the trimmed Name alone as the label.
        /// Unlike the PTSA records, the number shown stays Value even above MaxRange.
        /// </summary>
        public string GetDisplayValue()
        {
            string str = "";
            var name = new string(Name).TrimEnd('\0');
            str = name + ": " + Value.ToString() + "ppm";
                if (Value > MaxRange)
                str += "(Over range)";
            return str;
        }
    }

}
