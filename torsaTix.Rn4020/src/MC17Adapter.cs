/*
 * Drives the MC17 module with AT-style text commands and also hosts the probe that tells the three
 * supported modules apart. Every command goes through SendCmdAsync: it takes the shared lock,
 * purges the port, writes the command and reads until the requested byte count arrives or the
 * timeout ends. CheckEnding never stops a read early. Replies are decoded as UTF-8 and split into
 * CR LF lines, and a null reply means nothing was read. CheckAdapter opens and closes the port
 * itself; every other method expects it to be open already.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Rn4020
{
    public class MC17Adapter:SerialAdapter
    {
        private static readonly string[] Separators = { "\r\n" };
        /// <summary>
        /// Probes in a fixed order. First it sends a raw $$$ without a line ending, then an empty
        /// line; a reply to either means Rn4870. Next it sends the AT+EX command, where any reply
        /// means MC17 and silence means Rn4020. AT+DC follows the AT+EX attempt whatever its
        /// result. The port is opened at 115200 baud with no parity and no flow control.
        /// </summary>
        public async Task<ModelType> CheckAdapter(string portname)
        {
            var adapter = ModelType.Unknow;
            Open(portname, 115200, 0, false);
            var res = await SendCmdAsync("$$$",10,300, false);
            if (res != null)
            {
                adapter = ModelType.Rn4870;
            }
            else
            {
                res = await SendCmdAsync("",10,300);
                if (res != null)
                {
                    adapter = ModelType.Rn4870;
                }
                else
                {
                    res = await SendCmdAsync("AT+EX=YOUR_ACCESS_KEY",7,300);
                    await SendCmdAsync("AT+DC",7,300);
                    if (res != null)
                    {
                        adapter = ModelType.MC17;
                    }
                    else
                    {
                        adapter = ModelType.Rn4020;
                    }
                }
            }

            Close();
            return adapter;
           
        }

        /// <summary>
        /// Only the first reply line is checked. Either of the two accepted prefixes gives true,
        /// and no reply or any other first line gives false.
        /// </summary>
        public async Task<bool> GotoCmdModeAsync()
        {
            var res = await SendCmdAsync("AT+EX=YOUR_ACCESS_KEY",7,300);
            if(res!=null)
            {
                if (res[0].StartsWith("ER=01") || res[0].StartsWith("BY=00"))
                {
                    return true;
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Sends nothing to the module and always returns true.
        /// </summary>
        public async Task<bool> ResetToFactoryAsync()
        {
            LogUtil.Info("ResetToFactoryAsync No cmd Send");
            return true;
        }

        public async Task<bool> SetBleModeAsync()
        {
            return await ChangeModeAsync();
        }

        /// <summary>
        /// Waits up to 4000 ms for 500 bytes of scan output, then sends AT+SC again with a short
        /// 7-byte read. Each reply line must split into exactly three comma fields. The second
        /// field is the MAC, checked against the prefix filter. The name is the text after the
        /// colon in the first field, or empty when that field does not split into exactly two
        /// parts. Example: "NAME:Tool,001E12345678,x" gives the name "Tool" and the MAC
        /// "001E12345678".
        /// </summary>
        public async Task<ScanResult[]> ScanAsync(string[] MacAddrFilter)
        {
            var macBuffer = await SendCmdAsync("AT+SC",500,4000);
            if (macBuffer == null)
            {
                LogUtil.Info("scan has no respons form mc17");
                return null;
            }
            await SendCmdAsync("AT+SC",7, 500);
            var result = new List<ScanResult>();
            foreach (var item in macBuffer)
            {
                var scan = item.Split(',');
                if (scan.Length == 3)
                {
                    var name = scan[0].Split(':').Length == 2 ? scan[0].Split(':')[1]: "";
                    var macall = scan[1];
                    if (Array.Exists(MacAddrFilter, ele => macall.StartsWith(ele)))
                    {
                        result.Add(new ScanResult(_portName,macall,name));
                        LogUtil.Info("get device{0}-{1} form mc17", macall,name);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Sends three setup commands in order, ignores every reply and always returns true.
        /// </summary>
        public async Task<bool> ChangeModeAsync()
        {
            await SendCmdAsync("AT+MT=1", 66, 1500);
            await SendCmdAsync("AT+SF=0", 4,500);
            await SendCmdAsync("AT+BY=2", 4,500);

            return true;
        }

        /// <summary>
        /// Success needs at least two reply lines, with the second starting with the connected
        /// marker, and both must arrive within the 34-byte, 3000 ms read. A TimeoutException from
        /// the port is logged and yields false.
        /// </summary>
        public async Task<bool> ConnectAsync(string mac)
        {
            var connected = false;
            try
            {
                var ack = await SendCmdAsync($"AT+CT={mac}",34,3000);
                if (ack != null && ack.Length >= 2)
                {
                    if (ack[1].StartsWith("+CONNECTED>>"))
                    {
                        connected = true;
                        LogUtil.Info("{0} CONNECTED",mac);
                    }
                    else
                    {
                        LogUtil.Info("{0} connect failed", mac);
                    }
                }
                else
                {
                    LogUtil.Info("{0} connect failed", mac);
                }
            }
            catch (TimeoutException)
            {
                LogUtil.Info("ConnectAsync failed");
            }

            if (connected)
            {
                // After a connection, four bytes are written with a one-byte read and no end
                // check, and the reply is not inspected.
                await SerialPort.WriteReadAsync(Encoding.UTF8.GetBytes("TEST"),1,null);
            }

            return connected;
        }


        /// <summary>
        /// With isWarp false the text is sent as raw UTF-8, without the CR LF that GetCmd appends.
        /// An empty read returns null rather than an empty array. The lock is released in finally
        /// even if the read throws.
        /// </summary>
        private async Task<string[]> SendCmdAsync(string cmd, int response = 256, int timeout = 20, bool isWarp = true)
        {
            var cmdLine = isWarp? GetCmd(cmd): Encoding.UTF8.GetBytes(cmd);
            // The purge happens after taking the lock, so it cannot discard bytes that belong to
            // another command still in progress.
            await _rn4020Lock.WaitAsync();
            try
            {
                SerialPort.PurgeComm();
                var data = await SerialPort.WriteReadAsync(cmdLine, response, CheckEnding, timeout);
                if (data.Length == 0)
                {
                    return null;
                }
                return Encoding.UTF8.GetString(data).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            }
            finally
            {
                _rn4020Lock.Release();
            }
        }

        /// <summary>
        /// Appends CR LF after the command bytes. For example, AT+DC becomes seven bytes: its five
        /// characters followed by 0x0D and 0x0A.
        /// </summary>
        private byte[] GetCmd(string cmd)
        {
            var cmdLine = new byte[cmd.Length + 2];
            Array.Copy(Encoding.UTF8.GetBytes(cmd), cmdLine, cmd.Length);
            cmdLine[cmd.Length] = 0x0D;
            cmdLine[cmd.Length + 1] = 0x0A;
            return cmdLine;
        }

        public bool CheckEnding(byte[] response, int read)
        {
                return false;
        }
    }
}
