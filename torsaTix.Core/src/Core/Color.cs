/*
 * Holds shared colour values. Six of them are packed 0xRRGGBB integers stored as ulong with no
 * alpha byte. Two are System.Drawing.Color values built from separate red, green and blue bytes.
 * All are public static fields rather than constants, so any code can reassign them at run time.
 */
using Xamarin.Forms;

namespace torsaTix.Core
{
    public class Color
    {
        public Color()
        {
        }

        public static ulong LightGrey = 0xD3D3D3;//r211,g211,b211,lightgrey
        public static ulong OragneYellow = 0x87CEFA;//r135,g206,b250
        public static ulong Blue = 0x0000FF;//r0,g0,b255,blue
        public static ulong IndianBlue = 0xCD5C5C;//r205,g92,b92,indianred
        public static ulong Silver = 0xC0C0C0;//r192,g192,b192,silver
        public static System.Drawing.Color PelvorixLogo = System.Drawing.Color.FromArgb(0x3B, 0x59, 0x98);

        //Chart Background
        public static System.Drawing.Color White = System.Drawing.Color.FromArgb(0xFF, 0xFF, 0xFF);
        public static ulong SolrarioBackgroud = 0x529BD4;
    }
}
