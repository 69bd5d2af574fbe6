using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;

namespace torsaTix.Core.Services
{
    /// <summary>
    /// Can be asked to close view models
    /// </summary>
    public interface IViewModelCloser
    {
        /// <summary>
        /// Implementations decide how the given view model is dismissed.
        /// </summary>
        void RequestClose(IMvxViewModel viewModel);
    }
}
