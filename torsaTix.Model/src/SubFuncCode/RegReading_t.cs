/*
 * Pairs a register name, marshalled inline as a fixed 12-character string, with a float reading.
 */
using System.Runtime.InteropServices;
using Xamarin.Forms.Internals;

namespace torsaTix.Model.SubFuncCode
{
    [Preserve(AllMembers = true)]
    public struct RegReading_t
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public string RegName;
        public float Reading;

    }

}
