/*
 * Reads two same-shaped 8-register groups from a 16-register block. Each group holds a flag, a
 * ten-character name packed into five registers, and a two-register float factor. A shorter
 * response leaves every field as it was.
 */
namespace torsaTix.Model
{
    using Modbus.Utility;

    public class SP380NameConfig
    {
        public char[] PtsaName = new char[10];
        public ushort PtsaNameFlag;
        public float PtsaFactor;

        public char[] FlcnName = new char[10];
        public ushort FlcnNameFlag;
        public float FlcnFactor;
        public void Parse(ushort[] response)
        {

            if (response.Length < GetRegLength()) return;

            PtsaNameFlag = response[0];
            byte[] bytes = ModbusUtility.GetAsciiBytes(response, 1, 5);
            for (int i = 0; i < PtsaName.Length; i++) PtsaName[i] = (char)bytes[i];
            PtsaFactor = ModbusUtility.GetSingle(response[7], response[6]);
            FlcnNameFlag = response[8];
            bytes = ModbusUtility.GetAsciiBytes(response, 9, 5);
            for (int i = 0; i < FlcnName.Length; i++) FlcnName[i] = (char)bytes[i];
            FlcnFactor = ModbusUtility.GetSingle(response[15], response[14]);

        }

        public static ushort GetRegLength()
        {
            // Each group is 1 + 5 + 2 = 8 registers, so the second group's flag sits at index 8
            // and its factor at 14–15.
            return (ushort)(1 + 5 + 2 + 1 + 5 + 2);
        }

    }
}
