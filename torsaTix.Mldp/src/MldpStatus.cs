/*
 * Lists the connection and device states a link can report; ConnectionLost carries a Text
 * attribute giving its display label.
 */
using torsaTix.Model;

namespace torsaTix.Mldp
{
    public enum MldpStatus
    {
        Unknown = 0,
        Broadcast,
        Connected,
        Connecting,
        Activated,
        Ready,
        Bootloader,
        Disconnected,
        [Text("Connection Lost")]
        ConnectionLost,
        NotReachable,
        Online,
        Sensor,
        BOOT_UPDATE,
        IDLE,
        端不可用,
        设备已连接,
        主机已连接,
    }
}
