/*
 * Immutable message naming a device by ProductId and serial number. Unlike the MvxMessage
 * payloads, it has no sender and no MvxMessage base.
 */
using torsaTix.Model;

namespace torsaTix.Shared.Messages
{
    public class DisconnectDeviceMessage
    {
        public ProductId ProductId { get; private set; }
        public string SerialNumber { get; private set; }

        public DisconnectDeviceMessage(ProductId id, string sn)
        {
            ProductId = id;
            SerialNumber = sn;
        }
    }
}
