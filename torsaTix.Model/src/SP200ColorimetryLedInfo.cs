/*
 * Splits a 96-word Modbus block into six SP200ColorLed records of 16 words each and parses each
 * slice in turn. LedInfos is replaced only when the block is long enough.
 */
using torsaTix.Model;

namespace torsaTix.Model
{
/// <summary>
/// 比色法LED模块信息
/// </summary>
public class SP200ColorimetryLedInfo
{
    /// <summary>
    /// LED模块数量
    /// │ch1.意义.........LED1频道...for......方法1....使用...频道
    // ch2.意义........LED2频道...for......方法1....使用...频道
    // ch3.意义........LED1频道...for......方法2..1..使用...频道
    // ch4.意义........LED2频道...for......方法2..1..使用...频道
    // ch5.意义........LED1频道...for......方法2..2..使用...频道
    // ch6.意义..........LED2频道...for......方法2..2..使用...频道
    /// </summary>
    public const int LedNum = 6;

    /// <summary>
    /// LED模块信息
    /// </summary>
    public SP200ColorLed[] LedInfos = new SP200ColorLed[LedNum];

    /// <summary>
    /// 请求最小い相当数
    /// </summary>
    /// <returns>い相当数</returns>
    public static ushort GetLength()
    {
        return (ushort)(SP200ColorLed.GetLength() * LedNum);
    }

    /// <summary>
    /// 解析响应
    /// </summary>
    /// <param name="response"></param>
    public void Parse(ushort[] response)
    {
        if (response.Length < (SP200ColorLed.GetLength() * LedNum))
        {
            // A short block returns at once and leaves LedInfos as it was.
            return;
        }

        // parse
        ushort[] buf = new ushort[SP200ColorLed.GetLength()];
        LedInfos = new SP200ColorLed[LedNum];
        for (int i = 0; i < LedNum; i++)
        {
            for (int j = 0; j < buf.Length; j++)
            {
                // LED i takes words i*16 to i*16+15, so the third LED (i = 2) reads words 32 to
                // 47. One buf is reused because SP200ColorLed.Parse copies each word into its own
                // fields.
                buf[j] = response[i * SP200ColorLed.GetLength() + j];
            }
            LedInfos[i] = new SP200ColorLed();
            LedInfos[i].Parse(buf);
        }
    }
}
}
