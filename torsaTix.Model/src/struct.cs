namespace torsaTix.Model
{
    /// <summary>
    ///   EM-400 M2 EPROM 数值结构
    /// </summary>
    public struct EM400PtsaParameter_T
    {
        /// <summary>
        ///   RIJST校准系数
        /// </summary>
        public float f1;

        /// <summary>
        ///   FT定点 A
        /// </summary>
        public float t1;

        /// <summary>
        ///  FT定点 B
        /// </summary>
        public float t2;

        /// <summary>
        /// FT 365nm Max
        /// </summary>
        public float p1;

        /// <summary>
        /// FT 420nm Max
        /// </summary>
        public float p2;

        /// <summary>
        /// 365nm测定校正 ideal value
        /// </summary>
        public ushort t365Di;

        /// <summary>
        /// 365nm测定校正 determined value
        /// </summary>
        public ushort s365Di;

        /// <summary>
        /// 420nm测定校正 ideal value
        /// </summary>
        public ushort t420Di;

        /// <summary>
        /// 420nm测定校正 determined value
        /// </summary>
        public ushort s420Di;

        /// <summary>
        /// 测定NUM
        /// </summary>
        public ushort avgNum;

        /// <summary>
        /// 校准温度1
        /// </summary>
        public ushort cT365;

        /// <summary>
        /// 校准信号1
        /// </summary>
        public ushort cS365;

        /// <summary>
        /// 校准温度2
        /// </summary>
        public ushort cT420;

        /// <summary>
        /// 校准信号2
        /// </summary>
        public ushort cS420;

        /// <summary>
        /// 测定值上限 
        /// </summary>
        public ushort MaxValue;
    }

    /// <summary>
    /// 判定原料 种类使用
    /// </summary>
    public struct MaxMin
    {
        /// <summary>
        /// Field order Min then Max sets the memory layout if the struct is copied as raw bytes.
        /// </summary>
        public ushort Min;
        public ushort Max;
    }
}
