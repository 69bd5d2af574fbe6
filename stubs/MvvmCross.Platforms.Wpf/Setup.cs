// Replaces the MvvmCross.Platforms.Wpf setup: the core setup run on the WPF dispatcher, with views found in the
// view assemblies (MvxViewFor, or the view model of an MvxWindow<T>) and the WPF presenter over a root content control.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Threading;
using MvvmCross.Base;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Platforms.Wpf.Presenters;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Wpf.Core
{
    public abstract class MvxWpfSetup : MvxSetup
    {
        protected Dispatcher UiDispatcher { get; private set; }
        protected ContentControl Root { get; private set; }

        public virtual void PlatformInitialize(Dispatcher uiThreadDispatcher, ContentControl root)
        {
            UiDispatcher = uiThreadDispatcher;
            Root = root;
        }

        protected virtual IEnumerable<Assembly> GetViewAssemblies() => new[] { GetType().Assembly };

        protected override IMvxMainThreadDispatcher CreateMainThreadDispatcher()
            => new MvxSynchronizationContextDispatcher(new DispatcherSynchronizationContext(UiDispatcher));

        protected override IMvxViewsContainer CreateViewsContainer()
        {
            var container = base.CreateViewsContainer();
            foreach (var type in GetViewAssemblies().SelectMany(a => a.ExceptionSafeGetTypes()))
            {
                var viewModel = type.GetCustomAttribute<MvxViewForAttribute>()?.ViewModel ?? WindowViewModel(type);
                if (viewModel != null) container.Add(viewModel, type);
            }
            return container;
        }

        static Type WindowViewModel(Type type)
        {
            for (var t = type.BaseType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(MvxWindow<>)) return t.GetGenericArguments()[0];
            return null;
        }

        protected override IMvxViewPresenter CreateViewPresenter() => new MvxWpfViewPresenter(Root);
    }

    public class MvxWpfSetup<TApplication> : MvxWpfSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp() => new TApplication();
    }
}
