using System;

namespace torsaTix.Mldp
{
    /// <summary>
    /// The RN4870 and MC17 entries use the same service UUID, and RN4870_DATA_PRIVATE_CHAR equals
    /// MC17_NOTIFY_CHAR.
    /// </summary>
    public class MldpServiceGuid
    {
        public static Guid MLDP_PRIVATE_SERVICE = Guid.Parse("00035b03-58e6-07dd-021a-08123a000300");
        public static Guid MLDP_DATA_PRIVATE_CHAR = Guid.Parse("00035b03-58e6-07dd-021a-08123a000301");
        public static Guid RN4870_PRIVATE_SERVICE = Guid.Parse("49535343-FE7D-4AE5-8FA9-9FAFD205E455");
        public static Guid RN4870_DATA_PRIVATE_CHAR = Guid.Parse("49535343-1E4D-4BD9-BA61-23C647249616");

        public static Guid MC17_PRIVATE_SERVICE = Guid.Parse("49535343-FE7D-4AE5-8FA9-9FAFD205E455");
        public static Guid MC17_WRITE_CHAR = Guid.Parse("49535343-8841-43f4-a8d4-ecbe34729bb3");
        public static Guid MC17_NOTIFY_CHAR = Guid.Parse("49535343-1e4d-4bd9-ba61-23c647249616");
        /// <summary>
        /// Converts a UUID to a GUID
        /// </summary>
        /// <remarks>
        /// FROM IOS
        /// uuid 128-bit: 23345678-abcd-8765-8b23-523048dc1423
        /// string rep : 2334-5678-ABCD-8765-8B23-523048DC1423      (matches)
        /// data rep   : 23345678 Abcd 8765 8B 23 52 30 48 DC 14 23 (matches)    (MSB first)
        ///
        /// FROM ANDROID
        /// uuid 16-bit: C03F
        /// string rep : 0000C03F-0000-1000-8000-00805f9b34fb
        /// data rep   : 00 00 C0 3F (MSB first)
        ///
        /// Difference between the order of the bytes
        /// Also trailing bytes need to be padded for Android (sample 2 not sent)
        /// </remarks>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public static Guid UuidToGuid(byte[] uuid)
        {
            // Any length other than 16, including empty, returns Guid.Empty; null input throws.
            if (uuid.Length != 16)
            {
                return Guid.Empty;
            }

            byte[] b = new byte[16];
            for (var i = 8; i < 16; i++)
            {
                b[i] = uuid[i];
            }
            // Guid stores its first three fields little-endian, so bytes 0-3, 4-5 and 6-7 are
            // reversed to keep the MSB-first UUID order; bytes 8-15 are copied as is. Example: 23
            // 34 56 78 becomes 78 56 34 23.
            b[3] = uuid[0];
            b[2] = uuid[1];
            b[1] = uuid[2];
            b[0] = uuid[3];
            b[5] = uuid[4];
            b[4] = uuid[5];
            b[7] = uuid[6];
            b[6] = uuid[7];
            return new Guid(b);
        }

        /// <summary>
        /// Reads the whole 16-byte array in reverse: bytes 15-12 form the first field, so input 00
        /// 01 .. 0F gives a Guid starting 0F0E0D0C. Returns object, so callers must cast.
        /// </summary>
        public static object UwpToGuid(byte[] uwpGuid)
        {
            if (uwpGuid.Length != 16)
            {
                return Guid.Empty;
            }

            return new Guid((uwpGuid[15] * 0x1000000) + (uwpGuid[14] * 0x10000)
                + (uwpGuid[13] * 0x100) + uwpGuid[12],
                ((short)((uwpGuid[11] * 0x100) + uwpGuid[10])),
                ((short)((uwpGuid[9] * 0x100) + (uwpGuid[8]))),
                uwpGuid[7],
                uwpGuid[6],
                uwpGuid[5],
                uwpGuid[4],
                uwpGuid[3],
                uwpGuid[2],
                uwpGuid[1],
                uwpGuid[0]);
        }
    }
}
