/*
 * Reads and clears a device's stored level log with sub-function requests under function code 71,
 * sent through a shared ModbusRtuMaster. ReadLevelLogInfor returns the stored record count and the
 * byte length of one record. ReadLevelLogs needs that length and total to slice a batch reply into
 * records, choosing the record type from the ProductId. ClearDatalog erases the log and reports
 * success from a one-byte status.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using torsaTix.Model;
using torsaTix.Model.SubFuncCode;

namespace torsaTix.Modbus
{
    // ReSharper disable once InconsistentNaming
    public class CorrosionLevelDatalogMaster
    {
        /// <summary>
        /// All three operations, including clearing, go out under this one function code and differ
        /// only in sub-function.
        /// </summary>
        private const byte GeneralReadFunctionCode = 71;
        private const ushort ReadLogInfoSubFunctionCode = 24;
        private const ushort ReadLogsSubFunctionCode = 25;
        private const ushort ClearLogSubFunctionCode = 26;

        protected ModbusRtuMaster Master;
        protected ProductId ProductId;

        public CorrosionLevelDatalogMaster(ModbusRtuMaster master, ProductId id)
        {
            this.Master = master;
            this.ProductId = id;
        }

        public async Task<bool> ClearDatalog()
        {
            // Sends no request data and expects a one-byte reply; success means that byte is 0x00.
            torsaTix.Modbus.SubFuncCode.SubFuncCodeResponseData responseData = await this.Master.ExecuteSubFuncCodeRequest(GeneralReadFunctionCode,
                ClearLogSubFunctionCode, null, 1);

            return responseData != null && responseData.DataBytes[0] == 0x00;
        }

        public async Task<LevelLogInfo> ReadLevelLogInfor()
        {
            // Expects 14 reply bytes but decodes only the first six, both big-endian: bytes 00 00
            // 01 2C 00 20 give Count 300 and ItemLength 32.
            torsaTix.Modbus.SubFuncCode.SubFuncCodeResponseData responseData = await this.Master.ExecuteSubFuncCodeRequest(GeneralReadFunctionCode,
                ReadLogInfoSubFunctionCode, new torsaTix.Modbus.SubFuncCode.SubFuncCodeRequestData(0), 14);

            if (responseData == null)
            {
                return null;
            }

            return new LevelLogInfo
            {
                Count = (int) NetworkEndian.ToUInt32(responseData.DataBytes, 0),
                ItemLength = (short) NetworkEndian.ToUInt16(responseData.DataBytes, 4),
            };
        }

        public async Task<List<CorrosionLevelLog>> ReadLevelLogs(int offset, int count, int itemLength, int total)
        {
            List<CorrosionLevelLog> logs = new List<CorrosionLevelLog>();

            // Eight-byte request: the starting offset in bytes 0–3 and the record count in bytes
            // 4–7.
            torsaTix.Modbus.SubFuncCode.SubFuncCodeRequestData requestData = new torsaTix.Modbus.SubFuncCode.SubFuncCodeRequestData(new byte[8]);

            requestData.FromInt32(0, offset);
            requestData.FromInt32(4, count);

            // One leading byte, then the records: itemLength 32 and count 10 expect 321 bytes.
            int expectLength = 1 + itemLength * count;

            try
            {
                torsaTix.Modbus.SubFuncCode.SubFuncCodeResponseData responseData = await this.Master.ExecuteSubFuncCodeRequest(GeneralReadFunctionCode,
                    ReadLogsSubFunctionCode, requestData, expectLength);

                if (responseData != null)
                {
                    LogUtil.Info(BitConverter.ToString(responseData.DataBytes));

                    // A shorter reply yields an empty list; bytes beyond the expected length are
                    // ignored.
                    if (responseData.DataBytes.Length >= 1 + itemLength * count)
                    {
                        for (int index = 0; index < count; index++)
                        {
                            byte[] bytes = new byte[itemLength];

                            for (int i = 0; i < itemLength; i++)
                            {
                                // Skips the leading byte; record 2 of 32-byte records is taken
                                // from bytes 65 to 96.
                                bytes[i] = responseData.DataBytes[1 + itemLength * index + i];
                            }

                            CorrosionLevelLog log = null;
                            if (this.ProductId.IsCorrosion())
                            {
                                log = new CorrosionLog();
                            }
                            else if (this.ProductId.IsUltraSonicLevelSensor())
                            {
                                log = new LOG_Measure();
                            }
                            else if (this.ProductId.IsSubmersibleLevelSensor())
                            {
                                log = new LSP100Log();
                            }

                            // A product that matches none of the three kinds gets no record, so
                            // the list can be shorter than count.
                            if (log != null)
                            {
                                log.Parse(bytes);

                                // Numbers records from the end of the log: total 300, offset 10
                                // and index 0 give 291, and later records count upward.
                                log.Index = (uint) (total - offset + 1 + index);

                                logs.Add(log);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Records parsed before an exception stay in the returned list.
                LogUtil.Info(e);
            }


            return logs;
        }
    }
}
