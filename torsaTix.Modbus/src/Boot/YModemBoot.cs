/*
 * Drives one YModem firmware download over an IStreamResource and lets subclasses add
 * device-specific steps before and after it. YmodemAsync runs a fixed order: StartYmodemAsync,
 * StartResumeYmodemAsync, block 0 with name and length, the 1024-byte data blocks, EOT, an empty
 * block 0, then EndResumeYmodemAsync. The framing is done by a YModemTransport built on the same
 * stream that subclasses read and write directly. The run stops at the first failed step and
 * returns that step's code.
 */
using System;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Modbus.Boot
{
    /// <summary>
    /// Base for helpers that need only the stream; YModemTransport extends it.
    /// </summary>
    public class StreamTransport
    {
        protected global::Modbus.IO.IStreamResource StreamResource;
        public StreamTransport(global::Modbus.IO.IStreamResource streamResource)
        {
            StreamResource = streamResource;
        }
    }


    /// <summary>
    ///  YModem下载基类：等待，开始，结束
    ///  用法：继承，重写StartYmodemAsync，EndResumeYmodemAsync
    /// </summary>
    public class YModemBoot
    {
        protected Boot.YModemTransport YModem;

        /// <summary>
        ///  YModem 协议数据流
        /// </summary>
        protected global::Modbus.IO.IStreamResource StreamResource { get; }

        /// <summary>
        ///  构造：YModem基类
        /// </summary>
        /// <param name="stream">该Uart数据通道，Modbus.IO.IStreamResource ，目前是串口，将来可以替换成Modbus WIFI，BLE</param>
        protected YModemBoot(global::Modbus.IO.IStreamResource stream)
        {
            YModem = new Boot.YModemTransport(stream);
            StreamResource = stream;
        }

        /// <summary>
        ///  YModem下载：等待，开始，传输，结束
        ///  用法：实例YModemBoot并调用YmodemAsync函数启动下载
        /// </summary>
        /// <param name="binFilePath">固件bin名字</param>
        /// <param name="binLength">固件bin长度</param>
        /// <param name="binFileData">固件bin数据</param>
        /// <param name="progressAction">进度action[0,100]，用于刷新UI进度，已经传输字节数据/总固件数据长度做百分比更新progressBar</param>
        /// <param name="isUser">是否是客户固件(完整固件)，用于完整固件/缩减版固件</param>
        /// <param name="binIndex">序号，传第几个固件文件</param>
        /// <param name="binCount">个数，需要传多少个固件文件：比如电极固件需要传两个</param>
        /// <returns>返回 0，成功，2，开始传输失败，3，传输block0失败，4，传输block 数据失败，5，结束失败，6，传输第二个空block失败，7，完成后收尾失败</returns>
        public async Task<int> YmodemAsync(string binFilePath, int binLength, byte[] binFileData, Action<int> progressAction, bool isUser = true, int binIndex = 1, int binCount = 1, bool isApp = true)
        {
            // The name is copied into a fixed 32-char array, cut at 32 or padded with '\0'.
            // Example: "app.bin" gives 7 chars, then 25 nulls. Only StartResumeYmodemAsync
            // receives this array; block 0 uses the string itself.
            char[] fileNameTemp = binFilePath.ToCharArray();
            char[] fileName = new char[32];
            for (int i = 0; i < fileName.Length; i++)
            {
                if (i < fileNameTemp.Length)
                    fileName[i] = fileNameTemp[i];
                else
                    fileName[i] = '\0';
            }

            // 等待
            if (await StartYmodemAsync(isUser) == false)
            {
                return 2;
            }

            // Both start hooks report failure as code 2, and addr is always passed as 0.
            if (await StartResumeYmodemAsync(fileName, (uint)binLength, 0, isUser, binIndex, binCount, isApp) == false)
            {
                return 2;
            }

            await Task.Delay(100);

            //发送blcok0-->含固件hex名字，长度
            if (await SendYmodemBlock0Async(binFilePath, binLength) == false)
            {
                return 3;
            }

            //发送block1-->发送固件 1024bytes 一帧
            if (await SendYmodemBlocks(binFileData, progressAction) == false)
            {
                return 4;
            }

            //发送EOT及相应回复帧( EOT & C)
            if (await SendEot() == false)
            {
                return 5;
            }


            // In YModem, an empty block 0 after EOT tells the receiver that no further file
            // follows.
            await Task.Delay(100);
            //发送空帧block0
            if (await SendNullPath() == false)
            {
                return 6;
            }
            await Task.Delay(500);


            // 结束
            if (await EndResumeYmodemAsync(isUser) == false)
            {
                return 7;
            }


            return 0;
        }

        public async Task<bool> SendYmodemBlock0Async(string binFilePath, int binLength)
        {
            return await YModem.SendBlock0Async(binFilePath, binLength);
        }

        public async Task<bool> SendYmodemBlocks(byte[] binFileData, Action<int> updateProgress)
        {
            return await YModem.SendBlocks(binFileData, updateProgress);
        }

        /// <summary>
        /// The default hooks succeed without touching the stream, so a subclass overrides only the
        /// steps its device needs.
        /// </summary>
        protected virtual Task<bool> StartYmodemAsync(bool isUser)
        {
            return Task.FromResult(true);
        }

        protected virtual Task<bool> StartResumeYmodemAsync(char[] fileName, uint fileSize, uint addr, bool user, int binIndex, int binCount, bool isApp)
        {
            return Task.FromResult(true);
        }



        protected virtual Task<bool> EndResumeYmodemAsync(bool isUser)
        {
            return Task.FromResult(true);
        }

        public async Task<bool> SendEot()
        {
            return await YModem.SendEot();
        }

        /// <summary>
        /// An empty path with length 0 is what SendBlock0Async treats as the closing block.
        /// </summary>
        public Task<bool> SendNullPath()
        {
            return SendYmodemBlock0Async(string.Empty, 0);
        }
    }
}
