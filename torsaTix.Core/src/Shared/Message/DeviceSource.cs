/*
 * Enumerates device source kinds with explicit values zero through three.
 */
namespace torsaTix.Shared.Message
{
    public enum DeviceSource
    {
        BLEAdaptor = 0,
        BLEBOX = 1,
        Mable_Box_2 = 2,
        PPP4 = 3,
    }
}
