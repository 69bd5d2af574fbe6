using Modbus.Utility;
using System;

namespace torsaTix.Model
{
    public class ST500PtsaParameter
    {
        public float f1;
        public float t1;
        public float t2;
        public float ppb;
        public float p1;
        public float p2;
        public float turbidity;
        public float current;
  
        //uint16  //光路提示
        public UInt16 mARange;
        public UInt16 t365Di;    // t365的滤波系数
        public UInt16 s365Di;
        public UInt16 t420Di;
        public UInt16 s420Di;
        public UInt16 t365;      //t365的AD值
        public UInt16 s365;
        public UInt16 t420;
        public UInt16 s420;
        //uint16  //设置

        public UInt16 reset;

        //uint16
        public UInt16 sampleConc;   //Sample concentration

        //uint16  
        public UInt16 cT365;    //校正之后的AD值    10
        public UInt16 cS365;       //校正之后的AD值                 
        public UInt16 cT420;       //校正之后的AD值 
        public UInt16 cS420;       //校正之后的AD值
        //uint16
        public UInt16 errorCode;

        /// <summary>
        /// Full layout: eight floats at 0..15 with the low word first, then single registers
        /// 16..31; any shorter input leaves all fields unchanged.
        /// </summary>
        public void Parse(UInt16[] response)
        {
            //总计32个值
            if (response.Length < 32)
            {
                return;
            }
            f1 = ModbusUtility.GetSingle(response[1], response[0]);
            t1 = ModbusUtility.GetSingle(response[3], response[2]);
            t2 = ModbusUtility.GetSingle(response[5], response[4]);
            ppb = ModbusUtility.GetSingle(response[7], response[6]);
            p1 = ModbusUtility.GetSingle(response[9], response[8]);
            p2 = ModbusUtility.GetSingle(response[11], response[10]);
            turbidity = ModbusUtility.GetSingle(response[13], response[12]);
            current = ModbusUtility.GetSingle(response[15], response[14]);

            //uint16  //光路提示
            mARange = response[16];
            t365Di = response[17];    // t365的滤波系数
            s365Di = response[18];
            t420Di = response[19];
            s420Di = response[20];
            t365 = response[21];      //t365的AD值
            s365 = response[22];
            t420 = response[23];
            s420 = response[24];
            //uint16  //设置

            reset = response[25];

            //uint16
            sampleConc = response[26];   //Sample concentration

            //uint16  	
            cT365 = response[27];    //校正之后的AD值    10
            cS365 = response[28];       //校正之后的AD值                 
            cT420 = response[29];       //校正之后的AD值 
            cS420 = response[30];       //校正之后的AD值
            //uint16
            errorCode = response[31];

        }


        /// <summary>
        /// 屏蔽 PTSA Exchange 中无关变量
        /// </summary>
        /// <param name="mA"></param>
        /// <param name="response"></param>
        // Read from register 999 by ST500ModbusBleMaster for the products that have it.
        public float slope;

        /// <summary>
        /// ST525 high-range block of 22 registers from 48004: the words from 48010 are the ones
        /// Parse(mA, …) reads; the others are not used here.
        /// </summary>
        public void ST525HRParse(float mA, UInt16[] response)
        {
            if (response.Length < 22)
                return;
            Parse(mA, response.AsSpan(6, 12).ToArray());
        }

        public void Parse(float mA, UInt16[] response)
        {
            // Total 12
           
            if (response.Length < 12)
            {
                return;
            }


            current = mA;

       
            cT365 = response[0];    //校正之后的AD值    10
            cS365 = response[1];       //校正之后的AD值                 
            cT420 = response[2];       //校正之后的AD值 
            cS420 = response[3];       //校正之后的AD值

            t365Di = response[4];    // t365的滤波系数
            s365Di = response[5];
            t420Di = response[6];
            s420Di = response[7];
            t365 = response[8];      //t365的AD值
            s365 = response[9];
            t420 = response[10];
            s420 = response[11];
        }
    }
}
