/*
 * Holds one two-LED measurement method as editable properties and converts it to and from the
 * SP910Method_2LED record exchanged with the device. The index-only constructor fills in defaults
 * and builds sorted copies of the LED and enable choice lists. The other two constructors chain to
 * it first and then overwrite the values, either from a device record or from another instance.
 * Reading from a device trims the char arrays of trailing '\0', turns LED numbers into wavelength
 * text and turns the disable byte into text. ToMethod runs the reverse path: it packs strings into
 * fixed-length arrays and turns wavelengths back into LED channels.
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
    public class Sp910ColorMethod_2LED
    {
        public const byte DisableMethod = 150; // メソッドが使用不可能であるDeviceのBit値

        public int Index { get; set; }
        public ushort Id { get; set; }
        public string Name { get; set; }
        public string LedWave1 { get; set; }
        public ushort LedCur1 { get; set; }
        public string LedWave2 { get; set; }
        public ushort LedCur2 { get; set; }
        public ushort TimeSec1 { get; set; }
        public ushort TimeSec2 { get; set; }
        public ushort TimeSec3 { get; set; }
        public float Dp0 { get; set; }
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
        public Sp910ColorMethod_2LED(int index)
        {
            Index = index;
            // The cast to ushort keeps only the low 16 bits in an unchecked context, so index
            // 70000 gives Id 4464. The device constructor later replaces this Id with the one
            // stored in the record.
            Id = (ushort)Index;
            Name = "NAME";
            // Default wavelength text for both LEDs. ToMethod passes it to WavelenToLedChannel to
            // get the channel number.
            LedWave1 = "525";
            LedWave2 = "525";
            Form1 = "Form1";
            Form2 = "Form2";
            Form3 = "Form3";
            Factor1 = 1.0f;
            Factor2 = 1.0f;
            Factor3 = 1.0f;
            sDisable = "Disable";
            SubAddBits = 0;

            // ToList makes a separate list, so the sort below reorders only this instance's copy
            // and leaves the static Sp910ColorLed.LedList as it was.
            LedList = Sp910ColorLed.LedList.ToList(); 
            // string.Compare orders the entries as text, not as numbers, so a value such as "1000"
            // would sort before "525".
            LedList.Sort((x, y) => string.Compare(x, y));
            EnableList = SP910Method.EnableList.ToList(); //enable, disable方法は生データクラスから持ってきました。
            EnableList.Sort((x, y) => string.Compare(x, y));
        }

        /// <summary>
        /// Deviceから読み出したDataを入れるコンストラクタ
        /// </summary>
        /// <param name="index"></param>
        /// <param name="method"></param>
        public Sp910ColorMethod_2LED(int index, SP910Method_2LED method) 
            : this(index)
        {
            // The base constructor has already run, so each value here overwrites a default. Id
            // now comes from the device record instead of the index.
            Id = method.Id;
            // Trailing '\0' characters are removed, so the array 'A','B','C','\0','\0' becomes
            // "ABC".
            Name = new string(method.Name).TrimEnd('\0');
            LedWave1 = Sp910ColorLed.ColorimetryLedNumToWaveLen(method.LedNum1);
            LedCur1 = method.LedCur1;
            LedWave2 = Sp910ColorLed.ColorimetryLedNumToWaveLen(method.LedNum2);
            LedCur2 = method.LedCur2;
            // TimeSec and Factor are read at positions 0 to 2, so the record's arrays need at
            // least three elements or an IndexOutOfRangeException is thrown.
            TimeSec1 = method.TimeSec[0];
            TimeSec2 = method.TimeSec[1];
            TimeSec3 = method.TimeSec[2];
            Dp0 = method.Dp0;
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
            // The disable byte is held as text for display; ToMethod turns it back into a byte
            // with DisableFlagToByte.
            sDisable = SP910Method.DisableByteToString(method.Disable);
            SubAddBits = method.SubAddBits;
        }

        /// <summary>
        /// Deviceにデータをアップロードするメソッド
        /// </summary>
        /// <returns></returns>
        public SP910Method_2LED ToMethod()
        {
            // A new record and new arrays are built on each call, so later changes to the returned
            // record do not reach this instance.
            SP910Method_2LED res = new SP910Method_2LED();
            // Name is packed into a char array of length 8, and each Form text below into one of
            // length 6, by StringToArray.ToArray.
            res.Name = StringToArray.ToArray(Name, 8);
            res.Id = Id;
            res.Dp0 = Dp0;
            res.Dp1 = Dp1;
            res.Dp2 = Dp2;
            res.Max = Max;
            res.FormId = FormId;
            res.UnitId = UnitId;
            res.DecNum = DecNum;
            // Wavelength text goes back to an LED channel number, the opposite direction of
            // ColorimetryLedNumToWaveLen used when reading.
            res.LedNum1 = Sp910ColorLed.WavelenToLedChannel(LedWave1);
            res.LedCur1 = LedCur1;
            res.LedNum2 = Sp910ColorLed.WavelenToLedChannel(LedWave2);
            res.LedCur2 = LedCur2;
            // Rebuilt as a three-element array in the same order that the device constructor reads
            // it.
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
        /// Copies the method values of another instance into a new one at the given index. Chaining
        /// to this(index) gives the copy its own freshly sorted LedList and EnableList instead of
        /// sharing the source's lists.
        /// </summary>
        public Sp910ColorMethod_2LED(int index, Sp910ColorMethod_2LED method) 
            : this(index)
        {
            Id = Id;
            Name = method.Name;
            LedWave1 = method.LedWave1;
            LedCur1 = method.LedCur1;
            LedWave2 = method.LedWave2;
            LedCur2 = method.LedCur2;
            TimeSec1 = method.TimeSec1;
            TimeSec2 = method.TimeSec2;
            TimeSec3 = method.TimeSec3;
            Dp0 = method.Dp0;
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
