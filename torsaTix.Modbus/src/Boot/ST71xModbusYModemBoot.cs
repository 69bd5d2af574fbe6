/*
 * Enters the bootloader of ST71x-family and related devices over a Modbus serial stream for a
 * YModem transfer run by YModemBoot. StartYmodemAsync picks a boot register, a value and the
 * expected banner and menu lengths from ProductId. It writes the register when an RTU master is
 * present, drops parity, reads the banner and answers according to whether it contains "abc" or
 * "aa". It finishes by sending 0x31 and needs 59 bytes ending in 'C'. It catches no exceptions, so
 * transport errors reach the caller of YmodemAsync.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Modbus;
using Plugin.BLE.Abstractions;
using torsaTix.Model;

namespace torsaTix.Modbus.Boot
{
    /// <summary>
    /// Bootloader entry for the ST71x family and several Pelvorix products, chosen by ProductId.
    /// </summary>
    public class ST71xModbusYModemBoot : YModemBoot
    {
        protected ModbusRtuMaster RtuMaster;
        protected ProductId ProductId;

        public ST71xModbusYModemBoot(ProductId id, ModbusRtuMaster master, global::Modbus.IO.IStreamResource stream) : base(stream)
        {
            RtuMaster = master;
            ProductId = id;

        }


        protected override async Task<bool> StartYmodemAsync(bool isUser)
        {
            // The defaults are an 814-byte menu and a 73-byte banner. Each branch below sets the
            // menu length, and only the St77x branch changes the banner length, to 80.
            int BootMenuLengthRequest = 814;
            int BootHeaderLengthRequest = 73;
            if (ProductId == ProductId.Pelvorix53101
                || ProductId == ProductId.Pelvorix52413
                || ProductId == ProductId.Pelvorix53106)
            {
                // Enter IapBoot Mode
                if (RtuMaster != null)
                    await RtuMaster.WritSingleRegister(44003, 7);
                BootMenuLengthRequest = 315;
            }
            else if (ProductId == ProductId.Pelvorix53001 
                || ProductId== ProductId.Pelvorix53002
                || ProductId== ProductId.Pelvorix53003
                || ProductId== ProductId.Pelvorix52412)
            {
                if (RtuMaster != null)
                    await RtuMaster.WritSingleRegister(43005, 7);

                BootMenuLengthRequest = 814;
            }
            else if (ProductId == ProductId.Pelvorix51007)
            {
                // Enter IapBoot Mode
                if (RtuMaster != null)
                    await RtuMaster.WritSingleRegister(43005, 2);

                BootMenuLengthRequest = 814;
            }
            else if (ProductId.IsSt77x())
            {
                // Enter IapBoot Mode
                if (RtuMaster != null)
                    await RtuMaster.WritSingleRegister(43005, 1);

                BootMenuLengthRequest = 368;
                BootHeaderLengthRequest = 80;
            }
            else
            {
                // Enter IapBoot Mode
                if (RtuMaster != null)
                    await RtuMaster.WritSingleRegister(43005, 7);

                BootMenuLengthRequest = 814;
            }

            // The register write has already happened when a stream other than ModbusStreamAdapter
            // makes this return false.
            ModbusStreamAdapter streamAdapter = StreamResource as ModbusStreamAdapter;
            if (streamAdapter != null)
            {
                streamAdapter.SetNoParity();
            }
            else
            {
                return false;
            }


            byte[] rxBuffer = await StreamResource.WriteReadAsync(null, BootHeaderLengthRequest, 0x00);
            string str = Encoding.UTF8.GetString(rxBuffer, 0, rxBuffer.Length);
            LogUtil.Info(str);

            // The "abc" test comes first, so a banner containing both strings takes this branch.
            // The final else sends the same byte-by-byte sequence when neither string appears.
            if (str.Contains("abc") == true)
            {
                byte[] txBuffer = Encoding.UTF8.GetBytes("abc");
                await Task.Delay(500);//等待Slave发送完 打印数据
                await StreamResource.WriteAsync(txBuffer, 0, 1, 0x00);
                await Task.Delay(1);
                await StreamResource.WriteAsync(txBuffer, 1, 1, 0x00);
                await Task.Delay(1);
                await StreamResource.WriteAsync(txBuffer, 2, 1, 0x00);
                await Task.Delay(1000);//等待Slave emit process data
                byte[] x = await StreamResource.WriteReadAsync(null, BootMenuLengthRequest, 0x00);
                LogUtil.Info(Encoding.UTF8.GetString(x, 0, x.Length));
            }
            else if (str.Contains("aa") == true)
            {
                await Task.Delay(200);
                byte[] txBuffer = Encoding.UTF8.GetBytes("a");
                var x = await StreamResource.WriteReadAsync(txBuffer, BootMenuLengthRequest, 0x00);
                LogUtil.Info(Encoding.UTF8.GetString(x, 0, x.Length));
            }
            else
            {
                byte[] txBuffer = Encoding.UTF8.GetBytes("abc");
                await Task.Delay(500);//等待Slave发送完 打印数据
                await StreamResource.WriteAsync(txBuffer, 0, 1, 0x00);
                await Task.Delay(1);
                await StreamResource.WriteAsync(txBuffer, 1, 1, 0x00);
                await Task.Delay(1);
                await StreamResource.WriteAsync(txBuffer, 2, 1, 0x00);
                await Task.Delay(1000);//等待Slave emit process data
                byte[] x = await StreamResource.WriteReadAsync(null, BootMenuLengthRequest, 0x00);
                LogUtil.Info(Encoding.UTF8.GetString(x, 0, x.Length));
            }

            // Example: for Pelvorix53101 the menu read asks for 315 bytes, then this reply must be
            // 59 bytes with byte 58 equal to 0x43. A null reply returns false before logging.
            byte[] abc = { 0x31 };
            byte[] request = await StreamResource.WriteReadAsync(abc, 59, 0x00);
            if (request == null)
            {
                return false;
            }
            else
            {
                LogUtil.Info(Encoding.UTF8.GetString(request, 0, request.Length));
                return (request.Length == 59) && (request[58] == 0x43);
            }

        }

        protected override async Task<bool> EndResumeYmodemAsync(bool isUser)
        {
	        // Drains 315 bytes of closing output, waits 1 s, sends 0x33 with no reply length
	        // requested, and always reports success.
	        var xx = await StreamResource.WriteReadAsync(null, 315, 0x00);
            LogUtil.Info(Encoding.UTF8.GetString(xx, 0, xx.Length));

            await Task.Delay(1000);
            byte[] b = { 0x33 };
            await StreamResource.WriteReadAsync(b, 0, 0x00);
            return true;
        }
    }
}
