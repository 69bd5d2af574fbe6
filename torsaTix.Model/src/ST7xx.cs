/*
 * Plain data classes for probe calibration values, plus ST7xxReading, which adds temperature and
 * an ORP value to ProbeReading and extends its display text.
 */
using Modbus.Utility;

namespace torsaTix.Model
{
    public class CalSetting
    {
        /// <summary>
        /// Slope has no storage of its own, so setting either K or Slope changes both.
        /// </summary>
        public float K { get; set; }
        public float Ra { get; set; }
        public float Rb { get; set; }
        public float Rc { get; set; }
        public float Rd { get; set; }
        // Read by ST720BleModbusMaster.GetCalSettingAsync; Slope is the K the diagnosis page shows.
        public float Slope { get => K; set => K = value; }
        public float measureRange { get; set; }
        public float calibValue { get; set; }
        public float Vi { get; set; }
        public float Vv { get; set; }
        public ushort Rg { get; set; }
    }
    /// <summary>
    /// Cal setting.
    /// </summary>
    public class PhParam
    {
        //ph
        public float slope { get; set; }
        public float intercept { get; set; }
        public float adc_data { get; set; }


        public float adc_vol { get; set; }
        public float pointA_E { get; set; }
        public float pointA_ph { get; set; }
        public float pointA_T { get; set; }
        public float pointB_E { get; set; }
        public float pointB_ph { get; set; }
        public float pointB_T { get; set; }
    }
    public class OrpParam
    {
        //ORP
        public float CalValue { get; set; }
        public float Slope { get; set; }
        public float Voltage { get; set; }
    }


    public class ST7xxReading : ProbeReading
    {
        public ST7xxReading(ProductId id)
            : base(id)
        {
        }

        public float Temperature { get; set; }
        public float ReadingOrp { get; set; }

        public string TemperatureValue
        {
            get
            {
                // F1 rounds to one decimal using the current culture, so 23.46 shows as 23.5°C
                // where '.' is the decimal separator.
                return Temperature.ToString("F1") + "°C";
            }

        }
        public override string ReadingWithUnit
        {
            get
            {
                // Only ST712 gets combined text: the base reading, then " + ", then ReadingOrp
                // with the format string and unit defined for ST711. Every other product gets the
                // base text unchanged.
                if (this.ProductId == ProductId.ST712)
                {
                    return base.ReadingWithUnit + " + "
                        + this.ReadingOrp.ToString(ProductId.ST711.GetFormatString()) + " "
                        + ProductId.ST711.GetUnit();
                }
                return base.ReadingWithUnit;
            }
        }
    }
}
