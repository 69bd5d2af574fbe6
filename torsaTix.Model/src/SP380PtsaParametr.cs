namespace torsaTix.Model
{
    /// <summary>
    /// SP380 Ptsa metric parametrs 
    /// </summary>


    using Modbus.Utility;

    /* Ptsa Parameters [0xA8FC, 0xA90F] */
    public class SP380PtsaParametr
    {
        /* Read AD code from addre	0xA8FC */
        public float F1;  /*Frequency*/
        public float T1;			   /* Temperature1 */
        public float T2;			   /* Temperature2 */
        public float P1;               /*  Pressure  1*/
        public float P2;               /* Pressure 2 */

        /* Read AD code from addre	0xA910 */
        public ushort T365Di;    /*365Ptsa Temperature DI code */
        public ushort S365Di;    /*365Ptsa Conductivity DI code*/
        public ushort T420Di;    /*420Ptsa Temperature  DI code*/
        public ushort S420Di;    /*420Ptsa Conductivity DI code*/
        public ushort FcDi;      /*Flcn DI code */
        public ushort Ct365;     /*365Ptsa Conductivity Temperature*/
        public ushort Cs365;     /*365Ptsa Conductivity Temperature*/
        public ushort Ct420;     /*420Ptsa Conductivity Temperature*/
        public ushort Cs420;     /*420Ptsa Conductivity Temperature*/
        public ushort Rsv;


        public void Parse(ushort[] response)
        {

            // Fewer than 20 registers leaves all fields as they were.
            if (response.Length < GetRegLength()) return;

            // Five floats, each two registers with the low word first, fill indices 0 to 9; the
            // ten code words follow at indices 10 to 19.
            F1 = ModbusUtility.GetSingle(response[1], response[0]);
            T1 = ModbusUtility.GetSingle(response[3], response[2]);
            T2 = ModbusUtility.GetSingle(response[5], response[4]);
            P1 = ModbusUtility.GetSingle(response[7], response[6]);
            P2 = ModbusUtility.GetSingle(response[9], response[8]);
            T365Di = response[10];
            S365Di = response[11];
            T420Di = response[12];
            S420Di = response[13];
            FcDi = response[14];
            Ct365 = response[15];
            Cs365 = response[16];
            Ct420 = response[17];
            Cs420 = response[18];
            Rsv = response[19];

        }

        public static ushort GetRegLength()
        {
            // 5 floats of 2 registers plus 10 single words: 20 registers.
            return (ushort)(5 * 2 + 10);
        }
    }
   
}
