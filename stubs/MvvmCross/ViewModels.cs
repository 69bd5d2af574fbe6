// Replaces MvvmCross 6.x MvvmCross.ViewModels (view-model bases, lifecycle, application and app start), written from the callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
            => RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));

        public virtual Task RaisePropertyChanged<T>(Expression<Func<T>> property)
            => RaisePropertyChanged(PropertyName(property));

        /// <summary>
        /// Raises the event inline on the calling thread and returns a finished task. The MvvmCross
        /// base can first marshal the event to the main thread.
        /// </summary>
        public virtual Task RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
            return Task.CompletedTask;
        }

        internal static string PropertyName<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression u ? u.Operand : property.Body;
            return body is MemberExpression m ? m.Member.Name : throw new ArgumentException("not a property expression", nameof(property));
        }

        /// <summary>Runs the action through the registered main-thread dispatcher, or inline when none is registered.</summary>
        protected void InvokeOnMainThread(Action action, bool maskExceptions = true)
        {
            // maskExceptions is ignored in this stub. MvvmCross passes it on to the dispatcher,
            // which then masks exceptions thrown by the action.
            if (Mvx.IoCProvider.TryResolve<IMvxMainThreadDispatcher>(out var d)) d.RequestMainThreadAction(action);
            else action();
        }
    }

    public interface IMvxViewModel : INotifyPropertyChanged
    {
        void ViewAppeared();
        void ViewDestroy(bool viewFinishing = true);
        void Prepare();
        Task Initialize();
        Task InitializeTask { get; set; }
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewAppeared() { }
        public virtual void ViewDestroy(bool viewFinishing = true) { }
        public virtual void Prepare() { }
        public virtual Task Initialize() => Task.CompletedTask;
        /// <summary>The running Initialize started by the navigation service.</summary>
        public Task InitializeTask { get; set; }
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    /// <summary>
    /// Has only the two constructors. The MvvmCross collection also offers range operations such as
    /// AddRange, which this stub lacks.
    /// </summary>
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection() { }
        public MvxObservableCollection(IEnumerable<T> items) : base(items) { }
    }

    /// <summary>What the navigation service hands to the presenter: the prepared view model.</summary>
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(IMvxViewModel viewModel)
        {
            ViewModelInstance = viewModel;
            ViewModelType = viewModel.GetType();
        }
        public Type ViewModelType { get; }
        public IMvxViewModel ViewModelInstance { get; }
    }

    /// <summary>Only built by the linker-include list; nothing asks it to find a type.</summary>
    public class MvxViewModelViewTypeFinder
    {
        public MvxViewModelViewTypeFinder(object viewModelByNameLookup, object viewModelTypeToTypeLookup) { }
    }

    public interface IMvxApplication
    {
        void Initialize();
        Task Startup();
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
        Task StartAsync(object hint = null);
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize() { }
        public virtual Task Startup() => Task.CompletedTask;

        protected IEnumerable<Type> CreatableTypes() => CreatableTypes(GetType().GetTypeInfo().Assembly);
        protected IEnumerable<Type> CreatableTypes(Assembly assembly) => assembly.CreatableTypes();

        /// <summary>The app start is built through IoC (constructor injection) when first resolved.</summary>
        protected void RegisterCustomAppStart<TMvxAppStart>() where TMvxAppStart : class, IMvxAppStart
            => Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, TMvxAppStart>();
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }
        protected IMvxNavigationService NavigationService { get; }
        public bool IsStarted { get; private set; }

        public void Start(object hint = null) => _ = StartAsync(hint);

        public async Task StartAsync(object hint = null)
        {
            if (IsStarted) return;
            IsStarted = true;
            await Application.Startup();
            await NavigateToFirstViewModel(hint);
        }

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }

    public class MvxAppStart<TViewModel> : MvxAppStart where TViewModel : IMvxViewModel
    {
        public MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService) : base(application, navigationService) { }
        protected override Task NavigateToFirstViewModel(object hint = null) => NavigationService.Navigate(typeof(TViewModel));
    }
}
