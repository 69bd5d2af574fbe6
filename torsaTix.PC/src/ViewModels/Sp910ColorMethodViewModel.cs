/*
 * Editable row models for SP910 colorimetry methods and the LED table that links device LED
 * channel numbers to wavelength strings. Sp910ColorMethod is built either from a device
 * SP910Method or from another row. ToMethod converts it back, turning trimmed strings and the
 * displayed wavelength into fixed char arrays and a channel number. Sp910ColorLed supplies both
 * directions of the channel/wavelength mapping and the shared list of wavelengths offered for
 * selection. Sp910ColorMethod3Led holds per-LED triplets of the same kind of settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torsaTix.Model;
using torsaTix.Shared.Helpers;
using torsaTix.PC.Helpers;
using ReactiveUI;
using ReactiveUI.Legacy;

namespace torsaTix.PC.ViewModels
{
    public class Sp910ColorMethod
    {
        public Int32 Index { get; set; }
        public UInt16 Id { get; set; }
        public string Name { get; set; }
        public string LedWave { get; set; }
        public UInt16 TimeSec1 { get; set; }
        public UInt16 TimeSec2 { get; set; }
        public UInt16 TimeSec3 { get; set; }
        public float Dp0 { get; set; }
        public float Dp1 { get; set; }
        public float Dp2 { get; set; }
        public float Dp3 { get; set; }
        public float Dp4 { get; set; }
        public float Max { get; set; }
        public string Form1 { get; set; }
        public string Form2 { get; set; }
        public string Form3 { get; set; }
        public float Factor1 { get; set; }
        public float Factor2 { get; set; }
        public float Factor3 { get; set; }
        public byte FormId { get; set; }
        public byte UnitId { get; set; }
        public byte DecNum { get; set; }
        public string sDisable { get;set; }

        public List<string> LedList { get; set; }
        public List<string> EnableList { get; set; }

        /// <summary>
        /// Sets display defaults and gives each row its own sorted copies of the option lists, so
        /// sorting never reorders the static source lists. Because every wavelength string has
        /// three digits, String.Compare sorts them numerically: 365, 420, 455, 525, 560, 570, 630.
        /// </summary>
        public Sp910ColorMethod(int index)
        {
            Index = index;
            Id = (UInt16)Index;
            Name = "NAME";
            LedWave = "525";
            Form1 = "Form1"; Form2 = "Form2"; Form3 = "Form3";
            Factor1 = 1; Factor2 = 1; Factor3 = 1;
            sDisable = "Disable";

            LedList = Sp910ColorLed.LedList.ToList();
            LedList.Sort(String.Compare);
            EnableList = SP910Method.EnableList.ToList();
            EnableList.Sort(String.Compare);
        }
        /// <summary>
        /// The device stores fixed-length char arrays, so trailing NUL padding is trimmed from
        /// names and forms. LedNum is shown as its wavelength, for example channel 6 becomes "525".
        /// </summary>
        public Sp910ColorMethod(int index, SP910Method method):this(index)
        {
            this.Id = method.Id;

            this.Name = new string(method.Name).TrimEnd('\0');
            this.LedWave = Sp910ColorLed.ColorimetryLedNumToWaveLen(method.LedNum);
            this.TimeSec1 = method.TimeSec[0];
            this.TimeSec2 = method.TimeSec[1];
            this.TimeSec3 = method.TimeSec[2];
            this.Dp0 = method.Dp0;
            this.Dp1 = method.Dp1;
            this.Dp2 = method.Dp2;
            this.Dp3 = method.Dp3;
            this.Dp4 = method.Dp4;
            this.Max = method.Max;
            this.Form1 = new string(method.Form1).TrimEnd('\0');
            this.Form2 = new string(method.Form2).TrimEnd('\0');
            this.Form3 = new string(method.Form3).TrimEnd('\0');
            this.Factor1 = method.Factor[0];
            this.Factor2 = method.Factor[1];
            this.Factor3 = method.Factor[2];
            this.FormId = method.FormId;
            this.UnitId = method.UnitId;
            this.DecNum = method.DecNum;
            this.sDisable = SP910Method.DisableByteToString(method.Disable);

        }
        /// <summary>
        /// Reverses the device constructor. The name is packed into 8 chars and each form into 6.
        /// The wavelength goes back to a channel, so "525" becomes 6, and any wavelength not in the
        /// table falls back to channel 1.
        /// </summary>
        public SP910Method ToMethod()
        {
            SP910Method  method = new SP910Method() ;

            method.Name = StringToArray.ToArray(this.Name, 8);
            method.Id = this.Id;
            method.Dp0 = this.Dp0;
            method.Dp1 = this.Dp1;
            method.Dp2 = this.Dp2;
            method.Dp3 = this.Dp3;
            method.Dp4 = this.Dp4;
            method.Max = this.Max;
            method.FormId = this.FormId;
            method.UnitId = this.UnitId;
            method.DecNum = this.DecNum;
            method.LedNum = Sp910ColorLed.WavelenToLedChannel(this.LedWave);
            method.TimeSec = new ushort[] { this.TimeSec1, this.TimeSec2, this.TimeSec3 };
            method.Form1 = StringToArray.ToArray(this.Form1, 6);
            method.Form2 = StringToArray.ToArray(this.Form2, 6);
            method.Form3 = StringToArray.ToArray(this.Form3, 6);
            method.Factor = new float[] { this.Factor1, this.Factor2, this.Factor3 };
            method.Disable = SP910Method.DisableFlagToByte(this.sDisable);

            return method;
        }
        /// <summary>
        /// Copies the editable settings of another row under a new Index. The option lists are
        /// rebuilt by the chained constructor, not shared with the source row.
        /// </summary>
        public Sp910ColorMethod(int index,Sp910ColorMethod method):this(index)
        {
            this.Id = Id;
            this.Name = method.Name;
            this.LedWave = method.LedWave;
            this.TimeSec1 = method.TimeSec1;
            this.TimeSec2 = method.TimeSec2;
            this.TimeSec3 = method.TimeSec3;
            this.Dp0 = method.Dp0;
            this.Dp1 = method.Dp1;
            this.Dp2 = method.Dp2;
            this.Dp3 = method.Dp3;
            this.Dp4 = method.Dp4;
            this.Max = method.Max;
            this.Form1 = method.Form1;
            this.Form2 = method.Form2;
            this.Form3 = method.Form3;
            this.Factor1 = method.Factor1;
            this.Factor2 = method.Factor2;
            this.Factor3 = method.Factor3;
            this.FormId = method.FormId;
            this.UnitId = method.UnitId;
            this.DecNum = method.DecNum;
            this.sDisable = method.sDisable;
        }

    }

    /// <summary>
    /// Plain data holder for a three-LED method, with one wavelength, Dp0 to Dp2 coefficient set,
    /// change limit and calibration limit per LED. Nothing here converts it to or from the device
    /// format.
    /// </summary>
    public class Sp910ColorMethod3Led
    {
        public Int32 Index { get; set; }
        public UInt16 Id { get; set; }
        public string Name { get; set; }
        public string LedWave_1 { get; set; }
        public string LedWave_2 { get; set; }
        public string LedWave_3 { get; set; }
        public UInt16 TimeSec1 { get; set; }
        public UInt16 TimeSec2 { get; set; }
        public UInt16 TimeSec3 { get; set; }
        public float Dp0_1 { get; set; }
        public float Dp0_2 { get; set; }
        public float Dp0_3 { get; set; }
        public float Dp1_1 { get; set; }
        public float Dp1_2 { get; set; }
        public float Dp1_3 { get; set; }
        public float Dp2_1 { get; set; }
        public float Dp2_2 { get; set; }
        public float Dp2_3 { get; set; }
        public float ChangeLimit_1 { get; set; }
        public float ChangeLimit_2 { get; set; }
        public float ChangeLimit_3 { get; set; }
        public float CalLimit_1 { get; set; }
        public float CalLimit_2 { get; set; }
        public float CalLimit_3 { get; set; }
        public float Max { get; set; }
        public string Form1 { get; set; }
        public string Form2 { get; set; }
        public string Form3 { get; set; }
        public float Factor1 { get; set; }
        public float Factor2 { get; set; }
        public float Factor3 { get; set; }
        public byte FormId { get; set; }
        public byte UnitId { get; set; }
        public byte DecNum { get; set; }
        public string sDisable { get; set; }
    }

    public class Sp910ColorLed
    {
        /// <summary>
        /// Static and shared by every caller. The order follows the channel numbers 1, 2, 5, 6, 7,
        /// 8 and 9 used in ColorimetryLedNumToWaveLen.
        /// </summary>
        public static ReactiveList<string> LedList { get; set; } = new ReactiveList<string>() { "560", "570", "455", "525", "365", "630", "420" };
        public UInt16 Index { get; set; }
        public string LedWave { get; set; }
        public byte PdNum { get; set; }
        public UInt16 LedCurrent { get; set; }
        public UInt16 AdMin { get; set; }
        public UInt16 AdMax { get; set; }


        /// <summary>
        /// Only channels 1, 2 and 5 to 9 have a wavelength. Every other number, including 0, 3 and
        /// 4, yields an empty string.
        /// </summary>
        public static string ColorimetryLedNumToWaveLen(UInt16 num)
        {
            switch (num)
            {
                case 1: return "560";
                case 2: return "570";
                case 5: return "455";
                case 6: return "525";
                case 7: return "365";
                case 8: return "630";
                case 9: return "420";
                default: break;
            }
            return "";
        }
        /// <summary>
        /// Searches channels 0 to 9 and returns the first whose wavelength equals the input. An
        /// unmatched string returns channel 1.
        /// </summary>
        public static UInt16 WavelenToLedChannel(string wave)
        {
            for( UInt16 i =0;i<=9;i++)
            {
                if (ColorimetryLedNumToWaveLen(i) == wave)
                {
                    return i;
                }
            }
            return 1;
        }
    }
}
