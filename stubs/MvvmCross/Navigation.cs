// Replaces MvvmCross 6.x navigation (MvvmCross.Navigation) and the presenter contract (MvvmCross.Presenters), written from the callers.
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    /// <summary>
    /// Holds only these navigate and close calls. The MvvmCross interface also takes a presentation
    /// bundle and a cancellation token, and raises events before and after navigating and closing.
    /// This stub has none of those.
    /// </summary>
    public interface IMvxNavigationService
    {
        Task<bool> Navigate(Type viewModelType);
        Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task<bool> Navigate(IMvxViewModel viewModel);
        Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param);
        Task<bool> Close(IMvxViewModel viewModel);
    }

    /// <summary>Builds view models through IoC (a registered type wins, so a host may substitute a subclass), runs
    /// Prepare/Prepare(param), starts Initialize, then hands the view model to the presenter the host set.</summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        public MvxNavigationService(IMvxViewPresenter presenter = null) => Presenter = presenter;

        public IMvxViewPresenter Presenter { get; set; }

        protected virtual IMvxViewModel Load(Type viewModelType)
        {
            var ioc = Mvx.IoCProvider;
            return (IMvxViewModel)(ioc.CanResolve(viewModelType) ? ioc.Resolve(viewModelType) : ioc.IoCConstruct(viewModelType));
        }

        public Task<bool> Navigate(Type viewModelType) => Navigate(Load(viewModelType));
        public Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel => Navigate(typeof(TViewModel));

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
            => Navigate((IMvxViewModel<TParameter>)Load(typeof(TViewModel)), param);

        public Task<bool> Navigate(IMvxViewModel viewModel)
        {
            viewModel.Prepare();
            return Show(viewModel);
        }

        public Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param)
        {
            viewModel.Prepare();
            viewModel.Prepare(param);
            return Show(viewModel);
        }

        async Task<bool> Show(IMvxViewModel viewModel)
        {
            viewModel.InitializeTask = viewModel.Initialize();
            var shown = Presenter != null && await Presenter.Show(new MvxViewModelRequest(viewModel));
            try { await viewModel.InitializeTask; }
            catch (Exception e) { Trace.WriteLine($"Initialize of {viewModel.GetType().Name} failed: {e}"); }
            return shown;
        }

        public async Task<bool> Close(IMvxViewModel viewModel)
        {
            if (Presenter == null || !await Presenter.Close(viewModel)) return false;
            viewModel.ViewDestroy();
            return true;
        }
    }
}

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}

namespace MvvmCross.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public abstract class MvxBasePresentationAttribute : Attribute { }
}
