/*
 * Device info row with two extra double columns: installation height and TankVolome.
 */
using Xamarin.Forms.Internals;

namespace torsaTix.Sqlite
{
    [Preserve(AllMembers = true)]
    public class LevelDeviceInfoEntity : DeviceInfoEntity
    {
        public double InstallationHeight { get; set; }
        public double TankVolome { get; set; }
    }
}
