/*
 * Stand-alone view model that sends a firmware .bin to an ST71x device over a serial port by
 * YModem, without a device page. It lists the machine's COM ports and exposes the chosen port,
 * file path and progress as change-notifying properties. StartBootAsync opens the port at the scan
 * baud rate, runs ST71xModbusYModemBoot on the port's stream, feeds progress back, disconnects and
 * returns the YModem code.
 */
using MvvmCross;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using torsaTix.Core;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Modbus.Boot;
using torsaTix.PC.WpfUserDialog;
using torsaTix.Rn4020;

namespace torsaTix.PC.ViewModels.Probe
{
    public class ST71XBootViewModel : MvxViewModel
    {
        string yModemCmd;

        public ST71XBootViewModel()
        {
            // The port list is read once, at construction, so a port that appears later is not
            // listed; with exactly one port it is preselected, otherwise the user must choose.
            this.CommPorts = global::System.IO.Ports.SerialPort.GetPortNames().ToList();
            if (this.CommPorts.Count == 1)
            {
                this.SelectedPort = this.CommPorts[0];
            }
        }

        public string YModemCmd
        {
            get
            {
                return this.yModemCmd;
            }
            set
            {
                if (string.Equals(this.yModemCmd, value, StringComparison.InvariantCulture))
                {
                    return;
                }

                this.yModemCmd = value;
                this.RaisePropertyChanged(nameof(this.YModemCmd));
            }
        }
        string binFilePath;

        public string BinFilePath
        {
            get
            {
                return this.binFilePath;
            }
            set
            {
                if (string.Equals(this.binFilePath, value, StringComparison.InvariantCulture))
                {
                    return;
                }

                this.binFilePath = value;
                this.RaisePropertyChanged(nameof(this.BinFilePath));
            }
        }

        List<string> commPorts;

        public List<string> CommPorts
        {
            get
            {
                return this.commPorts;
            }

            protected set
            {
                // object.Equals on a List compares references, so assigning a new list with the
                // same items still raises the change notification.
                if (object.Equals(this.CommPorts, value))
                {
                    return;
                }

                this.commPorts = value;
                this.RaisePropertyChanged(nameof(this.CommPorts));
            }
        }

        string selectedPort;

        public string SelectedPort
        {
            get
            {
                return this.selectedPort;
            }

            set
            {
                if (string.Equals(selectedPort, value, StringComparison.InvariantCulture))
                {
                    return;
                }

                this.selectedPort = value;
                this.RaisePropertyChanged(nameof(this.SelectedPort));
            }
        }
        int progress;
        public int Progress
        {
            get
            {
                return this.progress;
            }
            set
            {
                if (this.progress == value)
                {
                    return;
                }

                this.progress = value;
                this.RaisePropertyChanged(nameof(this.Progress));
            }
        }

        /// <summary>
        /// SelectedPort and BinFilePath must be set first; a missing file makes ReadAllBytes throw,
        /// and exceptions reach the caller.
        /// </summary>
        public async Task<int> StartBootAsync()
        {
            string comPort = SelectedPort;
            // The baud rate is the static value from DeviceScanViewModel, not a setting of this
            // view model.
            int baude = DeviceScanViewModel.Baud;

            SerialAdapter adapter = new SerialAdapter();
            adapter.Open(comPort, baude);
            SerialModbusRtuDevice SerialDevice = new SerialModbusRtuDevice(false, adapter.SerialPort, comPort, adapter.Guid);
            // The product id is always ST712 whatever file is chosen, and the master argument is
            // null, so the boot goes only through the serial stream resource.
            ST71xModbusYModemBoot bootDevice = new ST71xModbusYModemBoot(ProductId.ST712, null, SerialDevice.StreamResource);
            byte[] rawFile = File.ReadAllBytes(BinFilePath);

            int error = await bootDevice.YmodemAsync(BinFilePath, rawFile.Length, rawFile, p =>
            {
                // The callback value is stored as is, unlike the device-page paths, which rescale
                // it onto 1 to 100.
                Progress = p;
            }
            );

            // The port is disconnected with slave address 0 whatever the YModem result, and the
            // code is then returned unchanged.
            await SerialDevice.DisconnectAsyc(0);

            return error;
        }
    }
}
