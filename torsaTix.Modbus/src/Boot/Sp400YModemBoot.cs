/*
 * Runs a YModem transfer over a TCP socket wrapped in a ModbusRtuTcpAdapter, which both YModemBoot
 * and a BootMenuTransport use. Bootloader entry and the version and download-result queries go
 * through the boot menu transport. The end step does nothing and reports success.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using torsaTix.Model;
using torsaTix.Tcp;

namespace torsaTix.Modbus.Boot
{
    public class Sp400YModemBoot : YModemBoot
    {
        private BootMenuTransport _bootMenu;
        private CancellationTokenSource _cts = new CancellationTokenSource();
        public Sp400YModemBoot(TcpSocket tcpSocket) : base(new ModbusRtuTcpAdapter(tcpSocket))
        {
            _bootMenu = new BootMenuTransport(StreamResource);
        }

        public async Task<string> GetVersionAsync()
        {
            return await _bootMenu.GetVerisonAsync();
        }

        protected override async Task<bool> StartYmodemAsync(bool isUser)
        {
            return await _bootMenu.StartYmodemAsync(isUser);
        }

        protected override async Task<bool> EndResumeYmodemAsync(bool isUser)
        {
            return await Task.FromResult(true);
        }

        public async Task<string> GetDownloadResult()
        {
            return await _bootMenu.GetDownloadResult();
        }
    }
}
