/*
 * Holds a caller's buffer and the byte count WriteReadAsync reads into it; ReadCount starts at 0.
 */
namespace torsaTix.Rn4020
{
    public class SerialPortResponse
    {
        public byte[] Bytes { get; set; }
        public int ReadCount { get; set; }
        public SerialPortResponse(byte[] bytes)
        {
            Bytes = bytes;
            ReadCount = 0;
        }
    }
}
