/*
 * Decodes two Modbus register blocks: the serial link settings of a device and the 53-register
 * parameter set of a level sensor. Each Parse returns early and leaves fields unchanged when the
 * array is shorter than GetRegLength. 32-bit numbers and floats come from register pairs with the
 * lower index as the low word. Several byte-sized settings are split out of a single register
 * through GetAsciiBytes, and GetBTLEWorkMode maps the decoded mode to a label.
 */
using Modbus.Utility;

namespace torsaTix.Model
{
    public class CommParameters
    {
        public ushort ModbusAddr;
        public ushort DataBits;
        public ushort StopBits;
        public ushort Parity;
        public uint Baudrate;
        public string SParity;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
            {
                return;
            }

            // Registers 0–4 hold address, data bits, stop bits, parity and baud rate, one register
            // each.
            ModbusAddr = response[0];
            DataBits = response[1];
            StopBits = response[2];
            Parity = response[3];
            // Here the baud rate is a single register, so it is at most 65535.
            Baudrate = response[4];
            // Parity 1 maps to Odd and 2 to Even; 0 and any other value map to None.
            if (Parity == 1)
                SParity = "Odd";
            else if (Parity == 2)
                SParity = "Even";
            else
                SParity = "None";
        }

        /// <summary>
        /// A radar sensor holds the baud rate in two registers, low word first, as Set_Parity_Baud writes it.
        /// </summary>
        public void Parse(ushort[] response, bool isRadarSensor)
        {
            // The base Parse runs first so every other field is set, and then registers 4 and 5
            // form the baud rate, e.g. {49664, 1} gives 115200. Without a sixth register, the
            // one-register value stays.
            Parse(response);
            if (isRadarSensor && response.Length > 5)
                Baudrate = ModbusUtility.GetUInt32(response[5], response[4]);
        }

        public static ushort GetRegLength()
        {
            return 5;
        }
    }

    public class LevelSensorParameters
    {
        /*! LSScanner的测量结果 */
        public uint MeasureResult;
        /*! LSScanner的横截面积 */
        public float SectionalArea;
        /*! LSScanner的桶最大高度 */
        public float BucketMaxHeight;
        /*! LSScanner的桶最小高度 */
        public float BucketMinHeight;
        /*! LSScanner的4mA */
        public ushort Hex4mA;
        /*! LSScanner的20mA */
        public ushort Hex20mA;
        /*! LSScanner的校准点距离1 */
        public ushort LowDistance;
        /*! LSScanner的校准点距离2 */
        public ushort HighDistance;
        /*! LSScanner的测量频率 */
        public ushort MeasurePeriod;
        /*! LSScanner的滤波强弱 */
        public ushort FilterStrength;
        /*! LSScanner的电流方向 */
        public ushort CurrentDirection;
        /*! LSScanner的第一校准点测量长度 */
        public uint FirstCalibPointLength;
        /*! LSScanner的第二校准点测量长度 */
        public uint SecondCalibPointLength;
        /*! LSScanner的第三校准点测量长度 */
        public uint ThirdCalibPointLength;
        /*! LSScanner的第一校准点真实长度 */
        public uint FirstCalibPointRealLength;
        /*! LSScanner的第二校准点真实长度 */
        public uint SecondCalibPointRealLength;
        /*! LSScanner的第三校准点真实长度 */
        public uint ThirdCalibPointRealLength;
        /*! LSScanner的死区 */
        public ushort DeadZone;
        /*! LSScanner的VGA增益 */
        public ushort VGAGAIN;
        /*! LSScanner的BTLE的mac */
        public char[] BTLEMac = new char[16];
        /*! LSScanner的BTLE的版本 */
        public char[] BTLEVersion = new char[16];
        /*! LSScanner的显示类型 */
        public byte ShowPage;
        /*! LSScanner的BTLE的广播间隔 */
        public byte BTLEAdvertiseInterval;
        /*! LSScanner的BTLE的是否打开 */
        public byte IsBTLEOpen;
        /*! LSScanner的BTLE的工作模式 */
        public byte BTLEWorkMode;
        /*! LSScanner的屏幕关闭时间 */
        public ushort ScreenOffTime;
        /*! LSScanner的关机时间 */
        public ushort PowerOffTime;
        /*! LSScanner的是否测量失败时关机 */
        public byte IsTurnOffWhenFailed;
        /*! LSScanner的预留位 */
        public byte rsv;
        /*! LSScanner的单位标识 */
        public ushort UnitFlag;
        /*! LSScanner的实时距离 */
        public float DisWithUnit;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength())
            {
                return;
            }

            // Registers 0–7 hold a 32-bit result and three floats, each read as a pair with the
            // lower index as the low word.
            MeasureResult = ModbusUtility.GetUInt32(response[1], response[0]);
            SectionalArea = ModbusUtility.GetSingle(response[3], response[2]);
            BucketMaxHeight = ModbusUtility.GetSingle(response[5], response[4]);
            BucketMinHeight = ModbusUtility.GetSingle(response[7], response[6]);
            // Registers 8–14 are seven single settings, so the calibration lengths start at the
            // pair 15–16.
            Hex4mA = response[8];
            Hex20mA = response[9];
            LowDistance = response[10];
            HighDistance = response[11];
            MeasurePeriod = response[12];
            FilterStrength = response[13];
            CurrentDirection = response[14];
            // Six 32-bit calibration lengths fill registers 15–26 in pairs, the measured lengths
            // first and then the real lengths.
            FirstCalibPointLength = ModbusUtility.GetUInt32(response[16], response[15]);
            SecondCalibPointLength = ModbusUtility.GetUInt32(response[18], response[17]);
            ThirdCalibPointLength = ModbusUtility.GetUInt32(response[20], response[19]);
            FirstCalibPointRealLength = ModbusUtility.GetUInt32(response[22], response[21]);
            SecondCalibPointRealLength = ModbusUtility.GetUInt32(response[24], response[23]);
            ThirdCalibPointRealLength = ModbusUtility.GetUInt32(response[26], response[25]);
            DeadZone = response[27];
            VGAGAIN = response[28];

            // The BTLE MAC takes registers 29–36, giving 16 bytes.
            byte[] buf = ModbusUtility.GetAsciiBytes(response, 29, 8);
            for (int i = 0; i < BTLEMac.Length; ++i)
            {
                BTLEMac[i] = (char)(buf[i]);
            }

            buf = ModbusUtility.GetAsciiBytes(response, 37, 8);
            for (int i = 0; i < BTLEVersion.Length / 2; ++i)
            {
                BTLEVersion[i] = (char)(buf[i]);
            }

            // One register yields two bytes: the first becomes the display type and the second the
            // advertise interval. Registers 46 and 49 are split the same way.
            buf = ModbusUtility.GetAsciiBytes(response, 45, 1);
            ShowPage = buf[0];
            BTLEAdvertiseInterval = buf[1];
            buf = ModbusUtility.GetAsciiBytes(response, 46, 1);
            IsBTLEOpen = buf[0];
            BTLEWorkMode = buf[1];

            // Registers 47 and 48 are full 16-bit times placed between the split registers.
            ScreenOffTime = response[47];
            PowerOffTime = response[48];

            buf = ModbusUtility.GetAsciiBytes(response, 49, 1);
            IsTurnOffWhenFailed = buf[0];
            rsv = buf[1];

            // The unit flag at 50 and the float at 51–52 end the block at 53 registers.
            UnitFlag = response[50];
            DisWithUnit = ModbusUtility.GetSingle(response[52], response[51]);
        }

        public static ushort GetRegLength()
        {
            return 53;
        }

        /// <summary>
        /// Mode 2 gets the beacon label and 0 gets Stop; every other value, including 1 and 3, is
        /// labelled Connect.
        /// </summary>
        public string GetBTLEWorkMode()
        {
            if (BTLEWorkMode == 2)
                return "Becon";
            else if (BTLEWorkMode == 0)
                return "Stop";
            else 
                return "Connect";

        }

    }
}
