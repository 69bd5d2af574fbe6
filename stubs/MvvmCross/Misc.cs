// Replaces MvvmCross 6.x value converters, views container and the names the code only imports
// (MvvmCross.Converters, .Views, .Logging, .Localization), written from the callers.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using MvvmCross.IoC;
using MvvmCross.ViewModels;

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        /// <summary>
        /// A value that is not a TFrom gives null here; the MvvmCross base converter returns
        /// MvxBindingConstant.UnsetValue when the cast fails.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is TFrom v || (value == null && default(TFrom) == null) ? Convert((TFrom)value, targetType, parameter, culture) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => ConvertBack((TTo)value, targetType, parameter, culture);

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}

namespace MvvmCross.Views
{
    public interface IMvxView
    {
        IMvxViewModel ViewModel { get; set; }
    }

    public interface IMvxViewsContainer
    {
        void Add(Type viewModelType, Type viewType);
        void Add<TViewModel, TView>() where TViewModel : IMvxViewModel;
        Type GetViewType(Type viewModelType);
    }

    /// <summary>View model type → view type; unknown view models fall back to the view named like it (FooViewModel → FooView),
    /// also trying the view model's base types.</summary>
    public class MvxViewsContainer : IMvxViewsContainer
    {
        readonly ConcurrentDictionary<Type, Type> _map = new ConcurrentDictionary<Type, Type>();
        public void Add(Type viewModelType, Type viewType) => _map[viewModelType] = viewType;
        public void Add<TViewModel, TView>() where TViewModel : IMvxViewModel => Add(typeof(TViewModel), typeof(TView));

        public Type GetViewType(Type viewModelType)
        {
            for (var t = viewModelType; t != null && t != typeof(object); t = t.BaseType)
            {
                if (_map.TryGetValue(t, out var v)) return v;
                if (!t.Name.EndsWith("ViewModel")) continue;
                var name = t.Name.Substring(0, t.Name.Length - "Model".Length);
                var found = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.ExceptionSafeGetTypes())
                    .FirstOrDefault(x => x.Name == name && !typeof(IMvxViewModel).IsAssignableFrom(x));
                if (found != null) return _map[viewModelType] = found;
            }
            // Nothing found gives null in this stub; the MvvmCross container throws a
            // KeyNotFoundException for a view model with no view.
            return null;
        }
    }
}

namespace MvvmCross.Logging
{
    public enum MvxLogLevel { Trace, Debug, Info, Warn, Error, Fatal }
}

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider { }
}
