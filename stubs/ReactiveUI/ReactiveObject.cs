// Replaces ReactiveUI 7–9 ReactiveObject, RaiseAndSetIfChanged/RaisePropertyChanged and WhenAny/WhenAnyValue,
// written from the callers, on System.Reactive. WhenAny* follow any INotifyPropertyChanged along a property chain.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ReactiveUI
{
    public interface IReactiveObject : INotifyPropertyChanged, INotifyPropertyChanging
    {
        void RaisePropertyChanging(PropertyChangingEventArgs args);
        void RaisePropertyChanged(PropertyChangedEventArgs args);
    }

    /// <summary>
    /// The library's ReactiveObject also offers Changing, Changed, ThrownExceptions and
    /// SuppressChangeNotifications, but this stub has only the two events.
    /// </summary>
    public class ReactiveObject : IReactiveObject
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        void IReactiveObject.RaisePropertyChanging(PropertyChangingEventArgs args) => PropertyChanging?.Invoke(this, args);
        void IReactiveObject.RaisePropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }

    public interface IObservedChange<out TSender, out TValue>
    {
        TSender Sender { get; }
        Expression Expression { get; }
        TValue Value { get; }
    }

    public class ObservedChange<TSender, TValue> : IObservedChange<TSender, TValue>
    {
        public ObservedChange(TSender sender, Expression expression, TValue value)
        {
            Sender = sender;
            Expression = expression;
            Value = value;
        }
        public TSender Sender { get; }
        public Expression Expression { get; }
        public TValue Value { get; }
    }

    public static class IReactiveObjectExtensions
    {
        static readonly ConcurrentDictionary<Type, Action<object, string>> Raisers = new ConcurrentDictionary<Type, Action<object, string>>();

        /// <summary>Sets the field and raises PropertyChanged when the value differs. Objects that are not ReactiveObjects
        /// raise through their own RaisePropertyChanged(string) method.</summary>
        public static TRet RaiseAndSetIfChanged<TObj, TRet>(this TObj This, ref TRet backingField, TRet newValue, [CallerMemberName] string propertyName = null)
            where TObj : INotifyPropertyChanged
        {
            if (EqualityComparer<TRet>.Default.Equals(backingField, newValue)) return newValue;
            if (This is IReactiveObject ro) ro.RaisePropertyChanging(new PropertyChangingEventArgs(propertyName));
            backingField = newValue;
            Raise(This, propertyName);
            return newValue;
        }

        public static void RaisePropertyChanged<TSender>(this TSender This, [CallerMemberName] string propertyName = null) where TSender : IReactiveObject
            => This.RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// ReactiveUI's RaiseAndSetIfChanged accepts only IReactiveObject senders. This stub also
        /// serves other INotifyPropertyChanged types by finding, once per type, an instance method
        /// named RaisePropertyChanged or OnPropertyChanged that takes one string, and it throws
        /// InvalidOperationException when there is none.
        /// </summary>
        static void Raise(object o, string name)
        {
            if (o is IReactiveObject ro) { ro.RaisePropertyChanged(new PropertyChangedEventArgs(name)); return; }
            Raisers.GetOrAdd(o.GetType(), t =>
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => (x.Name == "RaisePropertyChanged" || x.Name == "OnPropertyChanged")
                                         && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType == typeof(string))
                    ?? throw new InvalidOperationException($"{t.Name} has no RaisePropertyChanged(string) to raise through");
                return (obj, n) => m.Invoke(obj, new object[] { n });
            })(o, name);
        }
    }

    public static class WhenAnyMixin
    {
        public static IObservable<TRet> WhenAnyValue<TSender, TRet>(this TSender This, Expression<Func<TSender, TRet>> property1)
            => Observe(This, property1).Select(v => (TRet)v).DistinctUntilChanged();

        public static IObservable<Tuple<T1, T2>> WhenAnyValue<TSender, T1, T2>(this TSender This,
            Expression<Func<TSender, T1>> property1, Expression<Func<TSender, T2>> property2)
            => This.WhenAnyValue(property1).CombineLatest(This.WhenAnyValue(property2), Tuple.Create);

        public static IObservable<Tuple<T1, T2, T3>> WhenAnyValue<TSender, T1, T2, T3>(this TSender This,
            Expression<Func<TSender, T1>> property1, Expression<Func<TSender, T2>> property2, Expression<Func<TSender, T3>> property3)
            => This.WhenAnyValue(property1).CombineLatest(This.WhenAnyValue(property2), This.WhenAnyValue(property3), Tuple.Create);

        public static IObservable<TRet> WhenAnyValue<TSender, T1, T2, TRet>(this TSender This,
            Expression<Func<TSender, T1>> property1, Expression<Func<TSender, T2>> property2, Func<T1, T2, TRet> selector)
            => This.WhenAnyValue(property1).CombineLatest(This.WhenAnyValue(property2), selector);

        public static IObservable<TRet> WhenAny<TSender, TRet, T1>(this TSender This,
            Expression<Func<TSender, T1>> property1, Func<IObservedChange<TSender, T1>, TRet> selector)
            => Observe(This, property1).Select(v => selector(new ObservedChange<TSender, T1>(This, property1.Body, (T1)v)));

        /// <summary>Gives the value at the end of the property chain now and after every change of any link; nothing while a link is null.</summary>
        static IObservable<object> Observe<TSender, TRet>(TSender root, Expression<Func<TSender, TRet>> expression)
        {
            // Only INotifyPropertyChanged is watched along the chain, whereas ReactiveUI also
            // picks other observation mechanisms per type, such as a platform's dependency
            // properties. A link without it is read once, and its later changes are missed until
            // an earlier link changes.
            var chain = Chain(expression.Body);
            return Observable.Create<object>(obs =>
            {
                var gate = new object();
                var hooks = new IDisposable[chain.Length];
                var disposed = false;

                void Hook(int from, object target)
                {
                    lock (gate)
                    {
                        if (disposed) return;
                        for (var j = from; j < chain.Length; j++) { hooks[j]?.Dispose(); hooks[j] = null; }
                        var cur = target;
                        for (var j = from; j < chain.Length; j++)
                        {
                            if (cur == null) return;
                            if (cur is INotifyPropertyChanged inpc)
                            {
                                var level = j;
                                var holder = cur;
                                var name = chain[j].Name;
                                PropertyChangedEventHandler h = (s, e) =>
                                {
                                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Hook(level, holder);
                                };
                                inpc.PropertyChanged += h;
                                hooks[j] = Disposable.Create(() => inpc.PropertyChanged -= h);
                            }
                            cur = chain[j] is PropertyInfo p ? p.GetValue(cur) : ((FieldInfo)chain[j]).GetValue(cur);
                        }
                        obs.OnNext(cur);
                    }
                }

                Hook(0, root);
                return Disposable.Create(() =>
                {
                    lock (gate)
                    {
                        disposed = true;
                        foreach (var h in hooks) h?.Dispose();
                    }
                });
            });
        }

        static MemberInfo[] Chain(Expression body)
        {
            var list = new List<MemberInfo>();
            var e = body is UnaryExpression u ? u.Operand : body;
            while (e is MemberExpression m)
            {
                list.Insert(0, m.Member);
                e = m.Expression;
            }
            if (!(e is ParameterExpression)) throw new NotSupportedException("Only property chains are supported: " + body);
            return list.ToArray();
        }
    }
}
