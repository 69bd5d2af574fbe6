/*
 * Plain message object carrying one device Guid, set at construction but still writable.
 */
using System;

namespace torsaTix.Shared.Message
{
    public class ConnectionLostMessage
    {
        public ConnectionLostMessage(Guid guid)
        {
            DeviceGuid = guid;
        }

        public Guid DeviceGuid { get; set; }
    }
}
