using MvvmCross.Navigation;

namespace torsaTix.PC.ViewModels
{
    /// <summary>Desktop page type for PowerPack Pro, MA-BLE-2 and MA-WB; all behaviour comes from the core page.</summary>
    public class PowerPackProPageViewModel : torsaTix.Core.ViewModels.PowerPackProPageViewModel
    {
        public PowerPackProPageViewModel(IMvxNavigationService service) : base(service)
        {
        }
    }
}
