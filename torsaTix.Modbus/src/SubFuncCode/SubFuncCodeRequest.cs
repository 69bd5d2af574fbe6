/*
 * Describes a sub-function request message and supplies, for each pair of function code and
 * sub-function code, how many response bytes to expect. The table is static, shared by every
 * instance and filled on the first construction, so GetResponseLength depends on at least one
 * request having been created. Pairs the table lacks raise KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using Modbus.Data;
using Modbus.Message;
using Modbus.Utility;

namespace torsaTix.Modbus.SubFuncCode
{
    public class SubFuncCodeRequest : AbstractModbusMessageWithData<SubFuncCodeRequestData>, IModbusRequest
    {
        /// <summary>
        /// DatalogFuncCode and UpgradeFuncCode are both 0x47, so their table entries differ only in
        /// the sub-function code.
        /// </summary>
        public static byte ClFuncCode = 0x48; //CL file
        public static byte DatalogFuncCode = 0x47; // send datalog file header, send datalog file
        public static byte UpgradeFuncCode = 0x47; // 仪器升级

        // Sub-function codes; the ones sent with the table length match the entries below, the others collide with none.
        public enum ClFuncCode1 : ushort { FunctionGetNumberID = 0x0401, FunctionGetFileID = 0x0402, FunctionConfigBeginID = 0x0403, FunctionSetFileID = 0x0404, FunctionConfigEndID = 0x0405 }
        public enum DatalogFuncCode1 : ushort { FunctionReadInfo = 0x0011, FunctionFileListRead = 0x0012, FunctionFileLogCountRead = 0x0013, FunctionLogRead = 0x0014, FunctionFileClear = 0x0015, FunctionFileDelete = 0x0016 }
        public enum UpgradeFuncCode1 : ushort { FunctionUpdateDownload = 0x0022 }
        public enum LevelLogFuncCode1 : ushort { FunctionInfoID = 0x0019, FunctionDataID = 0x001A }

        private static Dictionary<Tuple<byte, UInt16>, Int32> _funccodeRespLenDictionary; //tuple<funcCode, subFuncCode or subFuncId> respSize

        public override int MinimumFrameSize
        {
            get { return 2; }
        }

        public SubFuncCodeRequest(byte slaveAddress, byte funcCode, UInt16 subFuncCode, SubFuncCodeRequestData data) : base(slaveAddress, funcCode)
        {
            Data = data;
            MessageImpl.SubFunctionCode = subFuncCode;
            if (_funccodeRespLenDictionary == null)
            {
                _funccodeRespLenDictionary = new Dictionary<Tuple<byte, ushort>, int>() { { new Tuple<byte, ushort>(ClFuncCode, 0x0401), 5}, { new Tuple<byte, ushort>(ClFuncCode, 0x0402), 29},
                { new Tuple<byte, ushort>(ClFuncCode, 0x0403), 1}, { new Tuple<byte, ushort>(ClFuncCode, 0x0404), 1},{ new Tuple<byte, ushort>(ClFuncCode, 0x0405), 1},
                { new Tuple<byte, ushort>(DatalogFuncCode, 0x0011), 4}, { new Tuple<byte, ushort>(DatalogFuncCode, 0x0015), 0}, { new Tuple<byte, ushort>(DatalogFuncCode, 0x0018), 0},
                {new Tuple<byte, ushort>(UpgradeFuncCode, 0x0022), 1}, { new Tuple<byte, ushort>(UpgradeFuncCode, 0x0024), 1} };
            }
        }
        public void ValidateResponse(IModbusMessage response)
        {
            
        }
        /// <summary>
        /// Building a request from a received frame is refused by throwing NotSupportedException.
        /// </summary>
        protected override void InitializeUnique(byte[] frame)
        {
            throw new NotSupportedException();
        }
        public int ResponseLength()
        {
            // A request without a sub-function code looks up 0xFFFF, which has no entry, so the
            // lookup throws.
            return SubFuncCodeRequest.GetResponseLength(FunctionCode, MessageImpl.SubFunctionCode.GetValueOrDefault(0xFFFF));
        }

        public static int GetResponseLength(byte funcCode, UInt16 subFuncCode)
        {
            Int32 len = 0;

            // For example, (0x48, 0x0402) gives 29 and (0x47, 0x0015) gives 0. The exception
            // message holds only the function code, not the sub-code.
            if (_funccodeRespLenDictionary.TryGetValue(new Tuple<byte, ushort>(funcCode, subFuncCode), out len))
            {
                return len;
            }
            else
            {
                throw new KeyNotFoundException(funcCode.ToString());
            }
        }
    }
}
