/*
 * Declares a platform-specific hook that checks and requests Bluetooth permission.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace torsaTix.Core.Helpers
{
    public interface IPlatformHelpers
    {
        Task<PermissionStatus> CheckAndRequestBluetoothPermissions();
    }
}
