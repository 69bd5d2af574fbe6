/*
 * Bundles one device's identity and state into a plain object with public setters: GUID, Modbus
 * address, product name and IDs, serial number, firmware and hardware versions, three flags and a
 * metric unit. ProbeChartViewModel builds its reading-cache key from DeviceGuid plus SerialNum and
 * starts its unit display from MetricUnit.
 */
using MvvmCross;
using System;
using torsaTix.Model;
using torsaTix.Core.Services;

namespace torsaTix.Core
{
    [Preserve(AllMembers = true)]
    public class DevicePageParameter
    {
        public DevicePageParameter()
        {}

        public Guid DeviceGuid { get; set; }
        public byte ModbusAddress { get; set; }
        public string ProductName { get; set; }
        public ProductId ProductId { get; set; }
        public ProductId OriginalProductId { get; set; }
        public string SerialNum { get; set; }
        public string FwVersion { get; set; }
        public string HardVersion { get; set; }
        public bool IsBoot { get; set; }
        public bool IsBeacon { get; set; }
        public bool Is588Platform { get; set; }
        public MetricUnit MetricUnit { get; set; }
    }
}
