/*
 * Frames and sends a YModem transfer over the shared IStreamResource with 16-bit CRC checks.
 * SendBlock0Async sends the 128-byte header block with name and length, or the empty closing
 * block. SendBlocks streams the file in 1024-byte blocks with retry, SendEot ends the file, and
 * ComputeCRC supplies the checksum for both block kinds. Each send is one WriteReadAsync call
 * asking for a fixed reply length, and success is judged by the reply bytes.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Modbus.Boot
{
    public class YModemTransport : StreamTransport
    {
        /// <summary>
        /// Standard YModem control bytes; C (0x43) is the receiver's request for a CRC-mode
        /// transfer.
        /// </summary>
        private readonly byte SOH = 0x01;
        private readonly byte STX = 0x02;
        private readonly byte EOT = 0x04;
        private readonly byte ACK = 0x06;
        private readonly byte NAK = 0x15;
        private readonly byte C = 0x43;


        public YModemTransport(global::Modbus.IO.IStreamResource streamResource) : base(streamResource) { }

        internal async Task<bool> SendBlock0Async(string binFilePath, int binLength)
        {
            byte header1 = SOH;				//帧头是STX的话表示块大小是1024byte，SOH为128byte
            byte[] hd = new byte[3];

            byte[] binBytes = new byte[2];
            byte two = 0;					//这是序号低字节，发送空帧固定为0
            hd[0] = header1;				//帧头SOH
            hd[1] = 0x00;					//序号(高字节，固定0)
            hd[2] = (byte)~two;				//序号低字节，固定为0	
            // 数据填充
            List<byte> elements = new List<byte>();
            // Example: path "app.bin" and length 1000 give "app.bin", 0x00, the ASCII digits
            // "1000", then 116 zero bytes. GetRange cuts anything past 128 bytes.
            byte[] fileLenArray = Encoding.UTF8.GetBytes(binLength.ToString());
            byte[] pathArray = Encoding.UTF8.GetBytes(binFilePath);
            elements.Clear();
            elements.AddRange(pathArray);
            elements.Add(0x00);
            elements.AddRange(fileLenArray);
            while (elements.Count < 128)
            {
                elements.Add(0x00);
            }
            byte[] tempTxBuffer = elements.GetRange(0, 128).ToArray();
            // 数据区域校验
            short result = ComputeCRC(tempTxBuffer);
            // The CRC is stored high byte first; hd[2] holds ~0, which is 0xFF.
            binBytes[0] = (byte)(result >> 8);
            binBytes[1] = (byte)result;

            // The frame is 133 bytes: header at 0-2, data at 3-130 and CRC at 131-132.
            byte[] txBuffer = new byte[133];

            // 拷到发送buf
            Array.Copy(hd, txBuffer, 3);
            Array.Copy(tempTxBuffer, 0, txBuffer, 3, 128);
            Array.Copy(binBytes, 0, txBuffer, 131, 2);

            //
            // 发送block0
            //
            byte[] rxBuffer;

            // The closing block still carries 0x00 and the text "0" from the length. It asks for
            // one reply byte and passes on ACK, or on 0x0A or 0x43 in a second byte if the stream
            // returns more.
            if (binFilePath.Length == 0 && binLength == 0) //发送空帧，无文件头
            {
                rxBuffer = await StreamResource.WriteReadAsync(txBuffer, 1, 0);
                return rxBuffer != null && rxBuffer.Length >= 1 && (rxBuffer[0] == 0x06 || (rxBuffer.Length >= 2 && (rxBuffer[1] == 0x0A || rxBuffer[1] == 0x43)));
            }
            else
            {
                // A real header needs exactly ACK then C back: the receiver acknowledges the
                // header and asks for the data.
                rxBuffer = await StreamResource.WriteReadAsync(txBuffer, 2, C);

                //成功返回06 43
                return rxBuffer != null && rxBuffer.Length == 2 && rxBuffer[0] == ACK && rxBuffer[1] == C;
            }
        }

        /*
         * 发送所有数据
         * 02--------发送方                               帧类型
         * 01--------发送方                               序号，下一个发送为02
         * fe--------发送方                               序号的补码
         */

        internal async Task<bool> SendBlocks(byte[] binFileBytes, Action<int> updateProgress)
        {
            // Example: a 2500-byte file goes out as blocks 1, 2 and 3 carrying 1024, 1024 and 452
            // bytes, with the last padded by 572 bytes of 0x1A. Progress reports 0, 40 and 81
            // before the sends, then 100.
            int binFileLength = binFileBytes.Length;
            int binFilePos = 0;


            byte[] pktHeader = new byte[3];
            pktHeader[0] = STX;
            byte[] TXbuf = new byte[1024];
            // serialNum is a byte, so after block 255 it wraps to 0, matching YModem's 8-bit
            // sequence number.
            byte serialNum = 0;
            byte[] pktfooter = new byte[2];
            int errorCount = 0;
            int pkgIndex = 0;

            do
            {
                //显示进度
                updateProgress((int)((binFilePos * 100) / binFileLength));

                //计算帧序列
                ++serialNum;
                LogUtil.Info(string.Format("serialNum is {0}", serialNum));
                pktHeader[1] = serialNum;
                pktHeader[2] = (byte)(~serialNum);

                //填充数据
                // 填充数据，不足1024填充0X1A
                for (int k = 0; k < 1024; k++)
                {
                    TXbuf[k] = 0x1A;
                }

                //仅仅拷贝有效数据
                int sendLength = 0;
                if (binFilePos + 1024 <= binFileLength)
                    sendLength = 1024;
                else
                    sendLength = binFileLength - binFilePos;  //只拷贝剩余有效数据长度
                Array.Copy(binFileBytes, binFilePos, TXbuf, 0, sendLength);
                binFilePos += sendLength;

                //计算数据区校验和
                short pktfooterResult = ComputeCRC(TXbuf);
                pktfooter[0] = (byte)(pktfooterResult >> 8);
                pktfooter[1] = (byte)pktfooterResult;

                // 组包
                byte[] block = new byte[1029];
                Array.Copy(pktHeader, block, 3);
                Array.Copy(TXbuf, 0, block, 3, 1024);
                Array.Copy(pktfooter, 0, block, 1027, 2);

                // write
                byte error = NAK;

                //getValue
                if (StreamResource.IsUseMC17Adapter)
                {
                    if (pkgIndex % (10) == 0)
                    {
                        await Task.Delay(1000);
                    }
                    else
                    {
                        await Task.Delay(50);
                    }

                    pkgIndex++;
                }

                byte[] rxBuffer = await StreamResource.WriteReadAsync(block, 1, 0x00);
                // Only a single-byte ACK counts as success; a NAK, another byte, or an empty or
                // null reply is handled as a failure.
                if (rxBuffer != null && rxBuffer.Length == 1 && rxBuffer[0] == ACK)
                {
                    error = ACK;
                }

                if (error == NAK)
                {
                    LogUtil.Info("Enter NAK Mode Delay 1000mS");
                    await Task.Delay(1000);
                    try
                    {
                        StreamResource.DiscardInBuffer();
                        LogUtil.Info("Discard In Buffer");
                    }
                    catch
                    {
                        LogUtil.Info("Get Exception");
                    }
                    //重发一帧
                    serialNum--;
                    binFilePos -= sendLength;
                    LogUtil.Info(String.Format("resend serialNum: {0}", serialNum));
                    errorCount++;
                }
                else
                {
                    //正常则错误计数清零
                    errorCount = 0;
                }
                //底层通道准备ready一会，可以进入下一帧发送
                await Task.Delay(50);
            }
            while (binFilePos < binFileLength && errorCount < 5);

            if (errorCount >= 5)
            {
                return false;
            }

            updateProgress(100);
            return true;
        }


        /// <summary>
        /// Sends a lone EOT byte and reads two reply bytes.
        /// </summary>
        internal async Task<bool> SendEot()
        {
            byte[] eotBuffer = { EOT };
            byte[] rxBuffer = await StreamResource.WriteReadAsync(eotBuffer, 2, 0x00);
            // The reply to EOT must be ACK (or 0x83) followed by 'C', the request for the end
            // block. A missing reply returns false.
            return rxBuffer != null && rxBuffer.Length == 2 && (rxBuffer[0] == ACK || rxBuffer[0] == 0x83) && rxBuffer[1] == C;
        }




        /// <summary>
        /// Computes CRC-16 with polynomial 0x1021, initial value 0 and no final XOR, most
        /// significant bit first, as YModem's CRC mode requires. Example: the single byte 0x01
        /// starts CRC at 0x0100, seven shifts bring it to 0x8000, and the eighth drops the top bit
        /// and XORs in 0x1021, giving 0x1021. The casts to short keep only the low 16 bits.
        /// </summary>
        public short ComputeCRC(byte[] bufDate)
        {
            short CRC = 0;
            foreach (byte data in bufDate)
            {
                CRC ^= (short)(data << 8);
                for (UInt32 loopCtr = 8; loopCtr != 0; --loopCtr)
                {
                    if ((CRC & 0x8000) != 0)
                    {
                        CRC = (short)((CRC << 1) ^ 0x1021);
                    }
                    else
                    {
                        CRC <<= 1;
                    }
                }
            }
            return CRC;
        }
    }
}
