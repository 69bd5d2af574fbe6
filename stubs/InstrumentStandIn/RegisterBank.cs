// Stand-in for an instrument's memory: the holding registers a field instrument (probe, level sensor, photometer)
// serves over Modbus RTU, plus the slave address / mode / bootloader version it reports to the address probe.
// Bank file: one "key=value" a line, '#' starts a comment, lines apply in order:
//   slave=1   mode=2 (2 app, 1 bootloader)   boot=1.4 (bootloader ver.rev)
//   41000-41049=0        range of registers, one value each
//   42001=8  0x10  -5    one register (decimal, hex, negative as int16)
//   41004=u32:53501      two registers, low word first      46000=f32:7.25  float, low word first
//   41006=str:ST750      two chars a register, low byte first
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace InstrumentStandIn
{
    public class RegisterBank
    {
        readonly Dictionary<ushort, ushort> _regs = new Dictionary<ushort, ushort>();
        public byte SlaveAddress = 1, Mode = 2, BootVersion = 1, BootRevision = 0;

        public static RegisterBank Load(string path) => Parse(File.ReadAllText(path));

        public static RegisterBank Parse(string text)
        {
            var bank = new RegisterBank();
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                int eq = line.IndexOf('=');
                if (eq < 0) throw new FormatException("bank line without '=': " + line);
                string key = line.Substring(0, eq).Trim().ToLowerInvariant(), val = line.Substring(eq + 1).Trim();
                switch (key)
                {
                    case "slave": bank.SlaveAddress = (byte)Num(val); continue;
                    case "mode": bank.Mode = (byte)Num(val); continue;
                    case "boot":
                        var vr = val.Split('.');
                        bank.BootVersion = (byte)Num(vr[0]);
                        bank.BootRevision = vr.Length > 1 ? (byte)Num(vr[1]) : (byte)0;
                        continue;
                }
                int dash = key.IndexOf('-');
                if (dash > 0)
                {
                    int from = Num(key.Substring(0, dash)), to = Num(key.Substring(dash + 1));
                    for (int a = from; a <= to; a++) bank[(ushort)a] = (ushort)Num(val);
                }
                else bank.SetText((ushort)Num(key), val);
            }
            return bank;
        }

        static int Num(string s) => s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? int.Parse(s.Substring(2), NumberStyles.HexNumber) : int.Parse(s, CultureInfo.InvariantCulture);

        void SetText(ushort a, string val)
        {
            if (val.StartsWith("u32:")) SetUInt32(a, (uint)long.Parse(val.Substring(4), CultureInfo.InvariantCulture));
            else if (val.StartsWith("f32:")) SetFloat(a, float.Parse(val.Substring(4), CultureInfo.InvariantCulture));
            else if (val.StartsWith("str:")) SetString(a, val.Substring(4));
            else this[a] = (ushort)Num(val);
        }

        public ushort this[ushort address]
        {
            get { lock (_regs) return _regs[address]; }
            set { lock (_regs) _regs[address] = value; }
        }

        public bool Holds(ushort address) { lock (_regs) return _regs.ContainsKey(address); }

        /// <summary>All registers start..start+count-1, or null when one of them is not held.</summary>
        public ushort[] TryRead(int start, int count)
        {
            lock (_regs)
            {
                var r = new ushort[count];
                for (int i = 0; i < count; i++)
                    if (start + i > ushort.MaxValue || !_regs.TryGetValue((ushort)(start + i), out r[i])) return null;
                return r;
            }
        }

        /// <summary>Writes all values, or none when one register is not held.</summary>
        public bool TryWrite(int start, ushort[] values)
        {
            lock (_regs)
            {
                for (int i = 0; i < values.Length; i++)
                    if (start + i > ushort.MaxValue || !_regs.ContainsKey((ushort)(start + i))) return false;
                for (int i = 0; i < values.Length; i++) _regs[(ushort)(start + i)] = values[i];
                return true;
            }
        }

        public void SetUInt32(ushort a, uint v) { lock (_regs) { _regs[a] = (ushort)v; _regs[(ushort)(a + 1)] = (ushort)(v >> 16); } }
        public uint GetUInt32(ushort a) { lock (_regs) return (uint)(_regs[a] | _regs[(ushort)(a + 1)] << 16); }
        public void SetFloat(ushort a, float v) => SetUInt32(a, BitConverter.SingleToUInt32Bits(v));
        public float GetFloat(ushort a) => BitConverter.UInt32BitsToSingle(GetUInt32(a));

        public void SetString(ushort a, string s)
        {
            var b = Encoding.ASCII.GetBytes(s);
            lock (_regs)
                for (int i = 0; i < b.Length; i += 2)
                    _regs[(ushort)(a + i / 2)] = (ushort)(b[i] | (i + 1 < b.Length ? b[i + 1] << 8 : 0));
        }
    }
}
