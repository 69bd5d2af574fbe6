using System;
using Modbus.Utility;

namespace torsaTix.Model
{
    /// <summary>
    /// SP710 event records (power on/reset, power off, PTSA init failure). The header is read as in the other SP710 records (index, time, type
    /// byte); the payload layout is not known here, so byte 1 is shown as the event's code and
    /// the factory text adds the raw payload.
    /// </summary>
    public class LogSP710Event
    {
        public ushort Index;
        public UInt32 Time;
        public byte Type;
        public byte Code;
        public byte[] Payload = new byte[0];

        public bool Parse(ushort[] response)
        {
            if (response == null || response.Length < 32)
                return false;
            Index = response[0];
            Time = ModbusUtility.GetUInt32(response[2], response[1]);
            Payload = ModbusUtility.GetAsciiBytes(response, 3, 29);
            Type = Payload[0];
            Code = Payload[1];
            return true;
        }

        protected string Raw() => ", raw: " + BitConverter.ToString(Payload, 1);
    }

    public class LogSP710PowerOn : LogSP710Event
    {
        public string GetResetInfo() => "Reset: 0x" + Code.ToString("X2");
        public string GetFactoryResetInfo() => GetResetInfo() + Raw();
    }

    public class LogSP710PowerOff : LogSP710Event
    {
        public string GetInfo() => "Power off";
        public string GetFactoryInfo() => GetInfo() + Raw();
    }

    public class LogSP710PtsaInitFailed : LogSP710Event
    {
        public string GetInfo() => "PTSA init failed: 0x" + Code.ToString("X2");
        public string GetFactoryInfo() => GetInfo() + Raw();
    }
}
