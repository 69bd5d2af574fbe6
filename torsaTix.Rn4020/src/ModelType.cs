/*
 * Enumerates the module kinds Rn4020, Rn4870 and MC17, plus Unknow.
 */
namespace torsaTix.Rn4020
{
    public enum ModelType
    {
        Rn4020,
        Rn4870,
        MC17,
        Unknow
    }
}
