/*
 * Decodes a 46-register device-identity block into four status words, a 32-bit product number,
 * four 16-character ASCII strings of eight registers each, one flag word and seven reserved words.
 * Each string is kept twice: as a char array, and as the string ModbusUtility.ConvertCharToString
 * builds from it. Parse returns without change when given fewer than 46 registers.
 */
using System;

namespace torsaTix.Model
{
    using Modbus.Utility;
    public class SysParameter
    {
        public ushort RunStatus;   /*!< Run Status  */
        public ushort CommStatus;  /*!< Communicate Status   */
        public ushort CalibStatus; /*!< Calibrate Status        */
        public ushort ConfigStatus;    /*!< Configuration Status  */
        public uint ProductNumber;/**< Pattern Number           */
        public char[] DeviceName = new char[16];    /*!< Device Name          */
        public char[] Serial = new char[16];        /*!< Serial          */
        public char[] HardVersion = new char[16];   /*!< Hardware Version      */
        public char[] SoftVersion = new char[16];   /*!< Software version    */
        public ushort[] Rsv = new ushort[7];          /*!< Reserver Data     */
        public ushort IsBrarelia;

        public string SDeviceName;
        public string SSerial;
        public string SHardVersion;
        public string SSoftVersion;

        public void Parse(ushort[] response)
        {
            if (response.Length < GetLength()) return;

            RunStatus = response[0];
            CommStatus = response[1];
            CalibStatus = response[2];
            ConfigStatus = response[3];
            // Register 5 is passed before register 4, the same word order the float reads in this
            // namespace use.
            ProductNumber = ModbusUtility.GetUInt32(response[5], response[4]);
            byte[] bytes = ModbusUtility.GetAsciiBytes(response, 6, 8);
            // Zeroing first gives a zero tail when the byte array is shorter than 16, so no
            // characters from an earlier Parse survive. The bound on bytes.Length also keeps a
            // short result from throwing.
            for (int j = 0; j < DeviceName.Length; j++) DeviceName[j] = (char)0;
            for (int j = 0; j < bytes.Length && j < DeviceName.Length; j++)
            {
                DeviceName[j] = (char)bytes[j];
            }

            SDeviceName = ModbusUtility.ConvertCharToString(DeviceName);

            // The four strings sit back to back at registers 6, 14, 22 and 30, eight registers
            // apart.
            bytes = ModbusUtility.GetAsciiBytes(response, 14, 8);
            for (int j = 0; j < Serial.Length; j++) Serial[j] = (char)0;
            for (int j = 0; j < bytes.Length && j < Serial.Length; j++)
            {
                Serial[j] = (char)bytes[j];
            }

            SSerial = ModbusUtility.ConvertCharToString(Serial);

            bytes = ModbusUtility.GetAsciiBytes(response, 22, 8);
            for (int j = 0; j < HardVersion.Length; j++) HardVersion[j] = (char)0;
            for (int j = 0; j < bytes.Length && j < HardVersion.Length; j++)
            {
                HardVersion[j] = (char)bytes[j];
            }
            SHardVersion = ModbusUtility.ConvertCharToString(HardVersion);

            bytes = ModbusUtility.GetAsciiBytes(response, 30, 8);
            for (int j = 0; j < SoftVersion.Length; j++) SoftVersion[j] = (char)0;
            for (int j = 0; j < bytes.Length && j < SoftVersion.Length; j++)
            {
                SoftVersion[j] = (char)bytes[j];
            }
            SSoftVersion = ModbusUtility.ConvertCharToString(SoftVersion);

            IsBrarelia = response[38];

            // Reserved words take registers 39–45, so with 46 registers the last index read is in
            // range.
            for (int j = 0; j < Rsv.Length; j++)
            {
                Rsv[j] = response[39 + j];
            }
        }

        public static ushort GetLength()
        {
            // 4 + 2 + 4 × 8 + 1 + 7 = 46.
            return (ushort)(4 + 2 + 4 * 8 + 1 + 7);
        }
    }
}
