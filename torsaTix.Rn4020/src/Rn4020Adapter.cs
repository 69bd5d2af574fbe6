/*
 * Drives the Rn4020 module with CR LF terminated text commands over a port shared behind a lock.
 * Query commands go through SendCmdAsync, which returns the reply lines after dropping the first
 * one. Action commands go through PostCmdAsync, which turns the reply into a bool based on
 * recognised status words and throws TimeoutException when nothing came back. Reply words are
 * matched exactly against the public static strings, so changing one of them changes every parser
 * in this class.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Rn4020
{
    public class Rn4020Adapter : SerialAdapter
    {
        private static readonly string[] Separators = { "\r\n" };
        public static string Error = "ERR";
        public static string Aok = "AOK";
        public static string Mldp = "MLDP";
        public static string Reboot = "Reboot";
        public static string Cmd = "CMD";
        public static string ConnectionEnd = "Connection End";
        public static string Connected = "Connected";
        public static string UUID = "00035B0358E607DD021A08123A000300";

        /// <summary>
        /// The empty line is sent first and its reply ignored. The factory reset command is then
        /// written without reading, and a one-second wait follows before the method returns true.
        /// </summary>
        public async Task<bool> ResetToFactoryAsync()
        {
            await SendCmdAsync("", 20, 500); //发一次，出回车
            await SendCmdOnlyAsync($"SF,1"); 
            await Task.Delay(1000);
            return true;
        }

        public async Task<bool> SetBleModeAsync()
        {
            return await ChangeModeAsync();
        }

        /// <summary>
        /// Reads up to 256 bytes for 1100 ms after the scan command, then stops the scan. A null
        /// reply closes the port and returns null. Each kept line starts with a filter prefix; its
        /// first comma field is the MAC and its third field, when present, is the name.
        /// </summary>
        public async Task<ScanResult[]> ScanAsync(string[] MacAddrFilter)

        {
            var macBuffer = await SendCmdAsync("F", 256, 1100);
            
            if (macBuffer == null)
            {
                Close();
                return null;
            }



            await StopScanAsync();

            var macNames = macBuffer
                .Where(mac => Array.Exists(MacAddrFilter, ele => mac.StartsWith(ele)))
                .Select(buffer =>
                {
                    var splitBuffer = buffer.Split(',');
                    return new ScanResult(_portName,splitBuffer[0],splitBuffer.Length >= 3 ? splitBuffer[2] : string.Empty);
                  
                });

            // When no line matched, the firmware version is queried instead. The version is the
            // third space-separated word of the line starting with MCHP BTLE, and for a version
            // starting with v1.1. the lines beginning with 001E are selected. If the version query
            // gets no reply, the empty result is returned.
            if (macNames.Count() == 0)
            {
                var versions = await SendCmdAsync("V", 256, 1100);
                if (versions == null)
                {
                    return  macNames.ToArray();
                }

                var fwVers = versions.Where(ver => ver.StartsWith("MCHP BTLE")).Select(buffer => buffer.Split(' ')[2]);
                if (fwVers.Count() > 0 && fwVers.ToArray()[0].StartsWith("v1.1."))
                {
                    macNames = macBuffer
                        .Where(mac => mac.StartsWith( "001E"))
                        .Select(buffer =>
                        {
                            var splitBuffer = buffer.Split(',');
                            return new ScanResult(_portName,splitBuffer[0], splitBuffer.Length >= 3 ? splitBuffer[2] : string.Empty);
                        });
                }
            }

            return macNames.ToArray();
        }

        /// <summary>
        /// Writes the setting, then reboots with R,1 and waits one second. The first ack is
        /// overwritten, so only the reboot's ack is returned. A TimeoutException from either
        /// command, which PostCmdAsync raises on an empty reply, gives false.
        /// </summary>
        public async Task<bool> ChangeModeAsync(bool device = true)
        {
            try
            {
                bool ack = await PostCmdAsync("SR,92000800");//(Master) Bit5 0x40, (Slave)Bit7 0x80
                ack = await PostCmdAsync($"R,1", 256, 2000);
                await Task.Delay(1000);
                return ack;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns PostCmdAsync's verdict on the X reply, or false when no reply arrived. The
        /// elapsed time is only logged.
        /// </summary>
        public async Task<bool> StopScanAsync()
        {
            DateTime debugTime = DateTime.Now;
            try
            {
                var ack = await PostCmdAsync("X");
                LogUtil.Info($"Delay in this cmd: {(DateTime.Now - debugTime).Milliseconds}");
                return ack;
            }
            catch (TimeoutException)
            {
                LogUtil.Info($"This cmd is timed out: {(DateTime.Now - debugTime).Milliseconds}");
                return false;
            }
        }

        /// <summary>
        /// Tries up to three times and stops at the first true; a false result and a timeout both
        /// count as a failure. Each try reads 21 bytes within 1200 ms. Example: false, then a
        /// timeout, then true makes three tries and returns true.
        /// </summary>
        public async Task<bool> ConnectAsync(string mac)
        {
            var connected = false;
            var failed = 0;
            while (!connected && failed < 3)
            {
                try
                {
                    connected = await PostCmdAsync($"E,0,{mac}",21,1200);
                }
                catch (TimeoutException)
                {
                    LogUtil.Info("ConnectAsync failed: "+ failed);
                }

                failed++;
            }

            if (connected)
            {
                await SerialPort.WriteReadAsync(Encoding.UTF8.GetBytes("TEST"),1,null);
            }

            return connected;
        }

        /// <summary>
        /// PostCmdAsync gives true for a reply led by MLDP, or by AOK alone or AOK followed by
        /// Connected or CMD.
        /// </summary>
        public async Task<bool> EnterMldp()
        {
            
            return await PostCmdAsync("I");
        }

        /// <summary>
        /// Writes the command without reading any reply, holding the lock only around the write
        /// call.
        /// </summary>
        private async Task SendCmdOnlyAsync(string cmd, int timeout = 20)
        {
            var cmdLine = GetCmd(cmd); //cmd + 0x0d + 0x0a
            await _rn4020Lock.WaitAsync();
            try
            {
                SerialPort.WriteBytesAsync(cmdLine);
            }
            finally
            {
                _rn4020Lock.Release();
            }
        }

        /// <summary>
        /// An empty read gives null, and so does a reply that is only the ERR line. Otherwise the
        /// first line is dropped: for the reply CMD, A, B the result is A and B.
        /// </summary>
        private async Task<string[]> SendCmdAsync(string cmd, int response = 256, int timeout = 20)
        {
            var cmdLine = GetCmd(cmd); //cmd + 0x0d + 0x0a
            byte[] data;
            await _rn4020Lock.WaitAsync();
            try
            {
                data = await SerialPort.WriteReadAsync(cmdLine, response, CheckEnding, timeout);
            }
            finally
            {
                _rn4020Lock.Release();
            }
            if (data.Length == 0)
            {
                return null;
            }
            var replyLines = Encoding.UTF8.GetString(data).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            if(replyLines.Length==1 && replyLines[0]==Error)//change mode req Err
            {
                LogUtil.Info(replyLines[0]);
                return null;
            }
            return replyLines.Skip(1).ToArray();
        }

        /// <summary>
        /// The reply is normalised before it is judged. With two lines, a leading CMD is dropped;
        /// CMD followed by Connection End is reduced to the third line. After that, ERR means
        /// false, and AOK or Reboot means true when alone or followed by Connected or CMD. MLDP
        /// means true, and AOK then MLDP with more lines also means true. Example: AOK, Connected
        /// gives true, while AOK, Busy gives false.
        /// </summary>
        private async Task<bool> PostCmdAsync(string cmd, int response = 256, int timeout = 40)
        {
            var cmdLine = GetCmd(cmd); //cmd + 0x0d + 0x0a
            byte[] data;
            await _rn4020Lock.WaitAsync();
            try
            {
                data = await SerialPort.WriteReadAsync(cmdLine, response, CheckEnding, timeout);
            }
            finally
            {
                _rn4020Lock.Release();
            }
            // An empty read splits into no lines and is reported as TimeoutException, which the
            // callers catch.
            var result = Encoding.UTF8.GetString(data).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            if (result.Length == 0)
            {
                throw new TimeoutException();
            }

            if (result.Length == 2 && result[0] == Cmd) //CMD>...
            {
                result = new[] { result[1] };
            }

            if (result.Length > 2 && result[0] == Cmd && result[1] == ConnectionEnd)
            {
                result = new[] { result[2] };
            }

            if (result.Length > 2 && result[0] == Aok && result[1] == Mldp)
            {
                LogUtil.Info("Connect to RN4870");
                return true;
            }

            if (result.Length == 1 || result.Length >= 2)
            {
                if (result[0] == Error)
                {
                    return false;
                }
                if (result[0] == Aok || result[0] == Reboot)
                {
                    return (result.Length < 2) || (result[1] == Connected || result[1] == Cmd);
                }
                else if (result[0] == Mldp)
                {
                    return true;
                }
                else
                {
                    foreach (var r in result)
                    {
                        LogUtil.Info(r);
                    }
                    LogUtil.Info("RN4020: ack not recognized");
                    return false;
                }
            }
            
            foreach (var r in result)
            {
                LogUtil.Info(r);
            }

            LogUtil.Info("InvalidOperationException, Maybe you should use SendCmdAsync?");
            return false;
        }

        private byte[] GetCmd(string cmd)
        {
            var cmdLine = new byte[cmd.Length + 2];
            Array.Copy(Encoding.UTF8.GetBytes(cmd), cmdLine, cmd.Length);
            cmdLine[cmd.Length] = 0x0D;
            cmdLine[cmd.Length + 1] = 0x0A;
            return cmdLine;
        }

        /// <summary>
        /// At exactly 16 bytes read, this stops once the text holds both AOK and Connected. For
        /// example, AOK CR LF Connected CR LF is exactly 3+2+9+2 = 16 bytes. At exactly 5 bytes it
        /// compares the text with ERR.
        /// </summary>
        public bool CheckEnding(byte[] response, int read)
        {
            if (read == 5)
            {
                var d = Encoding.UTF8.GetString(response, 0, read);
                if (d.Equals(Error))
                {
                    LogUtil.Info("Bailout: "+d);
                    return true;
                }
            }
            else if (read == 16)
            {
                var d = Encoding.UTF8.GetString(response, 0, read);
                if (d.Contains(Aok) && d.Contains(Connected))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
