/*
 * Decodes a device's identity block from Modbus registers. The layout is chosen by the register
 * count the caller passes: 4 for legacy ST500, 10 for legacy ST71x, anything else for the
 * 46-register layout. Each parser sets ProductId and some of the serial, name and version strings;
 * fields a layout lacks keep their previous values.
 */
using Modbus.Utility;
using System;
using System.Text;

namespace torsaTix.Model
{
    public class SystemParam
    {
        public byte ModbusAddress;
        public ProductId ProductId;
        //为True 表示本产品应该是sp但是得到的是sensor值
        public Boolean IsSensorInstead = false;
        public ProductId OriginalProductId; //未纠正的产品ID
        public String DeviceName;
        public String Serial;
        public String HardVersion;
        public String SoftVersion;
        public UInt32 Passweord;
        public Boolean ISHasExtensionProbe = false;
        public String ExternsionProbeSN;
        public String ExternsionProbeSw;
        public Boolean IsLegacy500 = false;


        public Boolean IsOEMDevice()
        {
            // A DeviceName of two or more characters marks an OEM device. Null, empty or
            // one-character names do not, and the legacy parsers never set DeviceName.
            if (this.DeviceName != null && this.DeviceName.Length > 1)
            {
                return true;
            }
            return false;
        }
        // OEM part number (register 41048, 5 digits or 0) as ModbusRtuMaster reads it beside the block.
        public UInt32 OEMPN;
        public void Parse(UInt16[] response, UInt16 count, UInt32 oemPn)
        {
            // Stored before delegating, so OEMPN is kept even when the block itself is too short
            // to parse.
            OEMPN = oemPn;
            Parse(response, count);
        }

        public void Parse(UInt16[] response, UInt16 count)
        {
            // Dispatch looks only at count; each layout checks the response length afterwards.
            if (count == LegacyST500Count)
            {
                ParseLegacyST500(response);
                return;
            }
            if (count == LegacyST71xCount)
            {
                ParseLegacyST71x(response);
                return;
            }


            if (response.Length < 46)
            {
                return;
            }

            // Product id comes from registers 4–5, higher first, followed by four 8-register
            // strings at 6, 14, 22 and 30.
            this.ProductId = (ProductId)ModbusUtility.GetUInt32(response[5], response[4]);

            this.DeviceName = ModbusUtility.GetString(response, 6, 8);
            this.Serial = "SN: " + ModbusUtility.GetString(response, 14, 8);
            this.HardVersion = ModbusUtility.GetString(response, 22, 8);
            this.SoftVersion = ModbusUtility.GetString(response, 30, 8);

            // Only level sensors carry a password, read as a 32-bit value from offset 38; every
            // other product gets 0.
            if (this.ProductId.IsLevelSensor())
            {
                this.Passweord = ModbusUtility.GetUInt32(response, 38);
            }
            else
            {
                this.Passweord = 0;
            }

        }
        /// <summary>
        /// For legacy ST500  LegacyST500Count==4
        /// </summary>
        public static UInt16 LegacyST71xCount = 10;
        public static UInt16 LegacyST500Count = 4;
        protected void ParseLegacyST500(UInt16[] response)
        {
            if (response.Length < LegacyST500Count)
            {
                return;
            }

            // The legacy ST500 serial is the decimal form of the 32-bit value at offset 0, and the
            // software version is register 3.
            this.Serial = "SN: " + ModbusUtility.GetUInt32(response, 0).ToString();
            this.SoftVersion = response[3].ToString();
            this.ProductId = ProductId.ST500;
        }

        protected void ParseLegacyST71x(UInt16[] response)
        {
            if (response.Length < LegacyST71xCount)
            {
                return;
            }

            // Register 4 selects the product; any code other than the four listed yields UNKNOWN.
            ProductIdLegacy legacyId = (ProductIdLegacy)response[4];
            if (legacyId == ProductIdLegacy.ST7XX_ph)
            {
                this.ProductId = ProductId.ST710;
            }
            else if (legacyId == ProductIdLegacy.ST7XX_orp)
            {
                this.ProductId = ProductId.ST711;
            }
            else if (legacyId == ProductIdLegacy.ST7XX_ph_orp)
            {
                this.ProductId = ProductId.ST712;
            }
            else if (legacyId == ProductIdLegacy.ST7XX_conductivity)
            {
                this.ProductId = ProductId.ST720;
            }
            else
            {
                this.ProductId = ProductId.UNKNOWN;
            }

            this.Serial = "SN: " + ModbusUtility.GetUInt32(response[6], response[5]).ToString();
            // The version is written as major "r" minor, so registers 7 = 3 and 8 = 2 give "3r2".
            this.SoftVersion = response[7].ToString() + "r" + response[8].ToString();
            HardVersion = response[9].ToString();
        }

    }
}
