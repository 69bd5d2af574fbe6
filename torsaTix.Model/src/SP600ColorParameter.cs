using torsaTix.Model;

namespace torsaTix.Model
{
/// <summary>
/// SP-600比色参数
/// </summary>
public class SP600ColorParameter
{
    /// <summary>
    /// 定量范围的下限值T-NH3-365
    /// </summary>
    public ushort CRangeT365Min;

    /// <summary>
    /// 定量范围的上限值T-NH3-365
    /// </summary>
    public ushort CRangeT365Max;

    /// <summary>
    /// 定量范围的下限值S-NH3-365
    /// </summary>
    public ushort CRangeS365Min;

    /// <summary>
    /// 定量范围的上限值S-NH3-365
    /// </summary>
    public ushort CRangeS365Max;

    /// <summary>
    /// 定量范围的下限值T-NH3-420
    /// </summary>
    public ushort CRangeT420Min;

    /// <summary>
    /// 定量范围的上限值T-NH3-420
    /// </summary>
    public ushort CRangeT420Max;

    /// <summary>
    /// 定量范围的下限值S-NH3-420
    /// </summary>
    public ushort CRangeS420Min;

    /// <summary>
    /// 定量范围的上限值S-NH3-420
    /// </summary>
    public ushort CRangeS420Max;

    /// <summary>
    /// 当前的比色法-T-NH3-365
    /// </summary>
    public ushort cT365;

    /// <summary>
    /// 当前的比色法-S-NH3-365
    /// </summary>
    public ushort cS365;

    /// <summary>
    /// 当前的比色法-T-NH3-420
    /// </summary>
    public ushort cT420;

    /// <summary>
    /// 当前的比色法-S-NH3-420
    /// </summary>
    public ushort cS420;

    /// <summary>
    /// 设定值比色法ID
    /// </summary>
    public ushort CurMethodId;

    /// <summary>
    /// 登录比色法数
    /// </summary>
    public ushort MethodNum;

    /// <summary>
    /// 预留
    /// </summary>
    public ushort[] Rsv = new ushort[16];

    /// <summary>
    /// 比色法登录最大数
    /// </summary>
    private const int MAX_COLORIMETRIC_METHOD = 8;    // 一次最大数为8个

    /// <summary>
    /// ･、カ卞ﾟ
    /// </summary>
    public SP600ColorMethod[] Method;

    /// <summary>
    /// 请求最小い相当数
    /// </summary>
    /// <returns>い相当数</returns>
    public static ushort GetMinLength()
    {
        // The fixed header is 30 words: ranges 8, current methods 4, current id 1, reserved 16,
        // and method count 1. Method records follow from word 30.
        return 30;
    }

    /// <summary>
    /// 解析
    /// </summary>
    /// <param name="response">响应い</param>
    public void Parse(ushort[] response)
    {
        // A response shorter than the header is ignored, and all fields keep their previous
        // values.
        if (response.Length < GetMinLength())
        {
            return;
        }

        // calculate length
        int len;

        // parse
        CRangeT365Min = response[0];
        CRangeT365Max = response[1];
        CRangeS365Min = response[2];
        CRangeS365Max = response[3];
        CRangeT420Min = response[4];
        CRangeT420Max = response[5];
        CRangeS420Min = response[6];
        CRangeS420Max = response[7];
        cT365 = response[8];
        cS365 = response[9];
        cT420 = response[10];
        cS420 = response[11];
        CurMethodId = response[12];
        for (int i = 0; i < Rsv.Length; i++)
        {
            Rsv[i] = response[13 + i];
        }

        // The count is stored as received. It is not used to decide how many method records are
        // parsed.
        MethodNum = response[29];

        // The number of method records comes only from the leftover length. For example, a
        // 108-word response has 78 extra words, giving 2 records. A 120-word response also gives
        // 2, because the 12-word tail is dropped.
        len = response.Length - GetMinLength();
        // With less than one full record after the header, Method is not reassigned and keeps its
        // earlier value, which may be null.
        if (len >= SP600ColorMethod.GetLength())
        {
            int num, off;
            num = len / SP600ColorMethod.GetLength();
            Method = new SP600ColorMethod[num];

            for (int i = 0; i < num; i++)
            {
                // get current buffer
                ushort[] buf = new ushort[SP600ColorMethod.GetLength()];
                off = i * buf.Length;
                for (int j = 0; j < buf.Length; j++)
                {
                    // Each record is copied out at header offset 30 plus i × 39.
                    buf[j] = response[30 + off + j];
                }

                // parse
                Method[i] = new SP600ColorMethod();
                Method[i].Parse(buf);
            }
        }
    }
}
}
