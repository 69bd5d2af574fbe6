/*
 * Unpacks a 35-register Modbus block into the BTLE and device identity strings, the two DAC values
 * and the BTLE work mode. Each 16-char array is filled from 8 registers, so the four arrays occupy
 * registers 0–31. The DAC values follow at 32 and 33, and the mode sits in the high byte of
 * register 34. The static bytes name the work-mode values.
 */
using Modbus.Utility;

namespace torsaTix.Model
{
    public class BTA100
    {
        /*! LSScanner的BTLE的mac */
        public char[] BTLEMac = new char[16];

        /*! LSScanner的BTLE的版本 */
        public char[] BTLEVersion = new char[16];

        /*! LSScanner的DAC 4mA */
        public ushort DAC4mA;

        /*! LSScanner的DAC 20mA */
        public ushort DAC20mA;

        /*! LSScanner的名字 */
        public char[] DeviceName = new char[16];

        /*! LSScanner的mac */
        public char[] DeviceMac = new char[16];

        /*! LSScanner的预留位 */
        public byte Rsv;

        /*! LSScanner的工作模式 */
        public byte BTLEWorkMode;

        public void Parse(ushort[] response)
        {
            // A short block returns without touching any field, so values from an earlier parse
            // survive.
            if (response.Length < GetLength())
            {
                return;
            }

            // GetAsciiBytes takes a register offset and a register count; 8 registers supply the
            // 16 bytes copied into each char array.
            byte[] buf = ModbusUtility.GetAsciiBytes(response, 0, 8);
            for (int i = 0; i < BTLEMac.Length; ++i)
            {
                BTLEMac[i] = (char)(buf[i]);
            }

            buf = ModbusUtility.GetAsciiBytes(response, 8, 8);
            for (int i = 0; i < BTLEVersion.Length; ++i)
            {
                BTLEVersion[i] = (char)(buf[i]);
            }

            buf = ModbusUtility.GetAsciiBytes(response, 16, 8);
            for (int i = 0; i < DeviceName.Length; ++i)
            {
                DeviceName[i] = (char)(buf[i]);
            }

            buf = ModbusUtility.GetAsciiBytes(response, 24, 8);
            for (int i = 0; i < DeviceMac.Length; ++i)
            {
                DeviceMac[i] = (char)(buf[i]);
            }

            DAC4mA = response[32];
            DAC20mA = response[33];
            // Only the high byte of register 34 is kept, e.g. 0x0200 gives 2; Rsv is not assigned
            // here.
            BTLEWorkMode = (byte)((response[34] >> 8) & 0xff);
        }

        public static ushort GetLength()
        {
            return 35;
        }

        public static byte BTLE_Stop = 0;
        public static byte BTLE_Perphral = 1;
        public static byte BTLE_Cetral = 2;
        public static byte BTLE_Observer = 3;
    }
}
