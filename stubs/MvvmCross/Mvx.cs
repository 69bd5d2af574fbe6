// Replaces MvvmCross 6.x core IoC (MvvmCross, MvvmCross.IoC): Mvx static access, the IoC container with
// constructor injection, CreatableTypes registration helpers and PreserveAttribute. Written from the callers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        static IMvxIoCProvider _ioc;
        /// <summary>
        /// The first read creates and installs a container here; in MvvmCross this property stays
        /// null until setup initializes the provider.
        /// </summary>
        public static IMvxIoCProvider IoCProvider => _ioc ??= MvxIoCProvider.Initialize();
        internal static void SetProvider(IMvxIoCProvider ioc) => _ioc = ioc;

        public static T Resolve<T>() where T : class => IoCProvider.Resolve<T>();
        public static bool TryResolve<T>(out T resolved) where T : class => IoCProvider.TryResolve(out resolved);
        public static void RegisterSingleton<T>(T instance) where T : class => IoCProvider.RegisterSingleton(instance);
        public static void RegisterSingleton<T>(Func<T> constructor) where T : class => IoCProvider.RegisterSingleton(constructor);
        public static void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom => IoCProvider.RegisterType<TFrom, TTo>();
        public static T IoCConstruct<T>() where T : class => IoCProvider.IoCConstruct<T>();
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}

namespace MvvmCross.IoC
{
    public class MvxIoCResolveException : Exception
    {
        public MvxIoCResolveException(string message) : base(message) { }
    }

    public interface IMvxIoCProvider
    {
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterSingleton(Type type, object instance);
        void RegisterSingleton(Type type, Func<object> constructor);
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterType(Type from, Type to);
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
    }

    /// <summary>Container: singletons, lazy singletons and per-resolve types; builds classes through their widest resolvable constructor.</summary>
    public class MvxIoCProvider : IMvxIoCProvider
    {
        readonly ConcurrentDictionary<Type, Func<object>> _resolvers = new ConcurrentDictionary<Type, Func<object>>();

        public static IMvxIoCProvider Instance => Mvx.IoCProvider;

        /// <summary>Creates a fresh container and makes it the one Mvx uses.</summary>
        public static IMvxIoCProvider Initialize()
        {
            var ioc = new MvxIoCProvider();
            Mvx.SetProvider(ioc);
            return ioc;
        }

        public bool CanResolve(Type type) => _resolvers.ContainsKey(type);
        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (TryResolve(type, out var o)) return o;
            throw new MvxIoCResolveException($"Failed to resolve type {type.FullName}");
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var ok = TryResolve(typeof(T), out var o);
            resolved = o as T;
            return ok;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            resolved = null;
            if (!_resolvers.TryGetValue(type, out var f)) return false;
            resolved = f();
            return true;
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        public object IoCConstruct(Type type)
        {
            var ctors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance).OrderByDescending(c => c.GetParameters().Length);
            foreach (var ctor in ctors)
            {
                var ps = ctor.GetParameters();
                var args = new object[ps.Length];
                var ok = true;
                for (var i = 0; i < ps.Length && ok; i++)
                {
                    if (TryResolve(ps[i].ParameterType, out var a)) args[i] = a;
                    else if (ps[i].HasDefaultValue) args[i] = ps[i].DefaultValue;
                    else ok = false;
                }
                if (ok) return ctor.Invoke(args);
            }
            throw new MvxIoCResolveException($"Failed to construct {type.FullName}: no constructor whose parameters can all be resolved");
        }

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class => RegisterSingleton(typeof(TInterface), instance);
        public void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class => RegisterSingleton(typeof(TInterface), () => constructor());
        public void RegisterSingleton(Type type, object instance) => _resolvers[type] = () => instance;

        public void RegisterSingleton(Type type, Func<object> constructor)
        {
            var lazy = new Lazy<object>(constructor, true);
            _resolvers[type] = () => lazy.Value;
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom => RegisterType(typeof(TFrom), typeof(TTo));
        public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class => _resolvers[typeof(TInterface)] = () => constructor();
        public void RegisterType(Type from, Type to) => _resolvers[from] = () => IoCConstruct(to);

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterSingleton(typeof(TInterface), () => IoCConstruct(typeof(TType)));
    }

    public class ServiceTypeAndImplementationTypePair
    {
        public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
        {
            ServiceTypes = serviceTypes;
            ImplementationType = implementationType;
        }
        public List<Type> ServiceTypes { get; }
        public Type ImplementationType { get; }
    }

    public static class MvxTypeExtensions
    {
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
            => assembly.ExceptionSafeGetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                                                           && t.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Any());

        public static IEnumerable<Type> ExceptionSafeGetTypes(this Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith) => types.Where(t => t.Name.EndsWith(endingWith));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));

        /// <summary>Each implementation is built once, on first resolve of any of its interfaces, and shared by them.</summary>
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            var ioc = Mvx.IoCProvider;
            foreach (var pair in pairs)
            {
                if (pair.ServiceTypes.Count == 0) continue;
                var impl = pair.ImplementationType;
                var lazy = new Lazy<object>(() => ioc.IoCConstruct(impl), true);
                foreach (var service in pair.ServiceTypes) ioc.RegisterSingleton(service, () => lazy.Value);
            }
        }
    }
}
