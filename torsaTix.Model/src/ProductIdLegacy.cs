/*
 * Tags the four legacy product codes, 0x01 to 0x04, with a Text key each.
 */
namespace torsaTix.Model
{
    internal enum ProductIdLegacy
    {
        [Text("PID_ST_710")]
        ST7XX_ph = 0x01,
        [Text("PID_ST_711")]
        ST7XX_orp = 0x02,
        [Text("PID_ST_712")]
        ST7XX_ph_orp = 0x03,
        [Text("PID_ST_720_Conductivity")]
        ST7XX_conductivity = 0x04,
    }
}
