/*
 * Holds the raw payload bytes of a sub-function message and offers writers that place numbers and
 * names into it at fixed offsets. NetworkBytes returns the same array, and ByteCount is its length
 * cast to a byte, so lengths above 255 wrap.
 */
using Modbus.Data;
using System;
using System.Text;
using torsaTix.Model;
using torsaTix.Model.Solrario;

namespace torsaTix.Modbus.SubFuncCode
{
    public class SubFuncCodeRequestData : IModbusMessageDataCollection
    {
        public byte[] DataBytes { get; set; }

        public SubFuncCodeRequestData()
        {
            this.DataBytes = null;
        }

        public SubFuncCodeRequestData(int number)
        {
            this.DataBytes = new byte[4];
            FromInt32(0, number);
        }

        public SubFuncCodeRequestData(ClFile clFile)
        {
            // 28 bytes: UTF-8 Pn from offset 0 with 16 bytes of room, then P1, P2 and Factor as
            // 4-byte floats at 16, 20 and 24 in host byte order.
            this.DataBytes = new byte[28];
            Encoding.UTF8.GetBytes(clFile.Pn, 0, clFile.Pn.Length, DataBytes, 0);
            Array.Copy(BitConverter.GetBytes(clFile.P1), 0, DataBytes, 16, 4);
            Array.Copy(BitConverter.GetBytes(clFile.P2), 0, DataBytes, 20, 4);
            Array.Copy(BitConverter.GetBytes(clFile.Factor), 0, DataBytes, 24, 4);
        }

        public SubFuncCodeRequestData(byte[] data)
        {
            this.DataBytes = data;
        }

        public byte[] NetworkBytes
        {
            get { return DataBytes; }
        }

        public byte ByteCount
        {
            get { return (byte)(DataBytes == null ? 0 : DataBytes.Length); }
        }

        public void FromUInt16(int offset, UInt16 value)
        {
            var local = BitConverter.GetBytes(value);
            // Swaps BitConverter's host-order bytes, so on a little-endian host the value is
            // stored big-endian: 0x0102 becomes 01 02.
            DataBytes[offset + 1] = local[0];
            DataBytes[offset] = local[1];
        }

        public void FromInt32(int offset, int value)
        {
            var local = BitConverter.GetBytes(value);
            DataBytes[offset + 3] = local[0];
            DataBytes[offset + 2] = local[1];
            DataBytes[offset + 1] = local[2];
            DataBytes[offset] = local[3];
        }

        public void FromFileName(int fileNameLen, string fileName)
        {
            // Writes a two-byte big-endian length prefix, then the UTF-8 name from offset 2.
            // DataBytes must already be large enough to hold both.
            DataBytes[0] = (byte)(fileNameLen >> 8);
            DataBytes[1] = (byte)fileNameLen;
            Encoding.UTF8.GetBytes(fileName, 0, fileName.Length, DataBytes, 2);
        }

        public void FromFileName(string fileName)
        {
            Encoding.UTF8.GetBytes(fileName, 0, fileName.Length, DataBytes, 0);
        }
    }
}
