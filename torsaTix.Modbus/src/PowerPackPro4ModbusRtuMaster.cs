/*
 * Talks to a device hub with three-byte commands starting with 0xfe, sent straight on the stream
 * rather than as Modbus requests. A reply is accepted only when its second and third bytes echo
 * the command's. Each call maps its outcome to a PPP4StatusResult: short or missing replies become
 * NoResponse, exceptions become COM_FAIL, and mismatched echoes become Searching.
 * IsSearchCompleted and GetScanProgress report search state, GetDeviceCount and GetDeviceInfo
 * store results in deviceCount and PowerPackPro4Devices, and AbortScan and ContinueScan clear that
 * list.
 */
using System;
using System.Collections.Generic;
using Modbus.IO;
using torsaTix.Model;
using System.Threading.Tasks;
using System.Reactive.Linq;

namespace torsaTix.Modbus
{
    /// <summary>
    /// Pairs a product id reported by the hub with the address it gave for that device.
    /// </summary>
    public class PowerPackPro4Device
    {
        private ProductId productId;

        public ProductId ProductId
        {
            get { return productId; }
            set { productId = value; }
        }
        private byte modbusAddr;

        public byte ModbusAddr
        {
            get { return modbusAddr; }
            set { modbusAddr = value; }
        }
        public PowerPackPro4Device(ProductId productId, byte modbusAddr)
        {
            this.productId = productId;
            this.modbusAddr = modbusAddr;
        }
    }
    public class PowerPackPro4ModbusRtuMaster : ProbeModbusMaster
    {
        /// <summary>
        /// The same stream the base master was built on, kept for sending the raw commands.
        /// </summary>
        private IStreamResource streamResourceMaster;

        private int deviceCount = 0;
        public List<PowerPackPro4Device> PowerPackPro4Devices;

        public PowerPackPro4ModbusRtuMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac)
            : base(id, streamResource, slaveAddress, mac)
        {
            this.streamResourceMaster = streamResource;
        }

        /// <summary>
        /// The register-based operations of the base class are not available here; each of these
        /// getters throws NotSupportedException.
        /// </summary>
        public override ushort GetCalCmdReg()
        {
            throw new NotSupportedException();
        }

        public override ushort GetConcentrationReg()
        {
            throw new NotSupportedException();
        }

        public override ushort GetReadingLength()
        {
            throw new NotSupportedException();
        }

        public override ushort GetReadingReg()
        {
            throw new NotSupportedException();
        }

        public override ushort GetResultReg()
        {
            throw new NotSupportedException();
        }

        public override ushort GetSlopeCalCommand(string param = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Accepts a reply whose bytes 1 and 2 match the command's.
        /// </summary>
        private bool IsDataValid(byte[] cmd,byte[] res)
        {
            if (cmd[0]==cmd[0]&& cmd[1]==res[1]&& cmd[2]== res[2])
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Expects 4 bytes: byte 3 equal to 0x01 means Succeed, and any other value, or a bad echo,
        /// means Searching.
        /// </summary>
        public async Task<PPP4StatusResult> IsSearchCompleted()
        {
            PPP4StatusResult res = PPP4StatusResult.COM_FAIL;

            byte[] cmd = new byte[3] { 0xfe, 0x01, 0xfe };
            try
            {
                byte[] result = await this.streamResourceMaster.WriteReadAsyncNoCheckEnding(cmd, 4, 0);
                if (result != null && result.Length >= 4)
                {
                    if (IsDataValid(cmd, result))
                    {
                        if (result[3] == 0x01)
                        { 
                            res = PPP4StatusResult.Succeed;
                        }
                        else if (result[3] == 0x02)
                        {
                            res = PPP4StatusResult.Searching;
                        }
                        else
                        {
                            res = PPP4StatusResult.Searching;
                            // searching has not complete.
                        }
                    }
                    else
                    {
                        res = PPP4StatusResult.Searching;
                    }
                }
                else
                {
                    res = PPP4StatusResult.NoResponse;
                }
            }
            catch
            {
                res = PPP4StatusResult.COM_FAIL;
            }

            return res;
        }

        public int DeviceCount
        {
            get { return deviceCount; }
        }

        /// <summary>
        /// Stores byte 3 in deviceCount only when the echo matches and the value is at most 4;
        /// otherwise deviceCount keeps its previous value.
        /// </summary>
        public async Task<PPP4StatusResult> GetDeviceCount()
        {
            PPP4StatusResult res;
            //Device count
            byte[] DeviceCountcmd = new byte[3] { 0xfe, 0x02, 0xfd };
            try
            {
                // Devices count

                byte[] resDeviceCount = await this.streamResourceMaster.WriteReadAsyncNoCheckEnding(DeviceCountcmd, 4, 0);
                if (resDeviceCount != null && resDeviceCount.Length >= 4)
                {
                    if (IsDataValid(DeviceCountcmd, resDeviceCount) && resDeviceCount[3] <= 0x04)
                    {
                        res = PPP4StatusResult.DeviceExit;
                        deviceCount = resDeviceCount[3];
                    }
                    else
                    {
                        // not valid data
                        res = PPP4StatusResult.Searching;
                    }

                }
                else
                {
                    res = PPP4StatusResult.NoResponse;
                }
            }
            catch
            {
                res = PPP4StatusResult.COM_FAIL;
            }   

            return res;
        }

        /// <summary>
        /// Returns byte 3 as a percentage when the echo matches and the value is at most 100,
        /// otherwise -1. This call has no try/catch, so transport exceptions reach the caller.
        /// </summary>
        public async Task<int> GetScanProgress()
        {
            byte[] cmd = new byte[3] { 0xfe, 0x05, 0xfa };
            byte[] res = await streamResourceMaster.WriteReadAsyncNoCheckEnding(cmd, 4, 0);
            if (res != null && res.Length >= 4)
            {
                if (IsDataValid(cmd, res) && res[3]<=100 && res[3]>=0x00)
                {
                    return res[3];
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }


        /// <summary>
        /// The list is replaced before sending, so any failure leaves it empty. The method waits
        /// 100 ms, then expects exactly 23 bytes: a 3-byte echo followed by four 5-byte slots.
        /// </summary>
        public async Task<PPP4StatusResult> GetDeviceInfo()
        {
             PowerPackPro4Devices = new List<PowerPackPro4Device>();

            byte[] cmd = new byte[3] { 0xfe, 0x04, 0xfb };
            try
            {
                await Task.Delay(100);
                byte[] res = await this.streamResourceMaster.WriteReadAsyncNoCheckEnding(cmd, 23, 0);
                if (res != null && res.Length == 23)
                {
                    if (IsDataValid(cmd, res))
                    {
                        
                        // Slot i holds a 4-byte product id at 3+5i, read by BitConverter in
                        // platform byte order, and the address at 7+5i; slot 3, for example, uses
                        // bytes 18..21 and 22. Slots whose id is 0 are skipped.
                        for (int i = 0; i < 4; i++)
                        {
                            uint data = BitConverter.ToUInt32(res, i * 5 + 3);
                            byte addr = res[i * 5 + 7];
                            if (data != 0)
                            {
                                ProductId id = (ProductId)data;                                
                                PowerPackPro4Devices.Add(new PowerPackPro4Device(id, addr));
                            }
                        }
                        return PPP4StatusResult.DeviceExit;
                    }
                    else
                    {
                        // not valid data
                        return PPP4StatusResult.Searching;
                    }

                }
                else
                {
                    return PPP4StatusResult.NoResponse;
                }

            }
            catch
            {
                return PPP4StatusResult.COM_FAIL;
            }
            
        }
     
        /// <summary>
        /// Expects a 3-byte reply; a matching echo is reported as Reset.
        /// </summary>
        public async Task<PPP4StatusResult> DeepSacnDevice()
        {
            PPP4StatusResult res = PPP4StatusResult.COM_FAIL;

            byte[] cmd = new byte[3] { 0xfe, 0x03, 0xfc };
            try
            {
                byte[] result = await streamResourceMaster.WriteReadAsyncNoCheckEnding(cmd, 3, 0);
                if (result != null && result.Length >= 3)
                {
                    if (IsDataValid(cmd, result))
                    {
                        res = PPP4StatusResult.Reset;
                    }
                    else
                    {
                        res = PPP4StatusResult.Searching;
                    }
                }
                else
                {
                    res = PPP4StatusResult.NoResponse;
                }
            }
            catch
            {
                res = PPP4StatusResult.COM_FAIL;
            }
            return res;
        }

        /// <summary>
        /// Clears the device list and treats any reply of at least 3 bytes as DeviceExit without
        /// checking its content.
        /// </summary>
        public async Task<PPP4StatusResult> AbortScan()
        {
            PowerPackPro4Devices = new List<PowerPackPro4Device>();
            PPP4StatusResult result = PPP4StatusResult.DeviceExit;

            byte[] cmd = new byte[3] { 0xfe, 0x0b, 0xf4 };
            try
            {
                byte[] r = await streamResourceMaster.WriteReadAsyncNoCheckEnding(cmd, 3, 0);
                if (r != null && r.Length >= 3)
                {                  
                }
                else {
                    result = PPP4StatusResult.NoResponse;
                }
            }
            catch (Exception)
            {
                result = PPP4StatusResult.COM_FAIL;
            }
            return result;
        }

        //0xfe 0x0c 0xf3
        public async Task<PPP4StatusResult> ContinueScan()
        {
            // Handles command 0x0c the same way AbortScan handles its command: the list is cleared
            // and any reply of 3 or more bytes gives DeviceExit.
            PowerPackPro4Devices = new List<PowerPackPro4Device>();
            PPP4StatusResult result = PPP4StatusResult.DeviceExit;

            byte[] cmd = new byte[3] { 0xfe, 0x0c, 0xf3 };
            try
            {
                byte[] r = await streamResourceMaster.WriteReadAsyncNoCheckEnding(cmd, 3, 0);
                if (r != null && r.Length >= 3)
                {
                }
                else
                {
                    result = PPP4StatusResult.NoResponse;
                }
            }
            catch
            {
                result = PPP4StatusResult.COM_FAIL;
            }
            return result;
        }
    }
}
