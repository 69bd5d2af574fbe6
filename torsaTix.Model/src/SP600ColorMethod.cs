using System;
namespace torsaTix.Model
{

/// <summary>
/// 比色法参数
/// </summary>
public class SP600ColorMethod
{
    /// <summary>
    /// 方法ID（必须为0或40以上）
    /// </summary>
    public ushort MethodId;

    /// <summary>
    /// 方法名称（最大6字符）
    /// </summary>
    public char [] Name = new char[12];
    public string SName;

    /// <summary>
    /// 成分名称
    /// </summary>
    public char [] Form = new char[8];
    public string SForm;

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
    /// 预留
    /// </summary>
    public ushort[] Rsv = new ushort[9];

    /// <summary>
    /// 请求い相当数
    /// </summary>
    /// <returns>い相当数</returns>
    public static ushort GetLength()
    {
        // 39 words: id, name 6, form 4, AD channel, times 3, zero, sample, six floats 12, unit,
        // and reserved 9.
        return 39;
    }

    /// <summary>
    /// 解析
    /// </summary>
    /// <param name="response">SP Data as word stream</param>
    public void Parse(ushort[] response)
    {
        // A buffer shorter than 39 words is ignored silently, and every field keeps its old value.
        if (response.Length < GetLength())
        {
            return;
        }

        MethodId = response[0];

        // Words 1 to 6 hold up to twelve name bytes. Words 7 to 10 hold the eight component bytes
        // that follow.
        byte[] name = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 1, 6);
        for(int i = 0; i< name.Length; i++)
        {
            Name[i] = (char)name[i];
        }
        SName = new string(Name).TrimEnd('\0');

        byte[] form = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 7, 4);
        for(int i = 0; i < form.Length; i++)
        {
            Form[i] = (char)form[i];
        }
        SForm = new string(Form).TrimEnd('\0');

        AdChannel = response[11];
        for(int i=0; i<Time.Length; i++)
        {
            Time[i] = response[12 + i];
        }
        ZeroValue = response[15];
        SampleValue = response[16];
        // Floats start at word 17 and take two words each, low word first, through word 28.
        Max = Modbus.Utility.ModbusUtility.GetSingle(response[18], response[17]);
        Slope = Modbus.Utility.ModbusUtility.GetSingle(response[20], response[19]);
        Intercept = Modbus.Utility.ModbusUtility.GetSingle(response[22], response[21]);
        DefSlope = Modbus.Utility.ModbusUtility.GetSingle(response[24], response[23]);
        DefIntercept = Modbus.Utility.ModbusUtility.GetSingle(response[26], response[25]);
        Absb = Modbus.Utility.ModbusUtility.GetSingle(response[28], response[27]);
        UnitId = response[29];

        for (int i = 0; i < Rsv.Length; i++)
        {
            // The reserved block is words 30 to 38, the end of the 39-word record.
            Rsv[i] = response[30 + i];
        }
    }
}
}
