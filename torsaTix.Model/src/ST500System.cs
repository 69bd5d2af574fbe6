/*
 * Decodes a 22-register Modbus block of ST500 system settings into fields; with fewer registers,
 * every field keeps its previous value.
 */
using Modbus.Utility;
using System;

namespace torsaTix.Model
{
    public class ST500System
    {
        public UInt32 serial;
        public UInt16 swVer;
        public UInt16 swRev;
        public UInt16 config;
        public UInt16 modbusAddr;
        public UInt16 modbusDatabits;
        public UInt16 modbusParity;
        public UInt32 modbusBaud;
        public UInt16 currentLoopCycle;
        public UInt16 darkS365;
        public UInt16 reset;
        public UInt16 bootVer;
        public float smoothingFactor;
        public float filterCoefficient;
        public UInt32 commissionTimestamp;
        public UInt32 currentTimestamp;
        public UInt16 resetAddr;
        public void Parse(UInt16[] response)
        {
            if (response.Length < 22)
            {
                return;
            }

            // 32-bit values and floats span two registers with the higher one passed first: serial
            // from 0–1, modbusBaud from 8–9, smoothingFactor from 14–15, filterCoefficient from
            // 16–17, and the timestamps from 18–19 and 20–21.
            serial = ModbusUtility.GetUInt32(response[1], response[0]);
            // Registers 2 to 7 and 10 to 13 are copied as single 16-bit words.
            swVer = response[2];
            swRev = response[3];
            config = response[4];
            modbusAddr = response[5];
            modbusDatabits = response[6];
            modbusParity = response[7];
            modbusBaud = ModbusUtility.GetUInt32(response[9], response[8]);
            currentLoopCycle = response[10];
            darkS365 = response[11];
            reset = response[12];
            bootVer = response[13];
            smoothingFactor = ModbusUtility.GetSingle(response[15], response[14]);
            filterCoefficient = ModbusUtility.GetSingle(response[17], response[16]);
            commissionTimestamp = ModbusUtility.GetUInt32(response[19], response[18]);
            currentTimestamp = ModbusUtility.GetUInt32(response[21], response[20]);
        }
    }
}
