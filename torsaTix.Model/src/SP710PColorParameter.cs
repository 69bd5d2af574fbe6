/*
 * Holds one SP710P colorimetric method as 33 Modbus words and converts it both ways. Parse and
 * BackParse walk the same layout with a running word cursor c, so fields must stay in the same
 * order in both, and GetLength must equal the cursor's final value. Floats take two words,
 * low-order word first.
 */
using System;
namespace torsaTix.Model
{

/// <summary>
/// 比色参数
/// </summary>
public class SP710PColorParameter
{
    /// <summary>
    /// 方法ID（必须为0或40以上）
    /// </summary>
    public ushort MethodId;

    /// <summary>
    /// 方法名称（最大6字符）
    /// </summary>
    public char [] Name = new char[12];
    /// <summary>
    /// Parse derives SName from Name with trailing NUL characters trimmed. BackParse writes Name,
    /// not SName, so editing SName alone changes nothing in the returned array.
    /// </summary>
    public string SName;

    /// <summary>
    /// 유フlAD使用Channel
    /// </summary>
    public ushort AdChannel;

    /// <summary>
    /// 反应时间（秒）（50-250秒为测定时间,251秒仅AD测定无测值显示）
    /// </summary>
    public ushort[] Time = new ushort[3];

    /// <summary>
    /// LED波长
    /// </summary>
    public string LedWave;

    /// <summary>
    /// 测定原点AD值
    /// </summary>
    public ushort ZeroValue;

    /// <summary>
    /// 测定原点标准液
    /// </summary>
    public ushort SampleValue;

    /// <summary>
    /// 测量范围
    /// </summary>
    public float Max;

    /// <summary>
    /// 斜率系数
    /// </summary>
    public float Slope;

    /// <summary>
    /// 截距系数
    /// </summary>
    public float Intercept;

    /// <summary>
    /// 默认斜率系数 
    /// </summary>
    public float DefSlope;

    /// <summary>
    /// 默认截距系数
    /// </summary>
    public float DefIntercept;
    
    /// <summary>
    /// Absb控制数值（0-3.0）
    /// </summary>
    public float Absb;

    /// <summary>
    /// 单位
    /// </summary>
    public ushort UnitId;

    /// <summary>
    /// Worklamp输出电流
    /// </summary>
    public ushort Current;
    
    /// <summary>
    /// 受光元件PGA值
    /// </summary>
    public ushort PGA;

    /// <summary>
    /// 预留
    /// </summary>
    public ushort[] Rsv = new ushort[5];

    
    /// <summary>
    /// 设定解析
    /// </summary>
    /// <param name="response">Modbus响应数据</param>
    public void Parse(ushort[] response)
    {
        if (response.Length < GetLength())
        {
            // A response shorter than 33 words leaves every field as it was.
            return;
        }

        ushort c = 0;
        MethodId = response[c++];
        byte[] name = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, c, 6);
        for(int i = 0; i< name.Length; i++)
        {
            Name[i] = (char)name[i];
        }
        SName = new string(Name).TrimEnd('\0');
        // c advances one word per two bytes returned, so the 12 bytes of a six-word name move it
        // from 1 to 7, where AdChannel sits.
        c += (ushort)(name.Length / 2);
        AdChannel = response[c++];
        for(int i=0; i<Time.Length; i++)
        {
            Time[i] = response[c + i];
        }
        c += (ushort)Time.Length;
        ZeroValue = response[c++];
        SampleValue = response[c++];
        // From here c is 13, and the six floats occupy words 13 to 24, each read with the higher
        // index as the high-order word.
        Max = Modbus.Utility.ModbusUtility.GetSingle(response[c+1], response[c]);
        c += 2;
        Slope = Modbus.Utility.ModbusUtility.GetSingle(response[c + 1], response[c]);
        c += 2;
        Intercept = Modbus.Utility.ModbusUtility.GetSingle(response[c + 1], response[c]);
        c += 2;
        DefSlope = Modbus.Utility.ModbusUtility.GetSingle(response[c + 1], response[c]);
        c += 2;
        DefIntercept = Modbus.Utility.ModbusUtility.GetSingle(response[c + 1], response[c]);
        c += 2;
        Absb = Modbus.Utility.ModbusUtility.GetSingle(response[c + 1], response[c]);
        c += 2;
        UnitId = response[c++];
        Current = response[c++];
        PGA = response[c++];
        for (int i = 0; i < Rsv.Length; i++)
        {
            Rsv[i] = response[c + i];
        }
        // c ends at 33, equal to GetLength, so a field added here needs GetLength raised to match.
        c += (ushort)Rsv.Length;
    }
    
    /// <summary>
    /// 逆解析
    /// </summary>
    /// <returns></returns>
    public ushort[] BackParse()
    {
        ushort[] response = new ushort[GetLength()];
        ushort c = 0;
        response[c++] = MethodId;
        
        byte[] d;
        for (int i = 0; i < Name.Length / 2; i++)
        {
            // Each word holds two characters, with the even-indexed one in the low byte: a name
            // starting "AB" gives 0x4241 for the first word.
            response[c + i] = (ushort)((Name[i * 2 + 1] << 8) + Name[i * 2]);
        }
        c += (ushort)(Name.Length / 2);

        response[c++] = AdChannel;

        for (int i = 0; i < Time.Length; i++)
        {
            response[c + i] = Time[i];
        }
        c += (ushort)Time.Length;
        
        response[c++] = ZeroValue;
        response[c++] = SampleValue;
        d = BitConverter.GetBytes(Max);
        // BitConverter gives host byte order, so on a little-endian machine d[0] is the least
        // significant byte. The first word written is then the low-order half, matching how Parse
        // reads floats: 1.0f (0x3F800000) becomes 0x0000 followed by 0x3F80.
        response[c++] = (ushort)((d[1] << 8) + d[0]);response[c++] = (ushort)((d[3] << 8) + d[2]);
        d = BitConverter.GetBytes(Slope);
        response[c++] = (ushort)((d[1] << 8) + d[0]);response[c++] = (ushort)((d[3] << 8) + d[2]);
        d = BitConverter.GetBytes(Intercept);
        response[c++] = (ushort)((d[1] << 8) + d[0]);response[c++] = (ushort)((d[3] << 8) + d[2]);
        d = BitConverter.GetBytes(DefSlope);
        response[c++] = (ushort)((d[1] << 8) + d[0]);response[c++] = (ushort)((d[3] << 8) + d[2]);
        d = BitConverter.GetBytes(DefIntercept);
        response[c++] = (ushort)((d[1] << 8) + d[0]);response[c++] = (ushort)((d[3] << 8) + d[2]);
        d = BitConverter.GetBytes(Absb);
        response[c++] = (ushort)((d[1] << 8) + d[0]);response[c++] = (ushort)((d[3] << 8) + d[2]);
        // UnitId, Current and PGA land at words 25, 26 and 27, and the five reserved words fill 28
        // to 32.
        response[c++] = UnitId;
        response[c++] = Current;
        response[c++] = PGA;

        for (int i = 0; i < Rsv.Length; i++)
        {
            response[c + i] = Rsv[i];
        }
        c += (ushort)Rsv.Length;

        return response;
    }

    /// <summary>
    /// 请求い相当数を解析
    /// </summary>
    /// <returns>い相当数</returns>
    public static ushort GetLength()
    {
        return 33;
    }
}
}
