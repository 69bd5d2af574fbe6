/*
 * Drives the Rn4870 module, which enters command mode on a raw $$$ and whose replies end with a
 * CMD> prompt. SendCmdAsync returns every reply line as text. PostCmdAsync matches the lines
 * against fixed reply patterns and returns false for anything it does not recognise, including an
 * empty read. CheckEnding never ends a read, so each command waits until its byte count arrives or
 * its timeout passes, and the timeout chosen for each call sets that command's latency. All port
 * access goes through the shared lock.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Rn4020
{
    public class Rn4870Adapter : SerialAdapter
    {
        private static readonly string[] Separators = { "\r\n" };
        /// <summary>
        /// Opens the port at 115200 baud with no parity or flow control and tries command mode. If
        /// that fails, any reply to an empty line within 100 ms also counts as an Rn4870. The port
        /// is closed before returning.
        /// </summary>
        public async Task<bool> CheckAdapter(string portname)
        {
            bool Is4870 = false;
            Open(portname, 115200, 0, false);
            if (await GotoCmdModeAsync())
            {
                Is4870 = true;
            }
            else
            {
                var res = await SendCmdAsync("",256,100);
                if (res != null)
                {
                    Is4870 = true;
                }
            }
            Close();
            return Is4870;
        }

        /// <summary>
        /// $$$ is sent without CR LF. True needs the single line CMD&gt; or another pattern that
        /// PostCmdAsync accepts, and a 100 ms pause follows either way.
        /// </summary>
        public async Task<bool> GotoCmdModeAsync()
        {
            var result = await PostCmdAsync("$$$",256,1000,true);
            await Task.Delay(100);
            return result;
        }

        /// <summary>
        /// The text already ends with CR LF and GetCmd adds another pair, so four line-ending bytes
        /// follow ---.
        /// </summary>
        public async Task<bool> GotoDataModeAsync()
        {
            var result = await PostCmdAsync("---\r\n",256,100);
            await Task.Delay(100);
            return result;
        }

        /// <summary>
        /// Replies are ignored and true is always returned. The factory reset is followed by a
        /// fresh $$$ to re-enter command mode.
        /// </summary>
        public async Task<bool> ResetToFactoryAsync()
        {
            await PostCmdAsync("SF,2",256,1000);
            await Task.Delay(100);
            await PostCmdAsync("$$$", 256, 1000, true);
            await Task.Delay(100);
            return true;
        }

        public async Task<bool> SetBleModeAsync()
        {
            return await ChangeModeAsync();
        }

        /// <summary>
        /// Waits up to 4000 ms for 200 bytes. Scan lines here begin with %, so the filter is
        /// matched after it and the % is removed from the MAC. For example, "%001E12345678,x,Tool"
        /// yields the MAC "001E12345678" and the name "Tool". Any exception raised while stopping
        /// the scan is logged, and the result is still returned.
        /// </summary>
        public async Task<ScanResult[]> ScanAsync(string[] MacAddrFilter)
        {

            var macBuffer = await SendCmdAsync("F", 200, 4000);
            if (macBuffer == null)
            {
                return null;
            }

            try
            {
                await StopScanAsync();
            }
            catch(Exception ex)
            {
                LogUtil.Info(ex.Message);
            }

            return macBuffer
                .Where(mac => Array.Exists(MacAddrFilter, ele => mac.StartsWith("%"+ele)))
                .Select(buffer =>
                {
                    var splitBuffer = buffer.Split(',');
                    var mac = splitBuffer[0].Remove(0,1);
                    return new ScanResult(_portName,mac,splitBuffer.Length >= 3 ? splitBuffer[2] : string.Empty);
                }).ToArray();
        }

        /// <summary>
        /// Sends two settings, and only the second ack is returned. PostCmdAsync here returns false
        /// rather than throwing on an empty read, so the catch only sees timeouts raised by the
        /// port itself.
        /// </summary>
        public async Task<bool> ChangeModeAsync(bool device = true)
        {
            try
            {
                var ack = await PostCmdAsync($"SR,1020");//(Master) Bit5 0x40, (Slave)Bit7 0x80
                ack =  await PostCmdAsync($"SS,E0");
                await Task.Delay(100);
                return ack;
                
            }
            catch (TimeoutException)
            {
                return false;
            }
           
        }
        /// <summary>
        /// Returns PostCmdAsync's verdict on the X reply; the elapsed time is only logged.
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
                return  false;
            }
        }

        /// <summary>
        /// Makes one attempt, reading 46 bytes within 3000 ms. True needs a first line containing
        /// Trying and a second containing STREAM_OPEN; a lone Trying line is reported as the remote
        /// device not answering.
        /// </summary>
        public async Task<bool> ConnectAsync(string mac)
        {
            var connected = false;
            try
            {
                connected = await PostCmdAsync($"C,0,{mac}",46,3000);
            }
            catch (TimeoutException)
            {                
                LogUtil.Info("ConnectAsync failed");
            }
            
            if (connected)
            {
                await SerialPort.WriteReadAsync(Encoding.UTF8.GetBytes("TEST"),1,null);
            }
            
            return connected;
        }

        /// <summary>
        /// Enters command mode first and sends K,1 only if that succeeded. Any exception gives
        /// false.
        /// </summary>
        public async Task<bool> DisconnectCurrentAsync()
        {
            try
            {
                var ret = await GotoCmdModeAsync();
                if (ret)
                {
                    ret = await PostCmdAsync("K,1");
                }
                return ret;
            }
            catch (Exception)
            {
                return false;
            }
            
        }

        /// <summary>
        /// Unlike the Rn4020 version, this keeps every reply line, including the prompt.
        /// </summary>
        private async Task<string[]> SendCmdAsync(string cmd, int response = 256, int timeout = 20)
        {
            var cmdLine = GetCmd(cmd); //cmd + 0x0d + 0x0a
            await _rn4020Lock.WaitAsync();
            byte[] data;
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
            return Encoding.UTF8.GetString(data).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// With IgnoreEndBytes the text is sent as is, without CR LF. The patterns are checked in
        /// order and most need an exact line count. For example, the two lines AOK and CMD&gt; give
        /// true, while AOK, CMD&gt; and a third line fall through to false.
        /// </summary>
        private async Task<bool> PostCmdAsync(string cmd, int response = 256, int timeout = 100,bool IgnoreEndBytes = false)
        {
            var cmdLine = !IgnoreEndBytes?GetCmd(cmd): Encoding.UTF8.GetBytes(cmd); //!IgnoreEndBytes? cmd + 0x0d + 0x0a:cmd;
            await _rn4020Lock.WaitAsync();
            byte[] data;
            try
            {
                data = await SerialPort.WriteReadAsync(cmdLine, response, CheckEnding, timeout);
            }
            finally
            {
                _rn4020Lock.Release();
            }
            var result = Encoding.UTF8.GetString(data).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            if (result.Length == 0)
            {
                return false;
            }

            if (result.Length == 1 && result[0] == "Trying")
            {
                LogUtil.Info("Remote Ble Device Not Exsit");
                return false;
            }
            // The prompt is compared together with its trailing space.
            if (result.Length == 1 && result[0] == "CMD> ")
            {
                LogUtil.Info("RN4870 Enter CMD Mode");
                return true;
            }

            if(result.Length==2 && result[0] =="Err" && result[1]=="CMD> ")
            {
                LogUtil.Info("Send Cmd Err");
                return false;
            }

            if (result.Length == 2 && result[0] == "AOK" && result[1] == "CMD> ")
            {
                LogUtil.Info("Send Cmd OK");
                return true;
            }

            if(result.Length==2 && result[0]=="Rebooting"&& result[1]=="%REBOOT%")
            {
                LogUtil.Info("Reboot OK");
                return true;
            }

            if (result.Length == 2 && result[0] == "Reboot after Factory Reset" && result[1] == "%REBOOT%")
            {
                LogUtil.Info("Restore Factory OK");
                return true;
            }

            if (result.Length >= 2 && result[0].Contains("Trying")&& result[1].Contains("STREAM_OPEN"))
            {
                LogUtil.Info("Connect to Remote Ble Devece");
                return true;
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

        public bool CheckEnding(byte[] response, int read)
        {
           
                return false;
        }
    }
}
