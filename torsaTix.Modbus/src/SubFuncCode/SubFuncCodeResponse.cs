/*
 * Parses a received sub-function reply frame into a SubFuncCodeResponseData. The sub-code comes
 * from bytes 2–3, the error code from byte 4, and the payload runs from byte 4 up to the last two
 * bytes. A frame that begins with two 'C' bytes is kept whole as the payload, and no error code or
 * address is read from it.
 */
using System;
using Modbus.Data;
using Modbus.Message;
using Modbus.Utility;

namespace torsaTix.Modbus.SubFuncCode
{
    public class SubFuncCodeResponse : AbstractModbusMessageWithData<SubFuncCodeResponseData>
    {
        public SubFuncCodeResponse() { }

        public SubFuncCodeResponse(byte slaveAddress, byte functionCode)
            : base(slaveAddress, functionCode)
        { }

        public override int MinimumFrameSize
        {
            get { return 5; }
        }

        protected override void InitializeUnique(byte[] frame)
        {
            //subfunction code
            if (frame.Length > 3)
                MessageImpl.SubFunctionCode = (UInt16)((frame[2] << 8) + frame[3]);

            Data = new SubFuncCodeResponseData();

            if (frame.Length >= 2 && frame[0] == 'C' && frame[1] == 'C')
            {
                Data.DataBytes = frame;
                return;
            }

            if (frame.Length > 4)
                Data.ErrorCode = frame[4];

            // A zero first byte takes the address from byte 4 instead, the same byte that is read
            // as the error code.
            if (frame[0] > 0)
            {
                Data.SlaveAddress = frame[0];
            }
            else if (frame[0] == 0)
            {
                Data.SlaveAddress = frame[4];
            }
            if (frame.Length > 4)
            {
                // Drops the 4 header bytes and the 2 trailing bytes, so a 10-byte frame gives 4
                // data bytes from indices 4–7 and DataBytes[0] is the error code byte.
                int byteCount = frame.Length - 4 - 2;
                Data.DataBytes = new byte[byteCount];
                Array.Copy(frame, 4, Data.DataBytes, 0, byteCount);
            }
        }
    }
}
