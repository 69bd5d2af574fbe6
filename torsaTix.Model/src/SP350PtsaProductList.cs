/*
 * Converts a Modbus register block holding a list of chemical products to objects and back.
 * SP350PtsaProductList.Parse reads a three-register header of enable flag, count and selected
 * index, then passes each ten-register slice to SP350PtsaProducItem.Parse. BackParse reverses this
 * by placing each item's ten registers after the header. An item is sixteen name characters in
 * eight registers followed by a float factor in two registers.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace torsaTix.Model
{
    using Modbus.Utility;
    public class SP350PtsaProducItem
    {
        public char[] Name = new char[16];    /*!< Chemical Name*/
        public string sName;
        public float Factor;    /*!< Conversion Factor */


        public bool Parse(ushort[] response)
        {
            if (response == null) return false;
            if (response.Length < GetLength()) return false;
            // Registers 0–7 are expanded to bytes, and the copy loop indexes 16 of them, so the
            // result must hold at least 16 bytes.
            byte[] bytes = ModbusUtility.GetAsciiBytes(response, 0, 8);
            for (int j = 0; j < Name.Length; j++)
            {
                Name[j] = (char)bytes[j];
            }

            sName = ModbusUtility.ConvertCharToString(Name);

            // Register 9 is passed first and register 8 second; these are the halves BackParse
            // fills from the float's bytes 2–3 and 0–1.
            Factor = ModbusUtility.GetSingle(response[9], response[8]);

            return true;
        }


        public ushort[] BackParse()
        {
            if (Name == null) return null;

            ushort[] response = new ushort[GetLength()];
            int iIndex = 8;

            for (int j = 0; j < Name.Length / 2; j++)
            {
                // Packs two characters per register into registers 0–7, with the even-indexed
                // character in the low byte.
                response[j] = (ushort)((Name[j * 2 + 1] << 8) + Name[j * 2]);
            }

            byte[] bytes = BitConverter.GetBytes(Factor);

            response[iIndex++] = (ushort)((bytes[1] << 8) + bytes[0]);
            response[iIndex++] = (ushort)((bytes[3] << 8) + bytes[2]);

            return response;
        }
        public static ushort GetLength()
        {
            return (ushort)(8 + 2);
        }
    }

    public class SP350PtsaProductList
    {
        public ushort EnableFlag;  /*!< Enable Flag, 0x1122=4386 */
        public ushort Num;    /*!< Chemical Product Number */
        public ushort SelectIndex;    /*!< Select Product Index */
        public SP350PtsaProducItem[] List;    /*!< Chemical Product Parameter*/

        public const ushort EnableFlagValue = 0x1122;  

        
        public bool Parse(ushort[] response)
        {
            if (response == null) return false;
            if (response.Length < GetMinLength()) return false;
            EnableFlag = response[0];
            Num = response[1];
            SelectIndex = response[2];
            // Num comes from the device and sizes the array. Entries the response is too short to
            // hold stay null, and Parse still returns true.
            List = new SP350PtsaProducItem[Num];

            for( int j = 0; j < Num; j++)
            {
                int lengthCheck = GetMinLength();
                // Example: for j = 1 the check needs 3 + 2 × 10 = 23 registers, and the slice
                // starts at 3 + 10 = 13.
                lengthCheck = lengthCheck + (j + 1) * SP350PtsaProducItem.GetLength();

                if (response.Length < lengthCheck) break;

                int iPos = GetMinLength() + j * SP350PtsaProducItem.GetLength();
                ushort[] BufferList = new ushort[SP350PtsaProducItem.GetLength()];

                for (int i = 0 ; i < BufferList.Length; i++)
                {
                   BufferList[i] = response[iPos + i];
                }

                if( List[j] == null ) List[j] = new SP350PtsaProducItem();
                if (!List[j].Parse(BufferList)) break;

            }

            return true;
        }


        public ushort[] BackParse()
        {
            // Sized from Num rather than from List.Length: for Num = 2 this is 3 + 20 = 23
            // registers, and a null item leaves its ten registers zero.
            ushort[] response = new ushort[GetMinLength() + Num * SP350PtsaProducItem.GetLength()];

            response[0] = EnableFlag;
            response[1] = Num;
            response[2] = SelectIndex;

            for (int j = 0; j < Num; j++)
            {
                if (List == null) break;

                if (List[j] != null)
                {
                    ushort[] tempBuffer = List[j].BackParse();

                    if (tempBuffer != null)
                    {
                        for (int i = 0; i < SP350PtsaProducItem.GetLength(); i++)
                        {
                            response[3 + j * SP350PtsaProducItem.GetLength() + i] = tempBuffer[i];
                        }
                    }
                }
            }

            return response;
        }

        public static ushort GetMinLength()
        {
            return 3;
        }
    }
    
}
