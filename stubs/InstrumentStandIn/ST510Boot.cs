// Stand-in for the ST510 probe's bootloader text menu: writing 2 to register 44003 (FC 6) restarts the probe into its
// loader, which prints an 86-byte banner; "abc" brings the 823-byte menu; '1' answers 59 bytes ending in 'C' and starts
// the YModem receive; after the batch ends it prints a 315-byte end text; '3' restarts into the app.
namespace InstrumentStandIn
{
    public sealed partial class ModbusSlaveStandIn
    {
        /// <summary>Set: the instrument is an ST510 probe with its text-menu bootloader.</summary>
        public bool St510Bootloader;

        sealed partial class Session
        {
            enum St510Step { None, Banner, Menu, Transfer, End }
            St510Step _st510;
            string _st510Keys = "";

            int St510BootFrameLength() => _st510 == St510Step.Banner || _st510 == St510Step.Menu || _st510 == St510Step.End ? 1 : 0;

            bool OnSt510BootFrame(byte[] f)
            {
                if (!_s.St510Bootloader) return false;
                if (_st510 == St510Step.None)
                {
                    if (f.Length != 8 || f[0] != _bank.SlaveAddress || f[1] != 6 || (f[2] << 8 | f[3]) != 44003 || (f[4] << 8 | f[5]) != 2 || !CrcOk(f)) return false;
                    Send(Frame(f[0], 6, f[2], f[3], f[4], f[5]));
                    Send(Text("ST510 bootloader: send abc", 86));
                    _st510 = St510Step.Banner;
                    _st510Keys = "";
                    return true;
                }
                if (f.Length != 1) return false;
                if (_st510 == St510Step.Banner && (_st510Keys += (char)f[0]).EndsWith("abc"))
                {
                    Send(Text("1: download  3: run", 823));
                    _st510 = St510Step.Menu;
                }
                else if (_st510 == St510Step.Menu && f[0] == '1')
                {
                    var r = Text("download", 59);
                    r[58] = C;
                    Send(r);
                    _boot = true;
                    _file = null;
                    _st510 = St510Step.Transfer;
                }
                else if (_st510 == St510Step.End && f[0] == '3') _st510 = St510Step.None;
                return true;
            }

            void St510BootBatchEnd()
            {
                if (_st510 != St510Step.Transfer) return;
                Send(Text("done: 3 restart", 315));
                _st510 = St510Step.End;
            }
        }
    }
}
