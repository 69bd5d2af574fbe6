/*
 * Mutable value type reporting an RTU connection's success flag, code and message.
 */
namespace torsaTix.Core.ViewModels
{
    public struct RtuDeviceConnectResult
    {
        public bool Connected;
        public ushort Code;
        public string Message;
    }
}
