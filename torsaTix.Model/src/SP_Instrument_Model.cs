/*
 * Declares parameter structs for conductivity, temperature, PTSA, NDSA and HST settings, each
 * holding only public fields. Their array fields are references: a default struct leaves them
 * null, and copying a struct shares one array between both copies.
 */
using System;

namespace torsaTix.Model
{
    /// <summary>
    /// Rsv has no fixed length; its size is whatever array the filling code assigns.
    /// </summary>
    public struct SP400CondParameter2_T
    {

        public ushort[] Rsv;

        public float nPow;
    }
    public struct SP400CondParameter_T
    {
        public float TempCp;
        public float Rg1;
        public float Rg2;
        public float Rg3;
        public float Rg4;
        public float Cond_K;
        public float SampleRX1;
        public float SampleRX2;
        public float SampleRX3;
        public float SampleRX4;
        public float Cond_B;
        public float Rlead;
        public float Intercept;
    }
    public struct SP400TemperatureParameter2_T
    {
        /* 参数版本2 */
        public float temp_R0;           /**< Resistance for temperature calibration */

        public float temp_RTDA;             /**< Materials different coefficient of resistance temperature (RTD) */
        public UInt16 unit;             /**< Temp unit  */
        
        public ushort[] Rsv;
    }
    /// <summary>
    /// These version-one temperature parameters are just a k and b pair, while the version-two
    /// struct above holds R0, the RTD coefficient and a unit instead.
    /// </summary>
    public struct SP400TempratureParameter_T
    {
        public float temp_k;
        public float temp_b;
    }
    public struct SP400PtsaParameter2_T
    {
        public ushort[] Rsv;

        public MaxMin[] AutoCurrent;
    }
    /// <summary>
    /// SP395HstParameter_T below has these same fields with the same names, types and order, so
    /// code handling one can be mirrored for the other.
    /// </summary>
    public struct SP400PtsaParameter_T
    {
        public float f1;
        public float t1;   /*工厂与自动*/
        public float t2;

        public float p1;
        public float p2;

        public UInt16 t365Di;
        public UInt16 s365Di;
        public UInt16 t420Di;
        public UInt16 s420Di;
        public UInt16 avgNum;

        public UInt16 cT365;
        public UInt16 cS365;
        public UInt16 cT420;
        public UInt16 cS420;
        public UInt16 rsv;  /*rsv保留*/
    }

    /// <summary>
    /// Unlike the PTSA and HST structs, the cT and cS fields come before the Di fields here. There
    /// is no p1, p2 or avgNum, and four MaxMin values plus an rsv array follow.
    /// </summary>
    public struct SP395NdsaParameter_T
    {

        public float f1;
        public float t1;   /*工厂与自动*/
        public float t2;
        
        public UInt16 cT365;
        public UInt16 cS365;
        public UInt16 cT420;
        public UInt16 cS420;

        public UInt16 t365Di;
        public UInt16 s365Di;
        public UInt16 t420Di;
        public UInt16 s420Di;

        /*NDSA NTU散射光自动校准参数*/
        public MaxMin autoT365;           //365T
        public MaxMin autoS365;           //365S
        public MaxMin autoT420;           //420T
        public MaxMin autoS420;           //420S
        
        public ushort[] rsv;

    }

    public struct SP395HstParameter_T
    {

        public float f1;
        public float t1;   /*工厂与自动*/
        public float t2;
        public float p1;
        public float p2;
        public UInt16 t365Di;
        public UInt16 s365Di;
        public UInt16 t420Di;
        public UInt16 s420Di;
        public UInt16 avgNum;
        public UInt16 cT365;
        public UInt16 cS365;
        public UInt16 cT420;
        public UInt16 cS420;
        public UInt16 rsv;  /*rsv保留*/

    }
}
