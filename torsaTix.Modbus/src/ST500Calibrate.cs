/*
 * Four calibration commands valued 1 to 4; default 0 matches no member.
 */
namespace torsaTix.Modbus
{
    public enum ST500Calibrate
    {
        Reset = 1,
        Update = 2,
        Slope = 3,
        Zero = 4
    }
}
