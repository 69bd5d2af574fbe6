// Stand-in for the ST71x probe's bootloader text menu: writing the model's value to its register (FC 6; 7 to 43005 on
// an ST712, 7 to 44003 on an ST720) restarts the probe into its loader, which prints a 73-byte header; "abc" brings the
// model's menu (814 or 315 bytes); '1' answers 59 bytes ending in 'C' and starts the YModem receive; after the batch ends
// it prints a 315-byte end text; '3' restarts into the app.
using System.Text;

namespace InstrumentStandIn
{
    public sealed partial class ModbusSlaveStandIn
    {
        /// <summary>Set: the instrument is an ST71x-type probe with the text-menu bootloader, entered by writing Value to Register, whose menu is Menu bytes.</summary>
        public (int Register, int Value, int Menu)? ProbeBootloader;

        sealed partial class Session
        {
            enum ProbeBootStep { None, Header, Menu, Transfer, End }
            ProbeBootStep _probeBoot;
            string _probeKeys = "";

            static byte[] Text(string s, int length) => Encoding.ASCII.GetBytes(s.PadRight(length - 1) + "\n");

            int ProbeBootFrameLength() => _probeBoot == ProbeBootStep.Header || _probeBoot == ProbeBootStep.Menu || _probeBoot == ProbeBootStep.End ? 1 : 0;

            bool OnProbeBootFrame(byte[] f)
            {
                if (_s.ProbeBootloader is not var (register, value, menu)) return false;
                if (_probeBoot == ProbeBootStep.None)
                {
                    if (f.Length != 8 || f[0] != _bank.SlaveAddress || f[1] != 6 || (f[2] << 8 | f[3]) != register || (f[4] << 8 | f[5]) != value || !CrcOk(f)) return false;
                    Send(Frame(f[0], 6, f[2], f[3], f[4], f[5]));
                    Send(Text("bootloader: send abc", 73));
                    _probeBoot = ProbeBootStep.Header;
                    _probeKeys = "";
                    return true;
                }
                if (f.Length != 1) return false;
                if (_probeBoot == ProbeBootStep.Header && (_probeKeys += (char)f[0]).EndsWith("abc"))
                {
                    Send(Text("1: download", menu));
                    _probeBoot = ProbeBootStep.Menu;
                }
                else if (_probeBoot == ProbeBootStep.Menu && f[0] == '1')
                {
                    var r = Text("download", 59);
                    r[58] = C;
                    Send(r);
                    _boot = true;
                    _file = null;
                    _probeBoot = ProbeBootStep.Transfer;
                }
                else if (_probeBoot == ProbeBootStep.End && f[0] == '3') _probeBoot = ProbeBootStep.None;
                return true;
            }

            void ProbeBootBatchEnd()
            {
                if (_probeBoot != ProbeBootStep.Transfer) return;
                Send(Text("done: 3 restart", 315));
                _probeBoot = ProbeBootStep.End;
            }
        }
    }
}
