/*
 * Maps SP-710P light transmission (TURB) gain-calibration data to and from 100 Modbus words.
 * SP710P_TurbPara_One handles one 20-word region. SP710P_TurbPara parses three such regions in
 * sequence into Low, Mid and High, then reads the range limits, two eight-float curve arrays and
 * the trailing T365 values. BackParse on each class rebuilds the same layout, writing floats as
 * two words with the low-order word first. It returns null instead of an array when a member it
 * needs is null.
 */
using System;

namespace torsaTix.Model
{

// ※ SP-710P --- 光透过（TURB）法增益校正检量线参数 ***************************

// 영역１
/// <summary>
///  光透过（TURB）法
/// </summary>
public class SP710P_TurbPara_One
{
    /// <summary>
    /// 増益调整结果的检量线「斜率」
    /// </summary>
    public float Slope;

    /// <summary>
    /// 増益调整结果的检量线「截距」
    /// </summary>
    public float Intercept;

    /// <summary>
    /// 増益调整结果的検出电平
    /// </summary>
    public ushort cS365;

    /// <summary>
    /// cS365时PGA
    /// </summary>
    public ushort S365PGA;

    /// <summary>
    /// 増益调整結果的Blank原点off值
    /// </summary>
    public float s365dDI;

    /// <summary>
    /// 増益调整用标准液１吸光度
    /// </summary>
    public float CalSo1;

    /// <summary>
    /// 増益调整用标准液２吸光度
    /// </summary>
    public float CalSo2;

    /// <summary>
    /// 増益调整用标准液１响应AD值
    /// </summary>
    public ushort CalAD1;

    /// <summary>
    /// 増益调整用标准液２响应AD值
    /// </summary>
    public ushort CalAD2;

    /// <summary>
    /// 自动电平调整的最小电平设定值
    /// </summary>
    public ushort AutoMin;

    /// <summary>
    /// 自动电平调整的最大电平设定值
    /// </summary>
    public ushort AutoMax;

    /// <summary>
    /// 검출电平变更阀值
    /// </summary>
    public ushort ChangeLimit;

    /// <summary>
    /// 预留
    /// </summary>
    public ushort[] Rsv = new ushort[3];

    /// <summary>
    /// Used only to recreate Rsv when it is null. Its three words fill 17 to 19, bringing the
    /// region to 20.
    /// </summary>
    const int RsvNum = 3;

    /// <summary>
    /// 解析
    /// </summary>
    /// <param name="response">响应</param>
    /// <returns>result</returns>
    public bool Parse(ushort[] response)
    {
        if (response == null)
            return (false);

        // A null or too-short response returns false before any field changes; true means all 20
        // words were read.
        if (response.Length < GetLength())
            return (false);

        // Each float uses the higher index as the high-order word: Slope is words 0 and 1,
        // Intercept 2 and 3, and s365dDI 6 and 7.
        Slope = Modbus.Utility.ModbusUtility.GetSingle(response[1], response[0]);
        Intercept = Modbus.Utility.ModbusUtility.GetSingle(response[3], response[2]);
        cS365 = response[4];
        S365PGA = response[5];
        s365dDI = Modbus.Utility.ModbusUtility.GetSingle(response[7], response[6]);
        CalSo1 = Modbus.Utility.ModbusUtility.GetSingle(response[9], response[8]);
        CalSo2 = Modbus.Utility.ModbusUtility.GetSingle(response[11], response[10]);

        CalAD1 = response[12];
        CalAD2 = response[13];
        AutoMin = response[14];
        AutoMax = response[15];

        ChangeLimit = response[16];

        if (Rsv == null)
            Rsv = new ushort[RsvNum];

        for (int i = 0; i < Rsv.Length; i++)
        {
            // The reserved words start right after ChangeLimit at word 16. With three entries they
            // use words 17, 18 and 19, the last word GetLength allows.
            Rsv[i] = response[17 + i];
         }

        return (true);
    }

    /// <summary>
    /// 设定解析
    /// </summary>
    /// <returns>parse后的ushort数据</returns>
    public ushort[] BackParse()
    {
        ushort[] back = new ushort[GetLength()];
        byte[] b;

        b = BitConverter.GetBytes(Slope);
        // On a little-endian host, bytes 0 and 1 from BitConverter form the low-order word, which
        // goes at the lower index so Parse reads it back unchanged.
        back[0] = (ushort)((b[1] << 8) + b[0]);
        back[1] = (ushort)((b[3] << 8) + b[2]);

        b = BitConverter.GetBytes(Intercept);
        back[2] = (ushort)((b[1] << 8) + b[0]);
        back[3] = (ushort)((b[3] << 8) + b[2]);

        back[4] = cS365;
        back[5] = S365PGA;

        b = BitConverter.GetBytes(s365dDI);
        back[6] = (ushort)((b[1] << 8) + b[0]);
        back[7] = (ushort)((b[3] << 8) + b[2]);

        b = BitConverter.GetBytes(CalSo1);
        back[8] = (ushort)((b[1] << 8) + b[0]);
        back[9] = (ushort)((b[3] << 8) + b[2]);
        b = BitConverter.GetBytes(CalSo2);
        back[10] = (ushort)((b[1] << 8) + b[0]);
        back[11] = (ushort)((b[3] << 8) + b[2]);

        back[12] = CalAD1;
        back[13] = CalAD2;
        back[14] = AutoMin;
        back[15] = AutoMax;
        back[16] = ChangeLimit;

        if (Rsv == null)
            return null;
        for (int i = 0; i < Rsv.Length; i++)
        {
            back[17 + i] = Rsv[i];
        }

        return (back);
    }

    /// <summary>
    /// 请求最小い相当数
    /// </summary>
    /// <returns>い相当数</returns>
    public static ushort GetLength()
    {
        return 20;
    }
}


/// <summary>
/// Groups three calibration regions with shared range and curve data; the region order in the word
/// array is Low, Mid, High.
/// </summary>
public class SP710P_TurbPara
{
    /// <summary>
    /// 영역１
    /// </summary>
    public SP710P_TurbPara_One Low;

    /// <summary>
    /// 영역２
    /// </summary>
    public SP710P_TurbPara_One Mid;

    /// <summary>
    /// 영역３
    /// </summary>
    public SP710P_TurbPara_One High;

    /// <summary>
    /// 测量范围的下限值
    /// </summary>
    public float MinValue;

    /// <summary>
    /// 测量范围的上限值
    /// </summary>
    public float MaxValue;

    /// <summary>
    /// 増益调整前的原点检量线参数
    /// </summary>
    public float [] originScmp = new float[8];

    /// <summary>
    /// 増益调整结果的检量线参数
    /// </summary>
    public float [] gainIndexV = new float[8];

    /// <summary>
    /// s365dOff
    /// </summary>
    public float s365dOff;

    /// <summary>
    /// cT365.
    /// </summary>
    public ushort cT365;

    /// <summary>
    /// T365PGA.
    /// </summary>
    public ushort T365PGA;

    /// <summary>
    /// 解析
    /// </summary>
    /// <param name="response">响应</param>
    /// <returns>result</returns>
    public bool Parse(ushort[] response)
    {
        int itemp = 0;

        if (response == null)
            return (false);

        if (response.Length < GetLength())
            return (false);

        //解析
        itemp = 0;
        // One 20-word buffer serves all three regions. Reuse works because
        // SP710P_TurbPara_One.Parse copies each word into the region's own fields and Rsv array.
        ushort[] oneScmp = new ushort[SP710P_TurbPara_One.GetLength()];
        for (int i = 0; i < SP710P_TurbPara_One.GetLength(); i++)
            oneScmp[i] = response[i + itemp];
        Low = new SP710P_TurbPara_One();
        // The bool from each region's Parse is not checked. It can only be true here, since the
        // buffer is non-null and exactly 20 words long.
        Low.Parse(oneScmp);

        itemp += SP710P_TurbPara_One.GetLength();
        for (int i = 0; i < SP710P_TurbPara_One.GetLength(); i++)
            oneScmp[i] = response[i + itemp];
        Mid = new SP710P_TurbPara_One();
        Mid.Parse(oneScmp);

        itemp += SP710P_TurbPara_One.GetLength();
        for (int i = 0; i < SP710P_TurbPara_One.GetLength(); i++)
            oneScmp[i] = response[i + itemp];
        High = new SP710P_TurbPara_One();
        High.Parse(oneScmp);

        itemp += SP710P_TurbPara_One.GetLength();
        // After three regions itemp is 60, so MinValue is read from words 60 and 61 and MaxValue
        // from words 62 and 63.
        MinValue = Modbus.Utility.ModbusUtility.GetSingle(response[itemp + 1], response[itemp]);
        itemp += 2;
        MaxValue = Modbus.Utility.ModbusUtility.GetSingle(response[itemp + 1], response[itemp]);
        itemp += 2;

        if (originScmp == null)
            originScmp = new float[8];
        for (int i = 0; i < originScmp.Length; i++)
        {
            originScmp[i] = Modbus.Utility.ModbusUtility.GetSingle(response[itemp + 1 + i * 2], response[itemp + i * 2]);
        }
        // itemp advances by the arrays' actual lengths, so the layout matches GetLength only while
        // originScmp and gainIndexV keep eight entries each. With eight entries, originScmp spans
        // words 64 to 79 and gainIndexV words 80 to 95.
        itemp += originScmp.Length * 2;
        if (gainIndexV == null)
            gainIndexV = new float[8];
        for (int i = 0; i < gainIndexV.Length; i++)
        {
            gainIndexV[i] = Modbus.Utility.ModbusUtility.GetSingle(response[itemp + 1 + i * 2], response[itemp + i * 2]);
        }
        itemp += gainIndexV.Length * 2;

        s365dOff = Modbus.Utility.ModbusUtility.GetSingle(response[itemp + 1], response[itemp]);
        itemp += 2;
        // s365dOff used words 96 and 97, so cT365 and T365PGA take the last two words, 98 and 99.
        cT365 = response[itemp++];
        T365PGA = response[itemp++];

        return (true);
    }

    /// <summary>
    /// 设定解析
    /// </summary>
    /// <returns>parse后的ushort数据</returns>
    public ushort[] BackParse()
    {
        ushort[] back = new ushort[GetLength()];
        int itemp = 0;
        byte[] b;

        // Each null check returns before the array is handed out, so the method returns either
        // null or an array with every word filled.
        if (Low == null)
            return null;
        ushort[] oneScmp = Low.BackParse();
        for (int i = 0; i < oneScmp.Length; i++)
            back[i + itemp] = oneScmp[i];
        itemp += oneScmp.Length;
        if (Mid == null)
            return null;
        oneScmp = Mid.BackParse();
        if (High == null)
            return null;
        for (int i = 0; i < oneScmp.Length; i++)
            back[i + itemp] = oneScmp[i];
        itemp += oneScmp.Length;
        oneScmp = High.BackParse();
        for (int i = 0; i < oneScmp.Length; i++)
            back[i + itemp] = oneScmp[i];
        itemp += oneScmp.Length;

        b = BitConverter.GetBytes(MinValue);
        back[itemp++] = (ushort)((b[1] << 8) + b[0]);
        back[itemp++] = (ushort)((b[3] << 8) + b[2]);
        b = BitConverter.GetBytes(MaxValue);
        back[itemp++] = (ushort)((b[1] << 8) + b[0]);
        back[itemp++] = (ushort)((b[3] << 8) + b[2]);

        if (originScmp == null)
            return null;
        for (int i = 0; i < originScmp.Length; i++)
        {
            b = BitConverter.GetBytes(originScmp[i]);
            back[itemp + i * 2] = (ushort)((b[1] << 8) + b[0]);
            back[itemp + i * 2 + 1] = (ushort)((b[3] << 8) + b[2]); ;
        }
        itemp += originScmp.Length * 2;
        if (gainIndexV == null)
            return null;
        for (int i = 0; i < gainIndexV.Length; i++)
        {
            b = BitConverter.GetBytes(gainIndexV[i]);
            back[itemp + i * 2] = (ushort)((b[1] << 8) + b[0]);
            back[itemp + i * 2 + 1] = (ushort)((b[3] << 8) + b[2]); ;
        }
        itemp += gainIndexV.Length * 2;

        b = BitConverter.GetBytes(s365dOff);
        back[itemp++] = (ushort)((b[1] << 8) + b[0]);
        back[itemp++] = (ushort)((b[3] << 8) + b[2]);

        back[itemp++] = cT365;
        back[itemp++] = T365PGA;


        return back;
    }

    /// <summary>
    /// 请求最小い相当数
    /// </summary>
    /// <returns>い相当数</returns>
    public static ushort GetLength()
    {
        // 20 words per region times 3 gives 60. Add 38 for MinValue, MaxValue, the two eight-float
        // arrays and s365dOff (2 + 2 + 16 + 16 + 2), then 1 each for cT365 and T365PGA: 100.
        return (ushort)(SP710P_TurbPara_One.GetLength() * 3 + 38 + 1 + 1);
    }
}
}
