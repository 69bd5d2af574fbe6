/*
 * Records one slave's address and mode, plus a platform flag. The byte constructor casts its mode
 * and formats ver and rev, so 1 and 2 give "Bootloader, v1.2", and it leaves Is588Platform false.
 */
namespace torsaTix.Modbus
{
    public class SlaveStatus
    {
        public SlaveStatus(byte slave, SlaveMode mode, bool is588platform = false)
        {
            SlaveAddress = slave;
            Mode = mode;
            Is588Platform = is588platform;
        }

        public SlaveStatus(byte slave, byte mode, byte ver, byte rev) : this(slave, (SlaveMode)mode)
        {
            BootLoaderVersion = $"Bootloader, v{ver}.{rev}";
        }
        public SlaveMode Mode { get; }

        public byte SlaveAddress { get; }

        public string BootLoaderVersion { get; set; }

        public bool Is588Platform { get; set; }
    }
}
