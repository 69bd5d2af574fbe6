/*
 * Holds the two USART setting blocks as fields and maps them to and from a ten-register block.
 * Parse fills the numeric fields and derives each parity text from its number. ConvertToReg builds
 * the block from the instance passed in, not from this one, and takes parity from the text fields,
 * so an edited text wins over the numeric field.
 */
using System;
using Modbus.Utility;

namespace torsaTix.Model
{
    /// <summary>
    /// MA BLE 2 serial settings (holding registers from 43000), written from MaBle2ModbusRtuMaster
    /// and MaBle2FactoryViewModel. Per USART: baud rate (uint32, low word first), data bits, stop
    /// bits, parity (0 none, 1 odd, 2 even). The parity written comes from the text field.
    /// </summary>
    public class MaBle2Para
    {
        static readonly string[] ParityNames = { "None", "Odd", "Even" };

        public UInt32 USART1_BaudRate;
        public UInt16 USART1_Databits;
        public UInt16 USART1_Stopbits;
        public UInt16 USART1_Parity;
        public string sUSART1_Parity = ParityNames[0];
        public UInt32 USART3_BaudRate;
        public UInt16 USART3_Databits;
        public UInt16 USART3_Stopbits;
        public UInt16 USART3_Parity;
        public string sUSART3_Parity = ParityNames[0];

        /// <summary>
        /// Ten registers: 0–1 baud, 2 data bits, 3 stop bits and 4 parity for USART1, then 5–9 the
        /// same for USART3.
        /// </summary>
        public static UInt16 GetLength() => 10;

        /// <summary>
        /// Unknown codes fall back to their digits, e.g. 1 gives "Odd" and 5 gives "5".
        /// </summary>
        static string ParityText(ushort p) => p < ParityNames.Length ? ParityNames[p] : p.ToString();
        static ushort ParityValue(string s)
        {
            int i = Array.IndexOf(ParityNames, s);
            // The name match is exact and case-sensitive: "Even" gives 2 and "7" gives 7, while
            // "odd" or text that will not parse gives 0.
            return (ushort)(i >= 0 ? i : ushort.TryParse(s, out var v) ? v : 0);
        }

        public void Parse(ushort[] r)
        {
            // A shorter block is ignored and leaves every field as it was.
            if (r.Length < GetLength()) return;
            USART1_BaudRate = ModbusUtility.GetUInt32(r, 0);
            USART1_Databits = r[2]; USART1_Stopbits = r[3]; USART1_Parity = r[4];
            sUSART1_Parity = ParityText(USART1_Parity);
            USART3_BaudRate = ModbusUtility.GetUInt32(r, 5);
            USART3_Databits = r[7]; USART3_Stopbits = r[8]; USART3_Parity = r[9];
            sUSART3_Parity = ParityText(USART3_Parity);
        }

        public ushort[] ConvertToReg(MaBle2Para p)
        {
            var r = new ushort[GetLength()];
            ModbusUtility.SetUint32(r, 0, p.USART1_BaudRate);
            r[2] = p.USART1_Databits; r[3] = p.USART1_Stopbits; r[4] = ParityValue(p.sUSART1_Parity);
            ModbusUtility.SetUint32(r, 5, p.USART3_BaudRate);
            r[7] = p.USART3_Databits; r[8] = p.USART3_Stopbits; r[9] = ParityValue(p.sUSART3_Parity);
            return r;
        }
    }
}
