using torsaTix.Model;

namespace torsaTix.Model
{
/// <summary>
/// LED模块类
/// </summary>
public class SP200ColorLed
{
    /// <summary>
    /// LED模块频道
    /// 0.未使用
    /// 1.LED1频道
    /// 2.LED2频道
    /// </summary>
    public ushort LedNum;

    /// <summary>
    /// MPD频道
    /// </summary>
    public ushort PdCh;

    /// <summary>
    /// 我都电平
    /// </summary>
    public ushort Current;

    /// <summary>
    /// 自动电平调整设定最小值
    /// </summary>
    public ushort AutoMin;

    /// <summary>
    /// 自动电平调整设定最大值
    /// </summary>
    public ushort AutoMax;

    /// <summary>
    /// LED断开受光素子的AD指数
    /// </summary>
    public ushort pd_dark;

    /// <summary>
    /// LED恒明受光素子的AD指数
    /// </summary>
    public ushort pd_ad;

    /// <summary>
    /// Reserved
    /// </summary>
    public ushort[] Rsv = new ushort[9];

    /// <summary>
    /// 请求最小い相当数
    /// </summary>
    /// <returns>i相当数</returns>
    // Names the factory LED table uses for the same words.
    public ushort Index { get; set; }
    public ushort PdNum { get => PdCh; set => PdCh = value; }
    public ushort LedCurrent { get => Current; set => Current = value; }
    public ushort AdMin { get => AutoMin; set => AutoMin = value; }
    public ushort AdMax { get => AutoMax; set => AutoMax = value; }

    public static ushort GetLength()
    {
        // 16 words: seven single-word settings followed by the nine reserved words.
        return 16;
    }

    /// <summary>
    /// 解析响应
    /// </summary>
    /// <param name="response"></param>
    public void Parse(ushort[] response)
    {
        // A buffer shorter than 16 words leaves the previous values in place.
        if (response.Length < GetLength())
        {
            return;
        }
        
        LedNum = response[0];
        PdCh = response[1];
        Current = response[2];
        AutoMin = response[3];
        AutoMax = response[4];
        pd_dark = response[5];
        pd_ad = response[6];
        for (int i = 0; i < Rsv.Length; i++)
        {
            // Reserved words are copied element-wise into the existing array, so the caller's
            // buffer is not kept.
            Rsv[i] = response[7 + i];
        }
    }
}
}
