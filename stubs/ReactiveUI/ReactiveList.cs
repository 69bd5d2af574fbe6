// Replaces ReactiveUI's legacy ReactiveList<T> and IReactiveDerivedList<T> (ReactiveUI.Legacy), written from the callers, on System.Reactive.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ReactiveUI
{
    public interface IReactivePropertyChangedEventArgs<out TSender>
    {
        string PropertyName { get; }
        TSender Sender { get; }
    }

    public class ReactivePropertyChangedEventArgs<TSender> : PropertyChangedEventArgs, IReactivePropertyChangedEventArgs<TSender>
    {
        public ReactivePropertyChangedEventArgs(TSender sender, string propertyName) : base(propertyName) => Sender = sender;
        public TSender Sender { get; }
    }
}

namespace ReactiveUI.Legacy
{
    public interface IReactiveDerivedList<T> : IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged, IDisposable
    {
        IObservable<int> CountChanged { get; }
    }

    /// <summary>An observable collection that also reports count changes and, with change tracking on,
    /// property changes of its items.</summary>
    public class ReactiveList<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Only count changes and item property changes are reported here, while the library's
        /// ReactiveList also offers streams such as Changed, ItemsAdded and ShouldReset, which this
        /// stub lacks.
        /// </summary>
        readonly Subject<int> _countChanged = new Subject<int>();
        readonly Subject<IReactivePropertyChangedEventArgs<T>> _itemChanged = new Subject<IReactivePropertyChangedEventArgs<T>>();
        readonly Dictionary<INotifyPropertyChanged, int> _tracked = new Dictionary<INotifyPropertyChanged, int>();
        int _suppress;
        int _lastCount;
        bool _changeTracking;

        public ReactiveList() { }
        public ReactiveList(IEnumerable<T> items) { AddRange(items ?? Enumerable.Empty<T>()); }

        public IObservable<int> CountChanged => _countChanged.AsObservable();
        public IObservable<IReactivePropertyChangedEventArgs<T>> ItemChanged => _itemChanged.AsObservable();

        public bool ChangeTrackingEnabled
        {
            get => _changeTracking;
            set
            {
                if (_changeTracking == value) return;
                _changeTracking = value;
                foreach (var i in this) { if (value) Track(i); else Untrack(i); }
            }
        }

        void Track(T item)
        {
            if (!_changeTracking || !(item is INotifyPropertyChanged n)) return;
            if (_tracked.TryGetValue(n, out var c)) { _tracked[n] = c + 1; return; }
            _tracked[n] = 1;
            n.PropertyChanged += OnItemPropertyChanged;
        }

        void Untrack(T item)
        {
            if (!(item is INotifyPropertyChanged n) || !_tracked.TryGetValue(n, out var c)) return;
            if (c > 1 && _changeTracking) { _tracked[n] = c - 1; return; }
            _tracked.Remove(n);
            n.PropertyChanged -= OnItemPropertyChanged;
        }

        void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
            => _itemChanged.OnNext(new ReactivePropertyChangedEventArgs<T>((T)sender, e.PropertyName));

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Track(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            Untrack(item);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            Untrack(old);
            Track(item);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            foreach (var i in old) Untrack(i);
        }

        /// <summary>Adds all items with one Reset notification.</summary>
        public void AddRange(IEnumerable<T> items)
        {
            var list = items.ToList();
            if (list.Count == 0) return;
            using (SuppressChangeNotifications()) foreach (var i in list) Add(i);
        }

        public void RemoveAll(IEnumerable<T> items)
        {
            var list = items.ToList();
            using (SuppressChangeNotifications()) foreach (var i in list) Remove(i);
        }

        /// <summary>Collection notifications are held back until disposal, which then raises one Reset.</summary>
        public IDisposable SuppressChangeNotifications()
        {
            _suppress++;
            return System.Reactive.Disposables.Disposable.Create(() => { if (--_suppress == 0) Reset(); });
        }

        public void Reset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_suppress > 0) return;
            base.OnCollectionChanged(e);
            if (Count != _lastCount) _countChanged.OnNext(_lastCount = Count);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_suppress == 0) base.OnPropertyChanged(e);
        }

        /// <summary>A read-only projection that follows this list (and, with change tracking, its items' changes).</summary>
        public IReactiveDerivedList<TNew> CreateDerivedCollection<TNew>(Func<T, TNew> selector, Func<T, bool> filter = null, Func<TNew, TNew, int> orderer = null)
            => new DerivedList<TNew>(this, selector, filter ?? (_ => true), orderer);

        /// <summary>
        /// ReactiveUI's derived collection is read-only and applies source changes item by item.
        /// This one derives from ReactiveList, so callers can still add or remove items, and
        /// Rebuild refills it whole, which raises one Reset for every source or item change.
        /// </summary>
        sealed class DerivedList<TNew> : ReactiveList<TNew>, IReactiveDerivedList<TNew>
        {
            readonly ReactiveList<T> _source;
            readonly Func<T, TNew> _selector;
            readonly Func<T, bool> _filter;
            readonly Func<TNew, TNew, int> _orderer;
            readonly IDisposable _itemSub;

            public DerivedList(ReactiveList<T> source, Func<T, TNew> selector, Func<T, bool> filter, Func<TNew, TNew, int> orderer)
            {
                _source = source;
                _selector = selector;
                _filter = filter;
                _orderer = orderer;
                source.CollectionChanged += OnSource;
                _itemSub = source.ItemChanged.Subscribe(_ => Rebuild());
                Rebuild();
            }

            void OnSource(object s, NotifyCollectionChangedEventArgs e) => Rebuild();

            void Rebuild()
            {
                var items = _source.Where(_filter).Select(_selector).ToList();
                if (_orderer != null) items.Sort(new Comparison<TNew>(_orderer));
                using (SuppressChangeNotifications())
                {
                    Clear();
                    foreach (var i in items) Add(i);
                }
            }

            public void Dispose()
            {
                _source.CollectionChanged -= OnSource;
                _itemSub.Dispose();
            }
        }
    }
}
