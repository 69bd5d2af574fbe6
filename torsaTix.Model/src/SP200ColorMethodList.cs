/*
 * Flat record of one colour method with no logic, where every array element is its own property so
 * each cell can be bound on its own. Numbered properties go together by index: LED number, PD
 * channel, zero and sample PD value and absorbance 1–6 describe the same slot, and form and
 * coefficient 1–4 pair up.
 */
namespace torsaTix.Model
{
    /// <summary>
    /// One row of the SP200 factory method table: the fields of an SP200ColorMethod with its
    /// arrays spread into numbered properties (written from SP200FactoryViewModel).
    /// </summary>
    public class SP200ColorMethodList
    {
        /// <summary>
        /// Position of the row in the table, kept apart from methodId.
        /// </summary>
        public ushort Index { get; set; }
        public ushort methodId { get; set; } public ushort Form_Count { get; set; }
        public ushort FormIndex { get; set; } public ushort LedChannelCount { get; set; }
        /// <summary>
        /// Six LED slots, each matched by number with a PD channel, zero value, sample value and
        /// absorbance below.
        /// </summary>
        public ushort LedNum1 { get; set; } public ushort LedNum2 { get; set; } public ushort LedNum3 { get; set; }
        public ushort LedNum4 { get; set; } public ushort LedNum5 { get; set; } public ushort LedNum6 { get; set; }
        public ushort PdCh1 { get; set; } public ushort PdCh2 { get; set; } public ushort PdCh3 { get; set; }
        public ushort PdCh4 { get; set; } public ushort PdCh5 { get; set; } public ushort PdCh6 { get; set; }
        /// <summary>
        /// Only three time counts, against six LED and PD slots.
        /// </summary>
        public ushort timeCount1 { get; set; } public ushort timeCount2 { get; set; }
        public ushort timeCount3 { get; set; } public ushort zeroPdValue1 { get; set; }
        public ushort zeroPdValue2 { get; set; } public ushort zeroPdValue3 { get; set; }
        public ushort zeroPdValue4 { get; set; } public ushort zeroPdValue5 { get; set; }
        public ushort zeroPdValue6 { get; set; } public ushort samplePdValue1 { get; set; }
        public ushort samplePdValue2 { get; set; } public ushort samplePdValue3 { get; set; }
        public ushort samplePdValue4 { get; set; } public ushort samplePdValue5 { get; set; }
        public ushort samplePdValue6 { get; set; }
        /// <summary>
        /// Text fields: the method name, then the four form names that formcoefficient1–4 belong
        /// to.
        /// </summary>
        public string sName { get; set; } public string form1 { get; set; } public string form2 { get; set; }
        public string form3 { get; set; } public string form4 { get; set; }
        public float formcoefficient1 { get; set; } public float formcoefficient2 { get; set; }
        public float formcoefficient3 { get; set; } public float formcoefficient4 { get; set; }
        /// <summary>
        /// The working slope and intercept, with defSlope and defIntercept holding their default
        /// pair.
        /// </summary>
        public float max { get; set; } public float slope { get; set; } public float intercept { get; set; }
        public float defSlope { get; set; } public float defIntercept { get; set; } public float absb1 { get; set; }
        public float absb2 { get; set; } public float absb3 { get; set; } public float absb4 { get; set; }
        public float absb5 { get; set; } public float absb6 { get; set; } public float currentabsb { get; set; }
        /// <summary>
        /// High and low bounds for the sample concentration absorbance and for absorbance, then the
        /// computed absorbance result.
        /// </summary>
        public float sampleConcAbsbHigh { get; set; } public float sampleConcAbsbLow { get; set; }
        public float AbsbHigh { get; set; } public float AbsbLow { get; set; } public float absbresult { get; set; }
    }
}
