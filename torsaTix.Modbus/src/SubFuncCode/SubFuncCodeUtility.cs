/*
 * Reads two bytes as big-endian: {0x12, 0x34} gives 0x1234 on a little-endian host.
 */
using System;
using System.Runtime.CompilerServices;

namespace torsaTix.Modbus.SubFuncCode
{
    public static class SubFuncCodeUtility
    {
        public static UInt16 ToUint16(byte[] sfcBytes)
        {
            return BitConverter.ToUInt16(new byte[2] { sfcBytes[1], sfcBytes[0] }, 0);
        }
    }
}
