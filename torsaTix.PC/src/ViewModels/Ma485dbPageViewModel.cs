/*
 * Reuses the core page view model unchanged, handing the injected navigation service to its base
 * constructor.
 */
using MvvmCross.Navigation;

namespace torsaTix.PC.ViewModels.Ma485db {
    public class Ma485dbPageViewModel : torsaTix.Core.ViewModels.Ma485dbPageViewModel {
        public Ma485dbPageViewModel(IMvxNavigationService service)
            : base(service) { }
    }
}
