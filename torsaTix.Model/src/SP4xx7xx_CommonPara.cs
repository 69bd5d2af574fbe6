namespace torsaTix.Model
{
/// <summary>
/// SP4xx7xx系测量公用参数
/// </summary>
public class SP4xx7xx_CommonPara
{
    /// <summary>
    /// PTSA测量 - T - 365
    /// 「S　365T」初期设定值
    /// </summary>
    public static ushort PTSA_Ct365Start = 100;

    /// <summary>
    /// PTSA测量 - T - 365
    /// 「Ｓ　365T」阶梯设定值
    /// </summary>
    public static ushort PTSA_Ct365Step = 50;

    /// <summary>
    /// PTSA测量 - T - 365
    /// 「T365-d」maximum average设定值下限
    /// </summary>
    public static ushort PTSA_T365dMin = 1200;

    /// <summary>
    /// PTSA测量 - T - 365
    /// 「S　365T」maximum average设定值上限
    /// </summary>
    public static ushort PTSA_T365dMax = 1500;

    /// <summary>
    /// PTSA测量 - S - 365
    /// 「Ｓ　365Ｓ」初期设定值
    /// </summary>
    public static ushort PTSA_Cs365Start = 1000;

    /// <summary>
    /// PTSA测量 - S - 365
    /// 「Ｓ　365Ｓ」阶梯设定值
    /// </summary>
    public static ushort PTSA_Cs365Step = 300;

    /// <summary>
    /// PTSA测量 - S - 365
    /// 「S365-d」maximum average设定值下限
    /// </summary>
    public static ushort PTSA_S365dMin = 11000;

    /// <summary>
    /// PTSA测量 - S - 365
    /// 「Ｓ　365Ｓ」「S365-d」maximum average设定值上限
    /// </summary>
    public static ushort PTSA_S365dMax = 9000;

    /// <summary>
    /// PTSA测量 - T - 420
    /// 「Ｓ　420T」初期设定值
    /// </summary>
    public static ushort PTSA_Ct420Start = 100;

    /// <summary>
    /// PTSA测量 - T - 420
    /// 「Ｓ　420T」设阶设定值
    /// </summary>
    public static ushort PTSA_Ct420Step = 30;

    /// <summary>
    /// PTSA测量 - T - 420
    /// 「T420-d」maximum average设定值下限
    /// </summary>
    public static ushort PTSA_T420dMin = 1300;

    /// <summary>
    /// PTSA测量 - T - 420
    /// 「Ｓ　420T」「T420-d」maximum average设定值上限
    /// </summary>
    public static ushort PTSA_T420dMax = 1500;

    /// <summary>
    /// PTSA测量-S-420
    /// 「Ｓ　420Ｓ」初期设定值
    /// </summary>
    public static ushort PTSA_Cs420Start = 1500;

    /// <summary>
    /// PTSA测量-S-420
    /// 「Ｓ　420Ｓ」设阶设定值
    /// </summary>
    public static ushort PTSA_Cs420Step = 300;

    /// <summary>
    /// PTSA测量-S-420
    /// 「S420-d」maximum average设定值下限
    /// </summary>
    public static ushort PTSA_S420dMin = 150;

    /// <summary>
    /// PTSA测量-S-420
    /// 「Ｓ　420Ｓ」「S420-d」maximum average设定值上限
    /// </summary>
    public static ushort PTSA_S420dMax = 500;
}
}
