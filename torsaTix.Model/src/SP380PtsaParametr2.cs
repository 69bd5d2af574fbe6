/*
 * Decodes a 28-register block in which four min/max limit pairs occupy registers 0–7 and twenty
 * reserved words fill 8–27. When the response has fewer than 28 registers, Parse skips everything
 * and keeps prior values.
 */
namespace torsaTix.Model
{
    /// <summary>
    /// SP380 Ptsa metric parametrs 
    /// </summary>

    using Modbus.Utility;

    public class SP380PtsaParametr2
    {
        public ushort cT365LimitMin;
        public ushort cT365LimitMax;
        public ushort cS365LimitMin;
        public ushort cS365LimitMax;
        public ushort cT420LimitMin;
        public ushort cT420LimitMax;
        public ushort cS420LimitMin;
        public ushort cS420LimitMax;
        public ushort[] Rsv = new ushort[20];

        
        public void Parse(ushort[] response)
        {

            if (response.Length < GetRegLength()) return;

            cT365LimitMin = response[0];
            cT365LimitMax = response[1];
            cS365LimitMin = response[2];
            cS365LimitMax = response[3];
            cT420LimitMin = response[4];
            cT420LimitMax = response[5];
            cS420LimitMin = response[6];
            cS420LimitMax = response[7];
            for( int j = 0; j < Rsv.Length; j++)
            {
                // Rsv.Length is 20, so 8 + j runs up to 27, the last index that GetRegLength
                // guarantees.
                Rsv[j] = response[8 + j];
            }
        }


        public static ushort GetRegLength()
        {
            return (ushort)(8 + 20);
        }
    }
   
}
