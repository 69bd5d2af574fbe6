/*
 * Four slave modes valued 1 to 4; default 0 matches no member.
 */
namespace torsaTix.Modbus
{
    public enum SlaveMode
    {
        Bootloader = 1,
        App = 2,
        BleBox = 3,
        SFCBOOT = 4
    }
}
