/*
 * A device-list item for a second-generation box that, on request, scans Modbus addresses upward
 * from 1 and announces the devices it finds. ItemAction shows a one-entry action sheet, and
 * choosing search resets the shared scan state (dlist, StartAddr). It then calls
 * SearchMableDevices repeatedly, and each call resumes at StartAddr and returns the next device
 * whose part number maps to a known ProductId. Scanning stops after two devices, when the user
 * declines to continue, or when the address range runs out. UpdateDeviceToMainThread then
 * publishes a DeviceDiscoveriedMessage for each device found.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using torsaTix.Core;
using Resources = torsaTix.Core.Resources;
using torsaTix.Core.ViewModels;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Shared.Message;

namespace torsaTix.Shared
{
    class Mable2ItemViewModel : DeviceItemViewModel
    {
        private SystemParam systemParam;
        private ModbusRtuDevice master;
        private List<MableDevice> dlist = new List<MableDevice>();
        /// <summary>
        /// This is the next address to probe, kept between SearchMableDevices calls so that each
        /// search continues where the previous one stopped.
        /// </summary>
        private byte StartAddr = 0x01;

        public Mable2ItemViewModel(SystemParam system, ModbusRtuDevice modbusRtuDevice, bool isBootMode = true)
            : base(system, modbusRtuDevice, isBootMode)
        {
            systemParam = system;
            master = modbusRtuDevice;
        }

        private async Task<MableDevice> SearchMableDevices(IProgressDialog progress)
        {
            MableDevice mableDevice = null;
            // Probes addresses 1 through 0x62 (98); address 0x63 is never read.
            while (StartAddr < 0x63) {
                try {
                    // Reads two holding registers starting at 41004 from the current address; any
                    // failure is caught below and logged as a timeout.
                    var tmplist = await master.ModbusRtuMaster.ReadHoldingRegistersAsync(StartAddr, 41004, 2);
                    if (tmplist.Length == 2)
                    {
                        // Word 1 is the high half and word 0 the low half of the 32-bit part
                        // number: registers {0x0002, 0x0001} give pn 0x00010002.
                        UInt32 pn = tmplist[1];
                        pn <<= 16;
                        pn += tmplist[0];
                        var productType = pn.ToProductId();
                        if (productType != ProductId.Unknown)
                        {
                            LogUtil.Info("get pn :" + pn.ToString() + "@:" + StartAddr.ToString());
                            MableDevice ret = new MableDevice(pn, StartAddr);
                            // Advances past the found address before returning, so the next call
                            // does not read the same device again.
                            StartAddr += 1;
                            //Found
                            return ret;
                        }

                    }
                }catch(Exception) {
                    LogUtil.Info(StartAddr.ToString() + ": Time out");
                }
                // The progress dialog shows the address just probed as its percent value; it is
                // not updated on the path where a device is found.
                progress.PercentComplete = StartAddr;
                StartAddr += 1;
            }
            return mableDevice;
        }

        private async void UpdateDeviceToMainThread()
        {
            var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
            for(var i =0; i < dlist.Count; i++)
            {
                // Stops at the first address that already has a master, after an alert, so later
                // devices in dlist are not published.
                if (ModbusRtuDevice.GetModbusRtuMaster(dlist[i].Addr) != null)
                {
                    await userDialogs.AlertAsync(string.Format(Resources.Resources.BleBoxItemViewModel_Dialog_ConnectDev, dlist[i].Addr), Resources.Resources.BleBoxItemViewModel_Dialog_ConnectDevHeader);
                    return;
                }
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new DeviceDiscoveriedMessage(this)
                {
                    Device = ModbusRtuDevice,
                    ModbusAddress = dlist[i].Addr,
                    ProductId = dlist[i].PN.ToProductId(),
                    Source = DeviceSource.Mable_Box_2
                });
            }
        }

        protected override async Task ItemAction()
        {
            var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
            string costomProbeString = Resources.Resources.BleBoxinemviewModel_CustomprobeString;
            string productType = await userDialogs.ActionSheetAsync(systemParam.ProductId.ToText(), null, Resources.Resources.G_Cancel,
                Resources.Resources.G_Search_Connected_Devices);
            if(productType == Resources.Resources.G_Search_Connected_Devices)
            {
                dlist.Clear();
                StartAddr = 0x01;
                using (var dlg = userDialogs.Progress(Resources.Resources.G_Search_Connected_Devices))
                {
                    bool continues = true;
                    while (continues)
                    {
                        var ret = await SearchMableDevices(dlg);
                        if (ret != null)
                        {
                            dlist.Add(ret);
                            // At most two devices are collected; after the first one, the user is
                            // asked whether to keep searching.
                            if(dlist.Count >= 2)
                            {
                                continues = false;
                            } else
                                continues = await userDialogs.ConfirmAsync(string.Format(Resources.Resources.G_ConfirmContinueSearchMessage, ret.PN.ToProductId().GetFullName()));
                        }
                        else continues = false;
                    }
                }
                UpdateDeviceToMainThread();
            }
        }
        private class MableDevice
        {
            public UInt32 PN;
            public byte Addr;
            public MableDevice(UInt32 pn, byte addr)
            {
                PN = pn;
                Addr = addr;
            }
        }
    }
}
