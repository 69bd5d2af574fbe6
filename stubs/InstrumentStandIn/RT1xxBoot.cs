// Stand-in for the RT1xx probe's bootloader text menu: writing 10 to register 43000 (FC 6) restarts the probe into its
// loader, which wakes with a 1-byte prompt; "qwe" brings the 200-byte menu; '1' answers 62 bytes ending in 'C' and starts
// the YModem receive; after the batch ends it prints a 294-byte end text; '3' restarts into the app.
namespace InstrumentStandIn
{
    public sealed partial class ModbusSlaveStandIn
    {
        /// <summary>Set: the instrument is an RT1xx probe with its text-menu bootloader.</summary>
        public bool Rt1xxBootloader;

        sealed partial class Session
        {
            enum Rt1xxStep { None, Prompt, Menu, Transfer, End }
            Rt1xxStep _rt1xx;
            string _rt1xxKeys = "";

            int Rt1xxBootFrameLength() => _rt1xx == Rt1xxStep.Prompt || _rt1xx == Rt1xxStep.Menu || _rt1xx == Rt1xxStep.End ? 1 : 0;

            bool OnRt1xxBootFrame(byte[] f)
            {
                if (!_s.Rt1xxBootloader) return false;
                if (_rt1xx == Rt1xxStep.None)
                {
                    if (f.Length != 8 || f[0] != _bank.SlaveAddress || f[1] != 6 || (f[2] << 8 | f[3]) != 43000 || (f[4] << 8 | f[5]) != 10 || !CrcOk(f)) return false;
                    Send(Frame(f[0], 6, f[2], f[3], f[4], f[5]));
                    Send(Text("", 1));
                    _rt1xx = Rt1xxStep.Prompt;
                    _rt1xxKeys = "";
                    return true;
                }
                if (f.Length != 1) return false;
                if (_rt1xx == Rt1xxStep.Prompt && (_rt1xxKeys += (char)f[0]).EndsWith("qwe"))
                {
                    Send(Text("RT1xx loader  1: download  3: run", 200));
                    _rt1xx = Rt1xxStep.Menu;
                }
                else if (_rt1xx == Rt1xxStep.Menu && f[0] == '1')
                {
                    var r = Text("download", 62);
                    r[61] = C;
                    Send(r);
                    _boot = true;
                    _file = null;
                    _rt1xx = Rt1xxStep.Transfer;
                }
                else if (_rt1xx == Rt1xxStep.End && f[0] == '3') _rt1xx = Rt1xxStep.None;
                return true;
            }

            void Rt1xxBootBatchEnd()
            {
                if (_rt1xx != Rt1xxStep.Transfer) return;
                Send(Text("done: 3 restart", 294));
                _rt1xx = Rt1xxStep.End;
            }
        }
    }
}
