using Plugin.BLE.Abstractions.Extensions;
using Plugin.BLE.Abstractions.Contracts;

namespace torsaTix.Mldp
{
    public static class Bluetooth
    {
        /// <summary>
        /// Returns the last 6 bytes of the device Id as hex, e.g. an Id ending 00-11-22-33-44-55
        /// gives those 6 bytes in that order.
        /// </summary>
        public static string MacAddress(this IDevice device)
        {
            // the first 10 bytes are always zero, we have to skip those
            var address = new byte[6];
            System.Array.Copy(device.Id.ToByteArray(), 10, address, 0, 6);
            return address.ToHexString();
        }
    }
}
