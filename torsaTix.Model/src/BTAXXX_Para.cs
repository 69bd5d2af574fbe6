/*
 * Decodes an 88-register block of BTLE settings plus four bound BTLE MACs and four names. Parse
 * returns false and changes nothing when fewer than 88 registers arrive. Otherwise it walks the
 * block in order, turning each 8-register span into a 16-char array and copying the
 * single-register settings as they stand. The spans sit back to back, so each offset is the
 * previous one plus 8, and moving or resizing any field shifts every later offset.
 */
using Modbus.Utility;

namespace torsaTix.Model
{
    public class BTAXXX_Para
    {
        /*! LSScanner的BTLE的mac */
        public char[] BTLEMac = new char[16];
        /*! LSScanner的BTLE的版本 */
        public char[] BTLEVersion = new char[16];
        /*! LSScanner的BTLE的工作模式 */
        public ushort BTLEWorkMode;
        /*! LSScanner的DAC 4mA */
        public ushort DAC4mA;
        /*! LSScanner的DAC 20mA */
        public ushort DAC20mA;
        /*! LSScanner绑定的BTLE  Mac1 */
        public char[] BoundMac1 = new char[16];
        /*! LSScanner绑定的BTLE  Mac2*/
        public char[] BoundMac2 = new char[16];
        /*! LSScanner绑定的BTLE  Mac3*/
        public char[] BoundMac3 = new char[16];
        /*! LSScanner绑定的BTLE  Mac4*/
        public char[] BoundMac4 = new char[16];
        /*! LSScanner绑定的BTLE  BTLE 名字1*/
        public char[] BoundName1 = new char[16];
        /*! LSScanner绑定的BTLE  BTLE 名字2*/
        public char[] BoundName2 = new char[16];
        /*! LSScanner绑定的BTLE  BTLE 名字3*/
        public char[] BoundName3 = new char[16];
        /*! LSScanner绑定的BTLE  BTLE 名字4*/
        public char[] BoundName4 = new char[16];
        /*! LSScanner绑定的BTLE上限*/
        public ushort[] BoundCRLocalizdMax = new ushort[4];
        /*! LSScanner绑定的BTLE上限标记位*/
        public ushort BoundCRFlag = 0;

        public bool Parse(ushort[] response)
        {
            if (response.Length < GetLength())
            {
                return false;
            }

            // Each GetAsciiBytes call takes a register offset and count; 8 registers supply the 16
            // bytes copied into each char array.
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

            // Unlike BTA100, the work mode here is a full register, not just its high byte.
            BTLEWorkMode = response[16];
            DAC4mA = response[17];
            DAC20mA = response[18];

            // The bound MACs start at 19, right after the setting registers 16–18, and step by 8:
            // 19, 27, 35, 43.
            buf = ModbusUtility.GetAsciiBytes(response, 19, 8);
            for (int i = 0; i < BoundMac1.Length; ++i)
            {
                BoundMac1[i] = (char)(buf[i]);
            }

            buf = ModbusUtility.GetAsciiBytes(response, 27, 8);
            for (int i = 0; i < BoundMac2.Length; ++i)
            {
                BoundMac2[i] = (char)(buf[i]);
            }

            buf = ModbusUtility.GetAsciiBytes(response, 35, 8);
            for (int i = 0; i < BoundMac3.Length; ++i)
            {
                BoundMac3[i] = (char)(buf[i]);
            }

            buf = ModbusUtility.GetAsciiBytes(response, 43, 8);
            for (int i = 0; i < BoundMac4.Length; ++i)
            {
                BoundMac4[i] = (char)(buf[i]);
            }

            // The bound names follow the last MAC at 51 and likewise step by 8 up to 75, ending at
            // register 82.
            buf = ModbusUtility.GetAsciiBytes(response, 51, 8);
            for (int i = 0; i < BoundName1.Length; ++i)
            {
                BoundName1[i] = (char)(buf[i]);
            }

            buf = ModbusUtility.GetAsciiBytes(response, 59, 8);
            for (int i = 0; i < BoundName2.Length; ++i)
            {
                BoundName2[i] = (char)(buf[i]);
            }

            buf = ModbusUtility.GetAsciiBytes(response, 67, 8);
            for (int i = 0; i < BoundName3.Length; ++i)
            {
                BoundName3[i] = (char)(buf[i]);
            }

            buf = ModbusUtility.GetAsciiBytes(response, 75, 8);
            for (int i = 0; i < BoundName4.Length; ++i)
            {
                BoundName4[i] = (char)(buf[i]);
            }

            // Registers 83–86 fill the four limit values, and register 87, the last in the block,
            // is the flag.
            for (int i = 0; i < BoundCRLocalizdMax.Length; ++i)
            {
                BoundCRLocalizdMax[i] = response[83 + i];
            }

            BoundCRFlag = response[87];

            return true;
        }

        public static ushort GetLength()
        {
            return 88;
        }
    }
}
