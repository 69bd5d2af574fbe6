/*
 * Sends Modbus RTU frames over a SerialPort and keeps each reply in the base class's Response and
 * ReadIndex. The two read paths differ only in their end check. WriteReadAsync can stop early on
 * the short replies that CheckEnding recognises, while WriteReadAsyncNoCheckEnding always waits
 * for the full length or the timeout. A null port switches the base into simulator mode instead of
 * sending. A reply whose text contains connection end, in any letter case, is turned into null.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using torsaTix.Modbus;
using torsaTix.Model;

namespace torsaTix.Rn4020
{
    public class ModbusRtuSerialAdapter : ModbusStreamAdapter
    {
        private readonly SerialPort _serialPort;
        /// <summary>
        /// port may be null. The two flags are only stored in base-class properties.
        /// </summary>
        public ModbusRtuSerialAdapter(bool rn4020, SerialPort port, bool ismc17 = false)
        {
            IsRn4020 = rn4020;
            _serialPort = port;
            IsUseMC17Adapter = ismc17;
        }

        public override async Task<byte[]> WriteReadAsync(byte[] data, int responseLength, byte skip = 0)
        {
            if (data != null)
            {
                LogUtil.Info("To Serial: " + BitConverter.ToString(data));
            }

            try
            {
                if (_serialPort == null)
                {
                    Simulator = true;
                    return null;
                }

                // Wraps the 5 s port timeout in an outer 6 s limit; a timeout returns null.
                Response = await _serialPort.WriteReadAsync(data, responseLength, CheckEnding, 5000, skip).TimeoutAfter(6000);
                LogUtil.Info($"From Serial: {Response.Length}: {BitConverter.ToString(Response)}");
                // ReadIndex is set to the requested length, not to the count actually received.
                ReadIndex = responseLength;
                // The reply is decoded as UTF-8 and lower-cased before the search, so the module's
                // Connection End text in any letter case discards the whole frame.
                if (Response != null && Encoding.UTF8.GetString(Response).ToLower().Contains("connection end"))
                {
                    Response = null;
                }
                return Response;


            }
            catch (TimeoutException)
            {
                Response = null;
                return Response;
            }
        }



        /// <summary>
        /// Stops early only for short replies. Once five bytes are in, a function byte of 0xE7, or
        /// one with the high bit set (the five-byte Modbus exception form), ends the read. A buffer
        /// of exactly two bytes ends it when both bytes match the fixed value. Anything else waits
        /// for the full length.
        /// </summary>
        public bool CheckEnding(byte[] response, int read)
        {
            if (response.Length >= 5 && read >= 5)
            {
                if (response[1] == 0xE7)
                {

                    return true;
                }
                else if ((response[1] & 0x80) == 0x80)
                {
                    return true;
                }
            }
            else if (response.Length == 2)
            {
                if (response[0] == 0x43 && response[1] == 0x43)
                {
                    return true;
                }
            }
            return false;
        }

        public override async Task<byte[]> WriteReadAsyncNoCheckEnding(byte[] data, int responseLength, byte skip = 0)
        {
            if (data != null)
            {
                LogUtil.Info("To Serial: " + BitConverter.ToString(data));
            }

            try
            {
                if (_serialPort == null)
                {
                    Simulator = true;
                    return null;
                }

                Response =
                    await _serialPort.WriteReadAsync(data, responseLength, NoCheckEnding, 5000, skip).TimeoutAfter(6000);
                LogUtil.Info($"From Serial: {Response.Length}: {BitConverter.ToString(Response)}");
                ReadIndex = responseLength;
                if (Response != null && Encoding.UTF8.GetString(Response).ToLower().Contains("connection end"))
                {
                    Response = null;
                }
                return Response;


            }
            catch (TimeoutException)
            {
                Response = null;
                return Response;
            }
        }

        public bool NoCheckEnding(byte[] response, int read)
        {
            return false;
        }

        /// <summary>
        /// Reopens the same port at the Modbus device baud rate, with no parity and flow control
        /// off.
        /// </summary>
        public override void SetNoParity()
        {
            _serialPort.Open(_serialPort.Port, SerialModbusRtuDevice.Baud, (int) System.IO.Ports.Parity.None, false);
        }
    }
}
