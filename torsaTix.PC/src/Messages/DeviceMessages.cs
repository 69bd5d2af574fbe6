using System;
using torsaTix.Core.ViewModels;
using torsaTix.PC.ViewModels;
using torsaTix.Rn4020;

namespace torsaTix.PC.Messages
{
    /// <summary>The device list's selection changed (ItemVm null: nothing selected).</summary>
    public class DeviceItemMessage
    {
        public ItemViewModel ItemVm { get; set; }
        public bool IsInBoot { get; set; }
    }

    /// <summary>A serial link (USB-RS485 or BLE dongle) is open; the device list connects the slave at ModbusAddress (0: ask the link).</summary>
    public class SerialDeviceMessage
    {
        public Guid Guid { get; set; }
        public SerialModbusRtuDevice SerialModbusRtuDevice { get; set; }
        public byte ModbusAddress { get; set; }
        public string macAddress { get; set; }
    }

    /// <summary>A Windows Bluetooth LE link is open.</summary>
    public class SystemBleDeviceMessage
    {
        public Guid Guid { get; set; }
        public SystemBleModbusRtuDevice SystemBleModbusRtuDevice { get; set; }
        public byte ModbusAddress { get; set; }
        public string macAddress { get; set; }
    }

    /// <summary>The PC joined the Wi-Fi of a device; the device list scans it.</summary>
    public class WifiScanMessage
    {
        public WifiScanMessage(string ssid)
        {
            DeviceSsid = ssid;
        }

        public string DeviceSsid { get; }
    }
}
