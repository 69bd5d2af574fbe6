using Modbus.Utility;

namespace torsaTix.Model
{
    /// <summary>
    /// Adds nothing to PelvorixDevice.
    /// </summary>
    public class ST700 : PelvorixDevice
    {

    }
}
