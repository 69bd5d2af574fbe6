using System.Text;
using torsaTix.Model;

namespace torsaTix.Model
{
    /// <summary>
    /// Holds only the arrays and counts. The arrays are allocated at their maximum sizes, but the
    /// elements are left null.
    /// </summary>
    public class SP800ColorMethodPara
    {
        //已登录比色法数
        public ushort Num1;

        //已登录双波长比色法数（C）
        public ushort Num2;

        //已登录3波长比色法数（C）
        public ushort Num3;

        //已登录多比色法数（C）
        public ushort Num4;

        //所有已登录比色法数上限，现在是64
        public static ushort GetColorMethodMaxNumber()
        {
            // This limit sets the length of ColorMethod.
            return 64;
        }

        //已登录比色法数组。总计64个，最多64个
        public SP910Method[] ColorMethod = new SP910Method[GetColorMethodMaxNumber()];

        //已登录双波长比色法数组。最多ColorMative20个。发送单位8项
        public SP910Method_2LED[] Color2Method = new SP910Method_2LED[20];

        //已登录3波长比色法数组。最多ColorMative20个。发送单位8项
        public SP910Method_3LED[] ColorTMethod = new SP910Method_3LED[20];

        //已登录多比色法数组。最多ColorMative64个。发送单位8项
        public SP910Method[] ColorMethod4 = new SP910Method[64];

        //LED自动电平调整设定
        public SP910MinMax[] LedAutoCurrent = new SP910MinMax[11];

        //LED当前电平
        public ushort[] LedCurrent = new ushort[11];

        //LED与PD的对应
        public byte[] LedToPdMap = new byte[11];

        //预留
        public byte[] Rsv = new byte[5];
    }

    /// <summary>
/// SP-910P PTSA参数（所有）
/// </summary>
public class SP910PtsaProduct
{
    /// <summary>
    /// 测量物质名称为半角ASCII码8字符以内
    /// </summary>
    public string ProductName;

    /// <summary>
    /// 标准物质吸光度=效还算系数×测量值
    /// </summary>
    public float ProductFactor;

    /// <summary>
    /// 解析
    /// </summary>
    /// <param name="response">响应</param>
    public void Parse(ushort[] response)
    {
        // The name takes words 0 to 7, and the factor follows as a two-word float at words 8 and
        // 9, low word first.
        ProductName = Modbus.Utility.ModbusUtility.GetString(response, 0, 8);
        ProductFactor = Modbus.Utility.ModbusUtility.GetSingle(response[8 + 1], response[8]);
    }
}

/// <summary>
/// SP-910P PTSA参数（设定）
/// </summary>
public class SP910PtsaParameter
{
    /// <summary>
    /// PTSA斜率校正系数
    /// </summary>
    public float Slope;

    /// <summary>
    /// T1系数
    /// </summary>
    public float T1;

    /// <summary>
    /// T2系数
    /// </summary>
    public float T2;

    /// <summary>
    /// 使用T365对象500-115吸光度时的变换系数
    /// </summary>
    public ushort T365Di;

    /// <summary>
    /// 使用S365对象500-115吸光度时的变换系数
    /// </summary>
    public ushort S365Di;

    /// <summary>
    /// 使用T420对象500-115吸光度时的变换系数
    /// </summary>
    public ushort T420Di;

    /// <summary>
    /// 使用S420对象500-115吸光度时的变换系数
    /// </summary>
    public ushort S420Di;

    /// <summary>
    /// T365 LED个数
    /// </summary>
    public byte T365LedNum;

    /// <summary>
    /// T365 LED个数使用的PD数
    /// </summary>
    public byte T365LedPdNum;

    /// <summary>
    /// T365 LED电平
    /// </summary>
    public ushort T365LedCurrent;

    /// <summary>
    /// S365 LED个数
    /// </summary>
    public byte S365LedNum;

    /// <summary>
    /// S365 LED个数使用的PD数
    /// </summary>
    public byte S365LedPdNum;

    /// <summary>
    /// S365 LED电平
    /// </summary>
    public ushort S365LedCurrent;

    /// <summary>
    /// T420 LED个数
    /// </summary>
    public byte T420LedNum;

    /// <summary>
    /// T420 LED个数使用的PD数
    /// </summary>
    public byte T420LedPdNum;

    /// <summary>
    /// T420 LED电平
    /// </summary>
    public ushort T420LedCurrent;

    /// <summary>
    /// S420 LED个数
    /// </summary>
    public byte S420LedNum;

    /// <summary>
    /// S420 LED个数使用的PD数
    /// </summary>
    public byte S420LedPdNum;

    /// <summary>
    /// S420 LED电平
    /// </summary>
    public ushort S420LedCurrent;

    /// <summary>
    /// 测量范围下限
    /// </summary>
    public float MinRange;

    /// <summary>
    /// 测量范围上限
    /// </summary>
    public float MaxRange;

    /// <summary>
    /// 比色πα螞（「测量原理」=「比纹γ」時）
    /// </summary>
    public float ColorLimit;

    /// <summary>
    /// 光透射法切换阀值
    /// </summary>
    public float TurbLimit;

    /// <summary>
    /// 测量物质名称为半角ASCII码8字符以内
    /// </summary>
    public char[] ProductName = new char[16];
    public string SProductName;

    /// <summary>
    /// 标准物质吸光度=效还算系数×测量值
    /// </summary>
    public float ProductFactor;

    /// <summary>
    /// 预留
    /// </summary>
    public ushort[] Rsv = new ushort[8];

    /// <summary>
    /// T365 LED自动电平调整最小值
    /// </summary>
    public ushort T365AutoCurrentMin;

    /// <summary>
    /// T365 LED自动电平调整最大值
    /// </summary>
    public ushort T365AutoCurrentMax;

    /// <summary>
    /// S365 LED自动电平调整最小值
    /// </summary>
    public ushort S365AutoCurrentMin;

    /// <summary>
    /// S365 LED自动电平调整最大值
    /// </summary>
    public ushort S365AutoCurrentMax;

    /// <summary>
    /// T420 LED自动电平调整最小值
    /// </summary>
    public ushort T420AutoCurrentMin;

    /// <summary>
    /// T420 LED自动电平调整最大值
    /// </summary>
    public ushort T420AutoCurrentMax;

    /// <summary>
    /// S420 LED自动电平调整最小值
    /// </summary>
    public ushort S420AutoCurrentMin;

    /// <summary>
    /// S420 LED自动电平调整最大值
    /// </summary>
    public ushort S420AutoCurrentMax;

    /// <summary>
    /// 解析
    /// </summary>
    /// <param name="response"></param>
    public void Parse(ushort[] response)
    {
        // Needs 52 words. The last field read is the reserved block at words 44 to 51.
        if (response.Length < 52)
        {
            return;
        }

        // Floats take two words each, low word first.
        Slope = Modbus.Utility.ModbusUtility.GetSingle(response[1], response[0]);
        T1 = Modbus.Utility.ModbusUtility.GetSingle(response[3], response[2]);
        T2 = Modbus.Utility.ModbusUtility.GetSingle(response[5], response[4]);
        T365Di = response[6];
        S365Di = response[7];
        T420Di = response[8];
        S420Di = response[9];

        // Each LED word packs two bytes: the LED count in the low byte and the PD count in the
        // high byte.
        T365LedNum = (byte)(response[10] & 0xff);
        T365LedPdNum = (byte)((response[10] >> 8) & 0xff);
        T365LedCurrent = response[11];
        S365LedNum = (byte)(response[12] & 0xff);
        S365LedPdNum = (byte)((response[12] >> 8) & 0xff);
        S365LedCurrent = response[13];
        T420LedNum = (byte)(response[14] & 0xff);
        T420LedPdNum = (byte)((response[14] >> 8) & 0xff);
        T420LedCurrent = response[15];
        S420LedNum = (byte)(response[16] & 0xff);
        S420LedPdNum = (byte)((response[16] >> 8) & 0xff);
        S420LedCurrent = response[17];

        // The four range and limit floats take words 18 to 25.
        MinRange = Modbus.Utility.ModbusUtility.GetSingle(response[19], response[18]);
        MaxRange = Modbus.Utility.ModbusUtility.GetSingle(response[21], response[20]);
        ColorLimit = Modbus.Utility.ModbusUtility.GetSingle(response[23], response[22]);
        TurbLimit = Modbus.Utility.ModbusUtility.GetSingle(response[25], response[24]);

        // Words 26 to 33 give sixteen bytes, which fill the sixteen-slot ProductName array.
        byte[] sProductName = Modbus.Utility.ModbusUtility.GetAsciiBytes(response, 26, 8);
        for (int i = 0; i < sProductName.Length; i++)
        {
            ProductName[i] = (char)sProductName[i];
        }
        SProductName = Modbus.Utility.ModbusUtility.ConvertCharToString(ProductName);

        // The factor takes words 34 and 35. The automatic current limits follow at words 36 to 43,
        // in min and max pairs for each LED.
        ProductFactor = Modbus.Utility.ModbusUtility.GetSingle(response[34 + 1], response[34]);

        T365AutoCurrentMin = response[36];
        T365AutoCurrentMax = response[37];
        S365AutoCurrentMin = response[38];
        S365AutoCurrentMax = response[39];
        T420AutoCurrentMin = response[40];
        T420AutoCurrentMax = response[41];
        S420AutoCurrentMin = response[42];
        S420AutoCurrentMax = response[43];

        for (int i = 0; i < Rsv.Length; i++)
        {
            Rsv[i] = response[44 + i];
        }
    }
}
}
