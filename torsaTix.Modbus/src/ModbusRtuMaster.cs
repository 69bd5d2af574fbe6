/*
 * Wraps an NModbus master bound to one slave address and adds register helpers on top of it. The
 * helpers pack floats and 32-bit values into register pairs, read and write the serial comm
 * settings, identify the device from its system registers, and probe for the slave address with a
 * custom function code. Each helper that calls ResetHeartBeat pushes back an idle countdown driven
 * by a timer started in the constructor. When about six seconds pass without such a call and
 * heartbeats are enabled, BeatHeartAsync runs. Identification tries several register layouts in
 * turn: a SlaveException makes it try the next layout, while a TaskCanceledException escapes to
 * the caller.
 */
using torsaTix.Model;
using torsaTix.Modbus.SubFuncCode;
using torsaTix.Tcp;
using Modbus.Device;

using static Modbus.Utility.ModbusUtility;
using Modbus.Message;
using System.Threading;
using System;
using Modbus.IO;
using Modbus;
using System.Threading.Tasks;
using System.Reactive.Linq;

namespace torsaTix.Modbus
{
    public class ModbusRtuMaster : ModbusMaster
    {
        /// <summary>
        /// Static and writable, so changing it moves the system-register base for every master
        /// instance; RequestSystemAsync_NewST500 reads at SystemReg + 4.
        /// </summary>
        public static ushort SystemReg = 41000;

        /// <summary>
        /// Start of the comm-settings block: ReadCommParameters reads CommRegNum registers from
        /// here, while Set_Parity_Baud writes from the next register, 42002, onward.
        /// </summary>
        public const ushort CommReg = 42001;

        /// <summary>
        /// Only decides whether BeatHeartAsync is called when the countdown runs out; the timer
        /// keeps ticking either way.
        /// </summary>
        protected bool EnableHeartBeart = false;
        /// <summary>
        /// Idle countdown in timer ticks: requests set it to 5, and each one-second tick lowers it
        /// while it is still non-negative, so it rests at -1 until the next reset.
        /// </summary>
        protected int HeartBeatCount = 0;
        /// <summary>
        /// Subscription of the one-second heartbeat timer; Disconnect disposes it and sets it to
        /// null.
        /// </summary>
        public IDisposable HeartBeartDisposable;

        public bool Disconnected;

        public int HardVer
        {
            get;
            set;
        }

        /// <summary>
        /// Address used in every request; RequestSalveAddressAsync only sends its probe when this
        /// is outside 1..247.
        /// </summary>
        protected byte SlaveAddress
        {
            get;
            private set;
        }

        /// <summary>
        /// Set only by the constructor that takes an IStreamResource; the TcpSocket constructor
        /// leaves it null.
        /// </summary>
        public IStreamResource StreamResource;

        public SystemParam system
        {
            get;
            set;
        }

        /// <summary>
        /// ReadCommParameters rejects any reply whose length differs from this count and reads
        /// indices 0..3, so the value must stay at least 4.
        /// </summary>
        public ushort CommRegNum = 4;

        /// <summary>The MAC address of the link the master was made on.</summary>
        public string macAddress => Mac;

        public ModbusRtuMaster(IStreamResource streamResource, byte slaveAddress, string mac)
            : base(new ModbusRtuTransport(streamResource), mac)
        {
            StreamResource = streamResource;
            Constructor(slaveAddress);
        }

        /// <summary>
        /// Wraps the socket in a ModbusRtuTcpAdapter so RTU frames travel over TCP.
        /// </summary>
        public ModbusRtuMaster(TcpSocket tcpSocket, byte slaveAddress, string mac)
            : base(new ModbusRtuTransport(new ModbusRtuTcpAdapter(tcpSocket)), mac)
        {
            Constructor(slaveAddress);
        }

        /// <summary>
        /// Shared constructor body: stores the address, primes the countdown and starts the
        /// heartbeat timer.
        /// </summary>
        private void Constructor(byte slaveAddress)
        {
            SlaveAddress = slaveAddress;
            ResetHeartBeat();

            // The first tick fires after one second, then every second. Trace from a reset: the
            // count goes 5→4→3→2→1→0 over five ticks, and the sixth tick takes it to -1 and
            // triggers a beat if enabled. A beat that resets the count to 5 starts the cycle
            // again. A timeout inside the beat is swallowed so the timer keeps running.
            HeartBeartDisposable = Observable
             .Timer(TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(1))
             .Subscribe(async t =>
             {
                 if (HeartBeatCount >= 0)
                     HeartBeatCount--;

                 if (HeartBeatCount < 0)
                 {
                     if (EnableHeartBeart)
                     {
                         try {
                               await BeatHeartAsync();
                         } catch (TaskCanceledException) {
                         }
                     }
                 }
             });
        }

        /// <summary>
        /// The default beat only restarts the countdown; overrides can send a real request.
        /// Task.Yield makes the method complete asynchronously.
        /// </summary>
        protected virtual async Task BeatHeartAsync() {
            ResetHeartBeat();
            await Task.Yield();
        }

        protected void ResetHeartBeat() {
            HeartBeatCount = 5;
        }

        public void EnableHeartBeat(bool enable = true) {
            EnableHeartBeart = enable;
        }

        /// <summary>
        /// Stops the heartbeat timer and sets the flag; nothing here closes the transport.
        /// </summary>
        public void Disconnect() {
            Disconnected = true;
            HeartBeartDisposable.Dispose();
            HeartBeartDisposable = null;
        }

        /// <summary>
        /// Reads one holding register and returns it, restarting the idle countdown as the other
        /// register helpers do.
        /// </summary>
        public async Task<ushort> ReadSingleRegister(ushort startAddress) {
            ResetHeartBeat();
            return (await ReadHoldingRegisters(SlaveAddress, startAddress, 1))[0];
        }

        public async Task<ushort[]> ReadMultipleRegisters(ushort startAddress, ushort numberOfPoints) {
            ResetHeartBeat();
            return await ReadHoldingRegisters(SlaveAddress, startAddress, numberOfPoints);
        }

        /// <summary>
        /// The float spans two registers. NModbus GetSingle takes the high word first, so the
        /// register at startAddress+1 is the high half and the one at startAddress is the low half.
        /// </summary>
        public async Task<float> ReadSingleFloat(ushort startAddress) {
            ResetHeartBeat();
            ushort[] u16 = await ReadHoldingRegisters(SlaveAddress, startAddress, 2);
            return GetSingle(u16[1], u16[0]);
        }

        /// <summary>
        /// Uses the same word order as ReadSingleFloat: registers {0x0001, 0x0002} give 0x00020001.
        /// </summary>
        public async Task<uint> ReadUint32(ushort startAddress) {
            ResetHeartBeat();
            ushort[] u16 = await ReadHoldingRegisters(SlaveAddress, startAddress, 2);
            return GetUInt32(u16[1], u16[0]);
        }

        public async Task<float[]> ReadMultipleFloats(ushort startAddress, ushort numberOfFloats)
        {
            ResetHeartBeat();

            // Requests two registers per float, and float i comes from registers 2i (low) and 2i+1
            // (high). For example, three floats at 100 read registers 100..105, and float 1 uses
            // 102 and 103.
            ushort[] u16 = await ReadHoldingRegisters(SlaveAddress, startAddress, (ushort)(numberOfFloats * 2));
            float[] data = new float[numberOfFloats];
            for (int i = 0; i < numberOfFloats; i++)
            {
                data[i] = GetSingle(u16[(i * 2) + 1], u16[i * 2]);
            }
            return data;
        }

        /// <summary>
        /// Sends a single-register write (function code 6) through the base master.
        /// </summary>
        public Task WritSingleRegister(ushort startAddress, ushort data) {
            ResetHeartBeat();
            return WriteSingleRegister(SlaveAddress, startAddress, data);
        }

        /// <summary>
        /// Packs the float into two registers at offset 0 with SetSingle and writes both in one
        /// request.
        /// </summary>
        public Task WriteMultipleRegisters(ushort startAddress, float u) {
            ResetHeartBeat();
            ushort[] u16 = new ushort[2];
            SetSingle(u16, 0, u);
            return base.WriteMultipleRegisters(SlaveAddress, startAddress, u16);
        }

        /// <summary>
        /// The three-argument call resolves to the base master, so this does not loop back into
        /// these overloads.
        /// </summary>
        public Task WriteMultipleRegisters(ushort startAddress, uint u32) {
            ResetHeartBeat();
            ushort[] u16 = new ushort[2];
            SetUint32(u16, 0, u32);
            return WriteMultipleRegisters(SlaveAddress, startAddress, u16);
        }

        public Task WriteMultipleRegisters(ushort startAddress, float[] floats)
        {
            ResetHeartBeat();

            // Each float is packed into its own register pair, in array order.
            ushort[] u16 = new ushort[2 * floats.Length];
            for (int i = 0; i < floats.Length; i++)
            {
                SetSingle(u16, i * 2, floats[i]);
            }
            return WriteMultipleRegisters(SlaveAddress, startAddress, u16);
        }

        /// <summary>
        /// Writes one value with the multiple-register function rather than the single-register one
        /// used by WritSingleRegister.
        /// </summary>
        public Task WriteMultipleRegisters(ushort startAddress, ushort u) {
            ResetHeartBeat();

            ushort[] u16 = new ushort[] { u };
            return WriteMultipleRegisters(SlaveAddress, startAddress, u16);
        }

        public Task WriteMultipleRegisters(ushort startAddress, ushort[] data) {
            ResetHeartBeat();

            return WriteMultipleRegisters(SlaveAddress, startAddress, data);
        }

        /// <summary>
        /// Expects a reply of the request's own ResponseLength plus 6 bytes; a timeout yields null
        /// instead of throwing.
        /// </summary>
        public async Task<SubFuncCodeResponseData> ExecuteSubFuncCodeRequest(byte funcCode, ushort subFuncCode, SubFuncCodeRequestData requestData) {
            ResetHeartBeat();

            SubFuncCodeRequest request = new SubFuncCodeRequest(SlaveAddress, funcCode, subFuncCode, requestData);
            try {
                return (await Transport.UnicastMessage<SubFuncCodeResponse>(request, request.ResponseLength() + 6)).Data;
            } catch (TaskCanceledException) {
                return null;
            }
        }

        /// <summary>
        /// Does not restart the idle countdown. Example: registers {8, 2, 0x2580, 0} give DataBits
        /// 8, Parity 2 ("Even") and Baudrate 9600. A wrong-length reply, a timeout or a logged
        /// error returns null.
        /// </summary>
        public async Task<CommParameters> ReadCommParameters()
        {
            ushort startAddress = CommReg;
            ushort numberOfPoints = CommRegNum;
            CommParameters parameter = null;
            try
            {
                ushort[] rs = await ReadHoldingRegistersAsync(SlaveAddress, startAddress, numberOfPoints);
                if (rs != null && rs.Length == numberOfPoints)
                {
                    parameter = new CommParameters();
                    parameter.DataBits = rs[0];
                    parameter.Parity = rs[1];
                    parameter.Baudrate = GetUInt32(rs[3], rs[2]);
                    if (parameter.Parity == 1)
                       parameter.SParity = "Odd";
                    else if (parameter.Parity == 2)
                        parameter.SParity = "Even";
                    else
                        parameter.SParity = "None";
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return parameter;
        }

        /// <summary>
        /// Writes [parity, baud low word, baud high word] to 42002..42004, the layout
        /// ReadCommParameters reads from offset 1. Example: "115200" is 0x0001C200, giving words
        /// 0xC200 and 0x0001. An unparsable Baud throws before any write is attempted.
        /// </summary>
        public async Task<bool> Set_Parity_Baud(string Parity, string Baud) {
            bool res = false;

            ushort[] bt_pr = new ushort[1];
            ushort[] bd = new ushort[2];

            bd[0] = (ushort)uint.Parse(Baud);
            bd[1] = (ushort)(uint.Parse(Baud) >> 16);

            bt_pr[0] = 2;
            // Any string other than "Odd" or "Even" maps to 0, the code ReadCommParameters reports
            // as "None".
            if (Parity == "Odd")
                bt_pr[0] = 1;
            else if (Parity == "Even")
                bt_pr[0] = 2;
            else
                bt_pr[0] = 0;

            ushort[] value = new ushort[bd.Length + bt_pr.Length];
            value[0] = bt_pr[0];
            value[1] = bd[0];
            value[2] = bd[1];

            // Makes up to three attempts, each after a 200 ms pause, and stops at the first
            // success; it returns false only when all three fail. This path calls the base write
            // directly, so it does not restart the idle countdown.
            int timeOut = 0;
            while (timeOut < 3)
            {
                try
                {
                    await Task.Delay(200);                    
                    await WriteMultipleRegisters(this.SlaveAddress, 42002, value);
                    res = true;
                }
                catch(Exception e)
                {
                    LogUtil.Info(e);
                }
                if (res)
                    break;
                timeOut++;
            }
            return res;
        }

        /// <summary>
        /// Overload in which the caller gives the expected payload length; 6 bytes are added to it.
        /// </summary>
        public async Task<SubFuncCodeResponseData> ExecuteSubFuncCodeRequest(byte funcCode, ushort subFuncCode, SubFuncCodeRequestData requestData, int responseLength)
        {
            ResetHeartBeat();

            SubFuncCodeRequest request = new SubFuncCodeRequest(SlaveAddress, funcCode, subFuncCode, requestData);
            SubFuncCodeResponse response = null;
            try
            {
                response = await Transport.UnicastMessage<SubFuncCodeResponse>(request, responseLength + 6);
                return response.Data;
            }
            catch (TaskCanceledException)
            {
                if (response != null)
                {
                    return response.Data;
                }
                return null;
            }
        }

        /// <summary>
        /// Tries three layouts in order: 46 registers at SystemReg, the legacy ST71x count at the
        /// same address, then the ST500 block. A layout that returns a slave exception or the wrong
        /// length yields null, and the next one is tried. A timeout propagates out of the whole
        /// chain.
        /// </summary>
        public async Task<SystemParam> RequestSystemAsync()
        {
            SystemParam parameter = await RequestSystemAsync(SystemReg, 46);
            if (parameter == null)
            {
                parameter = await RequestSystemAsync_ST71x();
            }
            if (parameter == null)
            {
                parameter = await RequestSystemAsync_ST500();
            }
            return parameter;
        }

        /// <summary>
        /// Register 43020 reading 0 means an extension probe is present; the serial is then built
        /// from the two registers at 44019 and the software value from 44018. Any other value marks
        /// the probe absent. A failed status read leaves the result null, and timeouts are
        /// rethrown.
        /// </summary>
        public async Task<SystemParam> RequestExternsionProbeParmAsync()
        {
            SystemParam system=null;
            try
            {
                ushort[] extensionStatus = await ReadMultipleRegisters(43020, 1);
                if (extensionStatus!=null && extensionStatus.Length ==1)
                {
                    system = new SystemParam();
                    if (extensionStatus[0] == 0)
                    {
                        system.ISHasExtensionProbe = true;
                        //SN
                        ushort[] extentSN = await ReadMultipleRegisters(44019, 2);
                        if (extentSN != null && extentSN.Length == 2)
                        {
                            system.ExternsionProbeSN = GetUInt32(extentSN, 0).ToString();
                        }
                        //SW
                        ushort[] extentSW = await ReadMultipleRegisters(44018, 1);
                        if (extentSW != null && extentSW.Length == 1)
                        {
                            system.ExternsionProbeSw = "" + extentSW[0];
                        }
                    }
                    else
                    {
                        system.ISHasExtensionProbe = false;
                    }
                }
            }
            catch (TaskCanceledException) { throw; }
            catch (SlaveException) { }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return system;
        }

        /// <summary>
        /// Reads only the two registers at SystemReg + 4. If that works, it reads the ST500 block
        /// and gives it this ProductId, overriding the one RequestSystemAsync_ST500 resolved. When
        /// the ST500 read fails, the two-register result is returned alone.
        /// </summary>
        public async Task<SystemParam> RequestSystemAsync_NewST500() 
        {
            SystemParam p = await RequestSystemAsync((ushort)(SystemReg + 4), 2);
            if (p != null)
            {
                SystemParam data = await RequestSystemAsync_ST500();
                if (data != null)
                {
                    data.ProductId = p.ProductId;
                    return data;
                }
            }
            return p;
        }

        protected async Task<SystemParam> RequestSystemAsync_ST71x()
        {
            return await RequestSystemAsync(SystemReg, SystemParam.LegacyST71xCount);
        }

        /// <summary>
        /// A product id that RequestOnlyProductIdAsync cannot resolve marks the device legacy and
        /// keeps the parsed ProductId; otherwise the resolved id replaces it.
        /// </summary>
        protected async Task<SystemParam> RequestSystemAsync_ST500()
        {
            SystemParam parameter = await RequestSystemAsync(ST500ModbusBleMaster.SysReg, SystemParam.LegacyST500Count);
            if (parameter == null)
                return null;

            var id = await RequestOnlyProductIdAsync(parameter.Serial);

            if (id != ProductId.Invalid) {
                parameter.IsLegacy500 = false;
                parameter.ProductId = id;
            } else {
                parameter.IsLegacy500 = true;
            }

            return parameter;
        }

       
        /// <summary>
        /// Combines 41004 (low) and 41005 (high) into a code. Codes 50505 and 53205 are resolved by
        /// the number after the first ':' in serial, or the whole string if there is none. 50505 is
        /// ST200 for numbers up to 160023 or from 220001, 53205 is DOST200 strictly between 160023
        /// and 220040, and anything else is Invalid. Example: 53205 with number 170000 gives
        /// DOST200. Other codes, or a null serial, are cast straight to ProductId, and any error
        /// returns Invalid.
        /// </summary>
        public async Task<ProductId> RequestOnlyProductIdAsync(string serial=null)
        {
            ProductId pn = ProductId.Invalid;
            try
            {
                ushort[] prodecID = await ReadMultipleRegisters(41004, 2);
                uint code = GetUInt32(prodecID[1], prodecID[0]);
                
                if ((code == 50505 || code == 53205) && serial != null)
                {
                    int index = serial.IndexOf(":");
                    int serialNumber = int.Parse(serial.Substring(index + 1));
                    if (code == 50505 && (serialNumber <= 160023 || serialNumber >= 220001))
                    {
                        pn = ProductId.ST200;
                    }
                    else if (code == 53205 && serialNumber > 160023 && serialNumber < 220040)
                    {
                        pn = ProductId.DOST200;
                    }
                    else
                    {
                        pn = ProductId.Invalid;
                    }
                }
                else
                {
                    pn = (ProductId)code;
                }
            }
            catch (Exception)
            {
            }
            return pn;
        }

        /// <summary>
        /// Reads count registers at sysAddress, plus an OEM part number from 41048..41049 that is
        /// kept only if it has exactly five decimal digits (12345 is kept, 1234 becomes 0). A
        /// failed OEM read is ignored, and Parse runs only when exactly count registers came back.
        /// Timeouts are rethrown, slave exceptions return null quietly, and other errors are logged
        /// and return null.
        /// </summary>
        protected async Task<SystemParam> RequestSystemAsync(ushort sysAddress, ushort count)
        {
            SystemParam parameter = null;
            try
            {
                ushort[] response = await ReadMultipleRegisters(sysAddress, count);
                uint op1 = 0;
                try
                {
                    // OEM PN
                    ushort[] op = await ReadMultipleRegisters(41048, 2);
                    op1 = GetUInt32(op[1], op[0]);
                    if (op1.ToString().Length != 5)
                        op1 = 0;
                }
                catch (Exception) { }
                if (response != null && response.Length == count)
                {
                    parameter = new SystemParam();

                    parameter.Parse(response, count, op1);
                }
            }
            catch (TaskCanceledException) { throw; }
            catch (SlaveException) { }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }
            return parameter;
        }

        /// <summary>
        /// The uint overload splits the password into two registers and restarts the idle
        /// countdown.
        /// </summary>
        public Task SetPassword(ProductId id, uint password)
        {
            ushort regAddress = GetRegAddress(id);

            return WriteMultipleRegisters(regAddress, password);
        }

        /// <summary>
        /// An all-ones reading is reported as 0, and any failure also returns 0.
        /// </summary>
        public async Task<uint> ReadPassword(ProductId id)
        {
            try
            {
                ushort regAddress = GetRegAddress(id);
                uint data = await ReadUint32(regAddress);
                if (data == uint.MaxValue) {
                    data = 0;
                }
                return data;
            }
            catch (Exception)
            {
             
            }
            return 0;
        }

        /// <summary>
        /// Corrosion products keep the password at 42005; all others keep it at 41038.
        /// </summary>
        protected ushort GetRegAddress(ProductId id)
        {
            ushort regAddress = 41038;
            if (id.IsCorrosion())
                regAddress = 42005;
            return regAddress;
        }

        #region Probe Slave Address

        /// <summary>
        /// An address in 1..247 is returned as an app-mode status with no traffic. Otherwise
        /// function 0x67 is sent with a zero payload. A reply starting 0x43 0x43 ("CC" in ASCII)
        /// means bootloader mode, any other reply is decoded from its bytes 1..3, and a
        /// SlaveException gives an app-mode status with the error flag set. A reply too short for
        /// that decoding throws, is logged and yields null, as does a timeout.
        /// </summary>
        public async Task<SlaveStatus> RequestSalveAddressAsync()
        {
            SlaveStatus status = null;

            if (SlaveAddress <= 247 && SlaveAddress > 0) {
                return new SlaveStatus(SlaveAddress, SlaveMode.App, false);
            }

            try
            {
                LogUtil.Info($"RequestSalveAddressAsyncs");
                SubFuncCodeResponseData r = await SendDataAsync(0x67, 00, 0, null);
                if (r != null)
                {
                    if (r.DataBytes.Length >= 2 && r.DataBytes[0] == 0x43 && r.DataBytes[1] == 0x43) {
                        status = new SlaveStatus(0x00, SlaveMode.Bootloader, false);
                        status.BootLoaderVersion = "CC";
                    }
                    else
                    {
                        status = new SlaveStatus(r.SlaveAddress, r.DataBytes[1], r.DataBytes[2], r.DataBytes[3]);
                    }
                }
            }
            catch (SlaveException ma) {
                status = new SlaveStatus(ma.SlaveAddress, SlaveMode.App, true);
            }
            catch (TaskCanceledException ta)
            {

                LogUtil.Info("RequestSalveAddressAsync task time out: " + ta.Task?.Id);
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            return status;
        }

        /// <summary>
        /// Packs seq into the high byte and len into the low byte of the sub-function code: seq
        /// 0x01 and len 0x0A give 0x010A. The payload is always 10 bytes: shorter data is
        /// zero-padded, longer data is cut at 10, and null sends zeros. The reply is read as a
        /// 10-byte payload.
        /// </summary>
        public async Task<SubFuncCodeResponseData> SendDataAsync(byte cmd, byte seq, byte len, byte[] data)
        {
            ushort subFuncCode = (ushort)((seq << 8) + len);

            byte[] newArray = new byte[10];
            if (data != null)
                Array.Copy(data, newArray, Math.Min(data.Length, 10));

            return await ExecuteSubFuncCodeRequest(cmd, subFuncCode, new SubFuncCodeRequestData(newArray), 10);
        }
        #endregion

        /// <summary>
        /// Takes effect for every later request, and also decides whether RequestSalveAddressAsync
        /// probes.
        /// </summary>
        public void SetSlaveAddress(byte slaveAddress) {
            SlaveAddress = slaveAddress;
        }

        public byte GetSlaveAddress() {
            return SlaveAddress;
        }


        /// <summary>
        /// No-op hook for subclasses.
        /// </summary>
        public virtual void Initialize() { 
        }
    }
}
