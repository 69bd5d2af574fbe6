/*
 * Builds the payloads of the upgrade sub-function requests and turns each reply into a bool. Every
 * payload packs its numbers most significant byte first, and a null reply or a non-zero error code
 * reads as failure. Exceptions are handled per method: some log and return false, SetUpdatePara
 * treats slave exception code 1 as success, and EndUpdate lets anything other than a
 * SlaveException reach the caller.
 */
using Modbus.Data;
using Modbus.Message;
using Modbus.Utility;
using System;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Modbus.SubFuncCode
{
    public class SfcbootModbusRtuMaster : ModbusRtuMaster
    {
        public SfcbootModbusRtuMaster(global::Modbus.IO.IStreamResource streamResource, byte slaveAddress, string mac) : base(streamResource, slaveAddress, mac) { }

        public async Task<bool> StartAppmodeYModemPc(char[] fileName, uint fileSize, uint addr)
        {
            // 40-byte payload: the name fills bytes 0–31, one byte per char with only the low 8
            // bits kept, zero-padded and cut at 32 chars. File size sits at 32–35 and address at
            // 36–39, big-endian, so size 0x00012345 gives 00 01 23 45.
            byte[] arg = new byte[40];
            for (int i = 0; i < 32 && i < fileName.Length; i++)
            {
                arg[i] = (byte)fileName[i];
            }

            arg[32] = (byte)(fileSize >> 24);
            arg[33] = (byte)(fileSize >> 16);
            arg[34] = (byte)(fileSize >> 8);
            arg[35] = (byte)(fileSize);

            arg[36] = (byte)(addr >> 24);
            arg[37] = (byte)(addr >> 16);
            arg[38] = (byte)(addr >> 8);
            arg[39] = (byte)(addr);

            try
            {
                // 34 is 0x0022, the upgrade sub-code that SubFuncCodeRequest's length table maps
                // to a 1-byte reply.
                SubFuncCodeResponseData res = await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.UpgradeFuncCode, 34, new SubFuncCodeRequestData(arg));
                if (res == null)
                    return false;

                return res.ErrorCode == 0;
            }
            catch (Exception ex)
            {
                LogUtil.Info("Start update failed!");
                LogUtil.Info(ex.Message);
                return false;
            }
        }

        public async Task<bool> SetUpdatePara(bool isBtleBoard, bool isFactory, int binIndex, int binCount)
        {
            byte[] arg = new byte[4];
            arg[0] = (byte)(isBtleBoard ? 1 : 0);
            arg[1] = (byte)(isFactory ? 1 : 0);
            // Packs binCount in the high nibble and binIndex in the low one, so count 2 with index
            // 1 gives 0x21. Both fit only in 0–15; a larger index spills into the count bits.
            arg[2] = (byte)((binCount << 4) | binIndex);
            arg[3] = 0;

            try
            {
                SubFuncCodeResponseData res = await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.UpgradeFuncCode, 38, new SubFuncCodeRequestData(arg), 1);
                if (res == null)
                    return false;

                return res.ErrorCode == 0;
            }
            catch (global::Modbus.SlaveException sex)
            {
                // Slave exception code 1 is taken as success here, while every other code gives
                // false.
                if (sex.SlaveExceptionCode == 1)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                LogUtil.Info("Start update failed!");
                LogUtil.Info(ex.Message);
                return false;
            }
        }

        public async Task<bool> StartAppmodeYModem(uint fileSize)
        {
            byte[] arg = new byte[4];

            arg[0] = (byte)(fileSize >> 24);
            arg[1] = (byte)(fileSize >> 16);
            arg[2] = (byte)(fileSize >> 8);
            arg[3] = (byte)(fileSize);

            try
            {
                SubFuncCodeResponseData res = await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.UpgradeFuncCode, 37, new SubFuncCodeRequestData(arg), 1);
                if (res == null)
                    return false;

                return res.ErrorCode == 0;
            }
            catch (TaskCanceledException tex)
            {
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        public async Task<bool> EndUpdate(bool isUser)
        {
            byte[] arg = new byte[1];
            // 0xA5 is sent when isUser is true and 0x5A otherwise. 36 is 0x0024, which is also in
            // the response-length table.
            if (isUser)
                arg[0] = (byte)0xA5;
            else
                arg[0] = (byte)0x5A;

            try
            {
                SubFuncCodeResponseData res = await ExecuteSubFuncCodeRequest(SubFuncCodeRequest.UpgradeFuncCode, 36, new SubFuncCodeRequestData(arg));
                if (res == null)
                    return false;

                return res.ErrorCode == 0;
            }
            catch (global::Modbus.SlaveException ex)
            {
                return false;
            }
        }
    }
}
