/*
 * Fills the Ptsa field from a 20-register block: five two-register floats in registers 0–9, then
 * ten single-register values in 10–19. The order matches SP380PtsaParametr, except that register
 * 14 goes to avgNum instead of a DI code. A short response leaves Ptsa untouched.
 */
using Modbus.Utility;
using torsaTix.Model;

namespace torsaTix.Model
{
    public class SP400PtsaParameter
    {
       public SP400PtsaParameter_T Ptsa;


        public void Parse(ushort[] response)
        {
            if (response.Length < GetRegLength()) return;

            Ptsa.f1 = ModbusUtility.GetSingle(response[1], response[0]);
            Ptsa.t1 = ModbusUtility.GetSingle(response[3], response[2]);
            Ptsa.t2 = ModbusUtility.GetSingle(response[5], response[4]);
            Ptsa.p1 = ModbusUtility.GetSingle(response[7], response[6]);
            Ptsa.p2 = ModbusUtility.GetSingle(response[9], response[8]);
            Ptsa.t365Di = response[10];
            Ptsa.s365Di = response[11];
            Ptsa.t420Di = response[12];
            Ptsa.s420Di = response[13];
            Ptsa.avgNum = response[14];
            Ptsa.cT365 = response[15];
            Ptsa.cS365 = response[16];
            Ptsa.cT420 = response[17];
            Ptsa.cS420 = response[18];
            Ptsa.rsv = response[19];

        }

        public static ushort GetRegLength()
        {
            return 20;
        }
    }
}
