/*
 * Holds one SP210 colorimetry parameter set as 57 Modbus words and converts it both ways: Parse
 * fills the fields from a register array, and BackParse rebuilds the same array from the fields.
 * Single-word values are copied directly. Each float spans two consecutive words, read with
 * GetSingle and written with SetSingle at the same starting index. The two methods share one fixed
 * layout, so a field moved in one must be moved in the other, and GetLength must stay equal to the
 * total word count.
 */
namespace torsaTix.Model
{
/// <summary>
/// SP210比色参数
/// </summary>
public class SP210ColorPara
{
    /// <summary>
    /// 测量值计算时使用的受光量的最小电平值-NH3-365
    /// </summary>
    public ushort CT365;

    /// <summary>
    /// 测量值计算时使用的受光量的最小电平值-S-365
    /// </summary>
    public ushort CS365;

    /// <summary>
    /// 测量值计算时使用的受光量的最小电平值-NH3-420
    /// </summary>
    public ushort CT420;

    /// <summary>
    /// 测量值计算时使用的受光量的最小电平值-S-420
    /// </summary>
    public ushort CS420;

    /// <summary>
    /// 低浓度LED模块の我都LED频道
    /// </summary>
    public ushort LowLedCh;

    /// <summary>
    /// 高浓度LED模块の我都LED频道
    /// </summary>
    public ushort HighLedCh;

    /// <summary>
    /// 低浓度测量模式我都LED频道PGA
    /// </summary>
    public ushort LowPGA;

    /// <summary>
    /// 高浓度测量模式我都LED频道PGA
    /// </summary>
    public ushort HighPGA;

    /// <summary>
    /// 测量范围的下限值
    /// </summary>
    public float Min;

    /// <summary>
    /// 测量范围的上限值
    /// </summary>
    public float Max;

    /// <summary>
    /// 低浓度验量标准液吸光度1的估算值
    /// </summary>
    public float DefLowDP1;

    /// <summary>
    /// 低浓度验量标准液吸光度2的估算值
    /// </summary>
    public float DefLowDP2;

    /// <summary>
    /// 高浓度验量标准液吸光度1的估算值
    /// </summary>
    public float DefHighDP1;

    /// <summary>
    /// 高浓度验量标准液吸光度2的估算值
    /// </summary>
    public float DefHighDP2;

    /// <summary>
    /// 切検査吸光度
    /// </summary>
    public float SwitchAbsLimit;

    /// <summary>
    /// 低浓度测量模式测定平面原点标准液的吸光度
    /// </summary>
    public float LowDP1;

    /// <summary>
    /// 低浓度测量模式测定平面过渡原点吸光度
    /// </summary>
    public float LowDP2;

    /// <summary>
    /// 高浓度测量模式测定平面原点标准液的吸光度
    /// </summary>
    public float HighDP1;

    /// <summary>
    /// 高浓度测量模式测定平面过渡原点吸光度
    /// </summary>
    public float HighDP2;

    /// <summary>
    /// 低浓度验量模式检流原点时AD转换值
    /// </summary>
    public ushort LowCalDIZeroAD;

    /// <summary>
    /// 高浓度验量模式检流原点时AD转换值
    /// </summary>
    public ushort HighCalDIZeroAD;

    /// <summary>
    /// 低浓度验量模式，测量标准液的吸光度时AD转换值
    /// </summary>
    public ushort LowCalSolution1AD;

    /// <summary>
    /// 低浓度验量模式，测量标准液的吸光度
    /// </summary>
    public float LowCalSolution1Absb;

    /// <summary>
    /// 低浓度验量模式，低浓度验量时的温度
    /// </summary>
    public float LowCalTemperatureC;

    /// <summary>
    /// 高浓度验量模式，标准液吸光度1的AD转换值
    /// </summary>
    public ushort HighCalSolution1AD;

    /// <summary>
    /// 高浓度验量模式，标准液吸光度1
    /// </summary>
    public float HighCalSolution1Absb;

    /// <summary>
    /// 高浓度验量模式，标准液吸光度2的AD转换值
    /// </summary>
    public ushort HighCalSolution2AD;

    /// <summary>
    /// 高浓度验量模式，标准液吸光度2
    /// </summary>
    public float HighCalSolution2Absb;

    /// <summary>
    /// 高浓度验量模式，高浓度验量时的温度
    /// </summary>
    public float HighCalTemperatureC;

    /// <summary>
    /// 测量时，低浓度测量模式
    /// </summary>
    public ushort LowMeasureZeroAd;

    /// <summary>
    /// 测量时，低浓度测量模式
    /// </summary>
    public ushort LowMeasureReadAd;

    /// <summary>
    /// 测量时，低浓度测量模式
    /// </summary>
    public float LowMeasureAbsb;

    /// <summary>
    /// 测量时，低浓度测量模式
    /// </summary>
    public float LowMeasureTemperatureC;

    /// <summary>
    /// 测量时，高浓度测量模式
    /// </summary>
    public ushort HighMeasureZeroAd;

    /// <summary>
    /// 测量时，高浓度测量模式
    /// </summary>
    public ushort HighMeasureReadAd;

    /// <summary>
    /// 测量时，高浓度测量模式
    /// </summary>
    public float HighMeasureAbsb;

    /// <summary>
    /// 测量时，高浓度测量模式
    /// </summary>
    public float HighMeasureTemperatureC;

    /// <summary>
    /// 请求最小い相当数
    /// </summary>
    /// <returns>い相当数</returns>
    // Kept with each curve by SP700SettingViewModel; not part of the 57 registers.
    public string CurveName;
    /// <summary>
    /// Like CurveName, CurveEnable is neither read by Parse nor written by BackParse, so it keeps
    /// whatever value the caller set across a Parse.
    /// </summary>
    public ushort CurveEnable;

    public static ushort GetLength()
    {
        // This is the total of the layout: 17 single-word fields plus 20 floats of two words each,
        // 17 + 40 = 57.
        return 57;
    }

    /// <summary>
    /// 解析
    /// </summary>
    /// <param name="response"></param>
    public void Parse(ushort[] response)
    {
        if (response.Length < GetLength())
        {
            // A block shorter than 57 words returns without touching any field and without
            // signalling. Callers therefore cannot tell a skipped parse from a completed one
            // unless they check the length first.
            return;
        }

        CT365 = response[0];
        CS365 = response[1];
        CT420 = response[2];
        CS420 = response[3];

        LowLedCh = response[4];
        HighLedCh = response[5];
        LowPGA = response[6];
        HighPGA = response[7];

        // GetSingle takes the high-order word first, so each float is stored with its low word at
        // the lower index: Min uses word 8 (low) and word 9 (high). The eleven floats from here
        // fill words 8 to 29 in pairs.
        Min = Modbus.Utility.ModbusUtility.GetSingle(response[9], response[8]);
        Max = Modbus.Utility.ModbusUtility.GetSingle(response[11], response[10]);
        DefLowDP1 = Modbus.Utility.ModbusUtility.GetSingle(response[13], response[12]);
        DefLowDP2 = Modbus.Utility.ModbusUtility.GetSingle(response[15], response[14]);
        DefHighDP1 = Modbus.Utility.ModbusUtility.GetSingle(response[17], response[16]);
        DefHighDP2 = Modbus.Utility.ModbusUtility.GetSingle(response[19], response[18]);
        SwitchAbsLimit = Modbus.Utility.ModbusUtility.GetSingle(response[21], response[20]);
        LowDP1 = Modbus.Utility.ModbusUtility.GetSingle(response[23], response[22]);
        LowDP2 = Modbus.Utility.ModbusUtility.GetSingle(response[25], response[24]);
        HighDP1 = Modbus.Utility.ModbusUtility.GetSingle(response[27], response[26]);
        HighDP2 = Modbus.Utility.ModbusUtility.GetSingle(response[29], response[28]);

        // Words 30 to 32 are plain AD values. The floats after them no longer start on even
        // indexes; for example, LowCalSolution1Absb occupies words 33 and 34.
        LowCalDIZeroAD = response[30];
        HighCalDIZeroAD = response[31];
        LowCalSolution1AD = response[32];
        LowCalSolution1Absb = Modbus.Utility.ModbusUtility.GetSingle(response[34], response[33]);
        LowCalTemperatureC = Modbus.Utility.ModbusUtility.GetSingle(response[36], response[35]);
        HighCalSolution1AD = response[37];
        HighCalSolution1Absb = Modbus.Utility.ModbusUtility.GetSingle(response[39], response[38]);
        HighCalSolution2AD = response[40];
        HighCalSolution2Absb = Modbus.Utility.ModbusUtility.GetSingle(response[42], response[41]);
        HighCalTemperatureC = Modbus.Utility.ModbusUtility.GetSingle(response[44], response[43]);

        // Measurement results for both modes follow, each as zero AD, read AD, absorbance and
        // temperature: low mode in words 45 to 50, high mode in words 51 to 56.
        LowMeasureZeroAd = response[45];
        LowMeasureReadAd = response[46];
        LowMeasureAbsb = Modbus.Utility.ModbusUtility.GetSingle(response[48], response[47]);
        LowMeasureTemperatureC = Modbus.Utility.ModbusUtility.GetSingle(response[50], response[49]);
        HighMeasureZeroAd = response[51];
        HighMeasureReadAd = response[52];
        HighMeasureAbsb = Modbus.Utility.ModbusUtility.GetSingle(response[54], response[53]);
        HighMeasureTemperatureC = Modbus.Utility.ModbusUtility.GetSingle(response[56], response[55]);
    }

    /// <summary>
    /// The 57 registers in the order Parse reads them.
    /// </summary>
    public ushort[] BackParse()
    {
        // Starts from a zeroed 57-word array. Every index from 0 to 56 is then assigned by a
        // direct store or a SetSingle pair, so no word keeps its default.
        var r = new ushort[GetLength()];
        r[0] = CT365; r[1] = CS365; r[2] = CT420; r[3] = CS420;
        r[4] = LowLedCh; r[5] = HighLedCh; r[6] = LowPGA; r[7] = HighPGA;
        // The array order must match Parse: element i goes to word 8 + 2i. So SwitchAbsLimit (i =
        // 6) lands at word 20 and HighDP2 (i = 10) at word 28, the same pairs Parse reads them
        // from.
        var floats = new[] { Min, Max, DefLowDP1, DefLowDP2, DefHighDP1, DefHighDP2, SwitchAbsLimit, LowDP1, LowDP2, HighDP1, HighDP2 };
        for (var i = 0; i < floats.Length; i++)
            Modbus.Utility.ModbusUtility.SetSingle(r, 8 + i * 2, floats[i]);
        r[30] = LowCalDIZeroAD; r[31] = HighCalDIZeroAD; r[32] = LowCalSolution1AD;
        // The odd starting indexes from here mirror Parse exactly: 33, 35, 38, 41, 43, 47, 49, 53
        // and 55 each take one float across two words.
        Modbus.Utility.ModbusUtility.SetSingle(r, 33, LowCalSolution1Absb);
        Modbus.Utility.ModbusUtility.SetSingle(r, 35, LowCalTemperatureC);
        r[37] = HighCalSolution1AD;
        Modbus.Utility.ModbusUtility.SetSingle(r, 38, HighCalSolution1Absb);
        r[40] = HighCalSolution2AD;
        Modbus.Utility.ModbusUtility.SetSingle(r, 41, HighCalSolution2Absb);
        Modbus.Utility.ModbusUtility.SetSingle(r, 43, HighCalTemperatureC);
        r[45] = LowMeasureZeroAd; r[46] = LowMeasureReadAd;
        Modbus.Utility.ModbusUtility.SetSingle(r, 47, LowMeasureAbsb);
        Modbus.Utility.ModbusUtility.SetSingle(r, 49, LowMeasureTemperatureC);
        r[51] = HighMeasureZeroAd; r[52] = HighMeasureReadAd;
        Modbus.Utility.ModbusUtility.SetSingle(r, 53, HighMeasureAbsb);
        Modbus.Utility.ModbusUtility.SetSingle(r, 55, HighMeasureTemperatureC);
        // The returned array has GetLength words and leaves out CurveName and CurveEnable, which
        // have no place in the register layout.
        return r;
    }
}
}
