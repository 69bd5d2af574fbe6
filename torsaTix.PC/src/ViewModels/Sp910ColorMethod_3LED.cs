/*
 * Holds one three-LED measurement method as editable properties and converts it to and from the
 * SP910Method_3LED record used by the device. The index-only constructor sets defaults and
 * prepares sorted copies of the LED and enable choice lists, and the other constructors run it
 * first before overwriting values. One of them reads a device record: it trims '\0' padding from
 * the char arrays, maps each of the three LED numbers to wavelength text and maps the disable byte
 * to text. The other copies another instance. ToMethod reverses the device mapping to produce a
 * record ready to send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torsaTix.Model;
using torsaTix.Shared.Helpers;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// DeviceCtrlViewModelのDeviceで使うメソッドViewModel
    /// </summary>
    public class Sp910ColorMethod_3LED
    {
        public const byte DisableMethod = 150; // メソッドが使用不可能であるDeviceのBit値

        public int Index { get; set; }
        public ushort Id { get; set; }
        public string Name { get; set; }
        public string LedWave1 { get; set; }
        public ushort LedCur1 { get; set; }
        public string LedWave2 { get; set; }
        public ushort LedCur2 { get; set; }
        public string LedWave3 { get; set; }
        public ushort LedCur3 { get; set; }
        public ushort TimeSec1 { get; set; }
        public ushort TimeSec2 { get; set; }
        public ushort TimeSec3 { get; set; }
        public float Dp1 { get; set; }
        public float Dp2 { get; set; }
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
        public byte SubAddBits { get; set; }

        public List<string> LedList { get; set; }
        public List<string> EnableList { get; set; }

        /// <summary>
        /// 新規メソッドを作る場合のコンストラクタ
        /// </summary>
        /// <param name="index"></param>
        public Sp910ColorMethod_3LED(int index)
        {
            Index = index;
            // The ushort cast wraps out-of-range indexes in an unchecked context; for example, -1
            // becomes 65535. A device record supplies its own Id later.
            Id = (ushort)Index;
            Name = "NAME";
            // All three LEDs start at the same wavelength text, which ToMethod converts with
            // WavelenToLedChannel.
            LedWave1 = "525";
            LedWave2 = "525";
            LedWave3 = "525";
            Form1 = "Form1";
            Form2 = "Form2";
            Form3 = "Form3";
            Factor1 = 1.0f;
            Factor2 = 1.0f;
            Factor3 = 1.0f;
            sDisable = "Disable";

            // The copy lets this instance sort its own list without reordering the static
            // Sp910ColorLed.LedList.
            LedList = Sp910ColorLed.LedList.ToList(); 
            // The entries are compared as text, so "1000" would come before "525" even though it
            // is the larger number.
            LedList.Sort((x, y) => string.Compare(x, y));
            EnableList = SP910Method.EnableList.ToList(); //enable, disable方法は生データクラスから持ってきました。
            EnableList.Sort((x, y) => string.Compare(x, y));
            // Setting this after the lists makes no difference, because neither value depends on
            // the other.
            SubAddBits = 0;
        }

        /// <summary>
        /// Deviceから読み出したDataを入れるコンストラクタ
        /// </summary>
        /// <param name="index"></param>
        /// <param name="method"></param>
        public Sp910ColorMethod_3LED(int index, SP910Method_3LED method) 
            : this(index)
        {
            // Every assignment replaces a default set by this(index). Id is taken from the record
            // rather than from the index.
            Id = method.Id;
            // The fixed-size name array is padded with '\0'. TrimEnd drops only that tail, so
            // 'R','E','D','\0' becomes "RED".
            Name = new string(method.Name).TrimEnd('\0');
            LedWave1 = Sp910ColorLed.ColorimetryLedNumToWaveLen(method.LedNum1);
            LedCur1 = method.LedCur1;
            LedWave2 = Sp910ColorLed.ColorimetryLedNumToWaveLen(method.LedNum2);
            LedCur2 = method.LedCur2;
            // The third LED goes through the same number-to-wavelength conversion as the first
            // two.
            LedWave3 = Sp910ColorLed.ColorimetryLedNumToWaveLen(method.LedNum3);
            LedCur3 = method.LedCur3;
            // The record's TimeSec and Factor arrays are read at indexes 0, 1 and 2. Fewer than
            // three elements throws IndexOutOfRangeException.
            TimeSec1 = method.TimeSec[0];
            TimeSec2 = method.TimeSec[1];
            TimeSec3 = method.TimeSec[2];
            Dp1 = method.Dp1;
            Dp2 = method.Dp2;
            Max = method.Max;
            Form1 = new string(method.Form1).TrimEnd('\0');
            Form2 = new string(method.Form2).TrimEnd('\0');
            Form3 = new string(method.Form3).TrimEnd('\0');
            Factor1 = method.Factor[0];
            Factor2 = method.Factor[1];
            Factor3 = method.Factor[2];
            FormId = method.FormId;
            UnitId = method.UnitId;
            DecNum = method.DecNum;
            // The disable byte is turned into text here, and DisableFlagToByte turns it back when
            // the method is written.
            sDisable = SP910Method.DisableByteToString(method.Disable);
            SubAddBits = method.SubAddBits;
        }

        /// <summary>
        /// Deviceにデータをアップロードするメソッド
        /// </summary>
        /// <returns></returns>
        public SP910Method_3LED ToMethod()
        {
            // Each call builds a fresh record with fresh arrays, so nothing in it is shared with
            // this instance except the immutable strings it was built from.
            SP910Method_3LED res = new SP910Method_3LED();
            // The name is packed into 8 chars and each Form text below into 6 by
            // StringToArray.ToArray.
            res.Name = StringToArray.ToArray(Name, 8);
            res.Id = Id;
            res.Dp1 = Dp1;
            res.Dp2 = Dp2;
            res.Max = Max;
            res.FormId = FormId;
            res.UnitId = UnitId;
            res.DecNum = DecNum;
            // Each wavelength text is turned back into a channel number, the inverse direction of
            // ColorimetryLedNumToWaveLen used by the device constructor.
            res.LedNum1 = Sp910ColorLed.WavelenToLedChannel(LedWave1);
            res.LedCur1 = LedCur1;
            res.LedNum2 = Sp910ColorLed.WavelenToLedChannel(LedWave2);
            res.LedCur2 = LedCur2;
            res.LedNum3 = Sp910ColorLed.WavelenToLedChannel(LedWave3);
            res.LedCur3 = LedCur3;
            // The three separate properties are put back into an array in the order the device
            // constructor took them out.
            res.TimeSec = new ushort[] { TimeSec1, TimeSec2, TimeSec3 };
            res.Form1 = StringToArray.ToArray(Form1, 6);
            res.Form2 = StringToArray.ToArray(Form2, 6);
            res.Form3 = StringToArray.ToArray(Form3, 6);
            res.Factor = new float[] { Factor1, Factor2, Factor3 };
            res.Disable = SP910Method.DisableFlagToByte(sDisable);
            res.SubAddBits = SubAddBits;
            return res;
        }

        /// <summary>
        /// Builds a copy of another instance under a new index. The this(index) call gives the copy
        /// its own sorted LedList and EnableList, and the method values are then taken from the
        /// source.
        /// </summary>
        public Sp910ColorMethod_3LED(int index, Sp910ColorMethod_3LED method) 
            : this(index)
        {
            Id = Id;
            Name = method.Name;
            LedWave1 = method.LedWave1;
            LedCur1 = method.LedCur1;
            LedWave2 = method.LedWave2;
            LedCur2 = method.LedCur2;
            LedWave3 = method.LedWave3;
            LedCur3 = method.LedCur3;
            TimeSec1 = method.TimeSec1;
            TimeSec2 = method.TimeSec2;
            TimeSec3 = method.TimeSec3;
            Dp1 = method.Dp1;
            Dp2 = method.Dp2;
            Max = method.Max;
            Form1 = method.Form1;
            Form2 = method.Form2;
            Form3 = method.Form3;
            Factor1 = method.Factor1;
            Factor2 = method.Factor2;
            Factor3 = method.Factor3;
            FormId = method.FormId;
            UnitId = method.UnitId;
            DecNum = method.DecNum;
            sDisable = method.sDisable;
            SubAddBits = method.SubAddBits;
        }
    }
}
