/*
 * Defines payloads for the MvvmCross messenger. Each derives from MvxMessage, whose constructor
 * takes only the sender. The data travels in settable properties that publishers fill in after
 * construction.
 */
using MvvmCross.Converters;
using MvvmCross.Plugin.Messenger;
using torsaTix.Modbus;
using torsaTix.Model;

namespace torsaTix.Shared.Message
{
    public class DeviceDiscoveriedMessage : MvxMessage
    {
        public DeviceSource Source { get; set; }
        public byte ModbusAddress { get; set; }
        public string macAddress { get; set; }
        public ProductId ProductId { get; set; }
        public ModbusRtuDevice Device { get; set; }
        /// <summary>
        /// Gets or sets the parent identifier.
        /// </summary>
        public string ParentId { get; set; }

        public DeviceDiscoveriedMessage(object sender) : base(sender)
        {
        }
    }

    /// <summary>
    /// Carries only a DeviceSource and no device details.
    /// </summary>
    public class DeviceCleanMessage : MvxMessage
    {
        public DeviceSource Source { get; set; }

        public DeviceCleanMessage(object sender) : base(sender)
        {
        }
    }

    public class LevelLogMessage : MvxMessage
    {
        public LevelLogMessage(object sender) : base(sender)
        {
        }

        public CorrosionLevelLog LogMeasure { get; set; }

        /// <summary>
        /// Clear is a separate flag beside LogMeasure; the message itself ties neither value to the
        /// other.
        /// </summary>
        public bool Clear { get; set; }
    }

    /// <summary>
    /// Identifies a device by serial number plus ProductId, whereas the discovery message carries a
    /// Modbus address, MAC text and device object.
    /// </summary>
    public class ToggleReadingMessage : MvxMessage
    {
        public string SN { get; set; }
        public ProductId Id { get; set; }
        public bool Start { get; set; }

        public ToggleReadingMessage(object sender) : base(sender)
        {
        }
    }

    /// <summary>
    /// MetricUnitViewModel subscribes to this message and applies MetricUnit without checking SN or
    /// Id. As a result, every subscribed instance takes every unit change.
    /// </summary>
    public class UnitMessage : MvxMessage
    {
        public string SN { get; set; }
        public ProductId Id { get; set; }
        public MetricUnit MetricUnit { get; set; }

        public UnitMessage(object sender) : base(sender)
        {
        }
    }
}
