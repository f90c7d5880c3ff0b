// Stand-in for MvvmCross (not served by any registry here): IoC container with singletons,
// lazy singletons, dynamic registrations and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        T Resolve<T>() where T : class;
        object IoCConstruct(Type type);
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void RegisterSingleton(Type tInterface, Func<object> theConstructor);
        void RegisterType(Type tFrom, Type tTo);
        void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
    }

    public class MvxIoCResolveException : Exception
    {
        public MvxIoCResolveException(string message) : base(message) { }
    }

    public class MvxIoCProvider : IMvxIoCProvider
    {
        // One registration: a fixed instance, a lazy singleton (created once, at first resolve) or a dynamic factory.
        private sealed class Entry
        {
            public object Instance;
            public Func<object> Factory;
            public bool IsSingleton;
            public bool Creating;
            public readonly object Gate = new object();
        }

        private readonly Dictionary<Type, Entry> _entries = new Dictionary<Type, Entry>();
        private readonly object _lock = new object();

        // Makes a fresh, empty container and sets it as Mvx.IoCProvider.
        public static IMvxIoCProvider Initialize()
        {
            // Each call puts a new empty container in Mvx.IoCProvider and drops earlier
            // registrations, whereas MvvmCross's Initialize returns the existing provider when one
            // is already set.
            var provider = new MvxIoCProvider();
            Mvx.IoCProvider = provider;
            return provider;
        }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_lock) return _entries.ContainsKey(type);
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            Entry entry;
            lock (_lock)
            {
                // Types are looked up only by exact type here, so a registration of an open
                // generic type never serves a closed one, whereas MvvmCross builds the closed type
                // from an open generic registration.
                if (!_entries.TryGetValue(type, out entry))
                    throw new MvxIoCResolveException($"Failed to resolve type {type.FullName}: nothing is registered for it in the IoC container");
            }
            if (!entry.IsSingleton) return entry.Factory();

            lock (entry.Gate)
            {
                if (entry.Factory == null) return entry.Instance;
                if (entry.Creating)
                    throw new MvxIoCResolveException($"Circular dependency while creating the lazy singleton {type.FullName}");
                entry.Creating = true;
                try
                {
                    var instance = entry.Factory();
                    entry.Instance = instance;
                    entry.Factory = null;
                    return instance;
                }
                finally
                {
                    entry.Creating = false;
                }
            }
        }

        // Constructor injection: the public constructor with the most parameters that can all be resolved
        // (a parameter with a default value may be left unresolved).
        public object IoCConstruct(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
                throw new MvxIoCResolveException($"Cannot construct {type.FullName}: it is abstract, an interface or an open generic type");

            string failure = null;
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                var missing = parameters.FirstOrDefault(p => !CanResolve(p.ParameterType) && !p.HasDefaultValue);
                if (missing != null)
                {
                    failure ??= $"parameter '{missing.Name}' of type {missing.ParameterType.FullName} is not registered";
                    continue;
                }
                var args = parameters.Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray();
                try
                {
                    return ctor.Invoke(args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Throw(e.InnerException);
                    throw;
                }
            }
            throw new MvxIoCResolveException($"Cannot construct {type.FullName}: " + (failure ?? "it has no public constructor"));
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            if (theObject == null) throw new ArgumentNullException(nameof(theObject));
            Set(typeof(TInterface), new Entry { Instance = theObject, IsSingleton = true });
        }

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
        {
            if (theConstructor == null) throw new ArgumentNullException(nameof(theConstructor));
            Set(typeof(TInterface), new Entry { Factory = () => theConstructor(), IsSingleton = true });
        }

        public void RegisterSingleton(Type tInterface, Func<object> theConstructor)
        {
            if (theConstructor == null) throw new ArgumentNullException(nameof(theConstructor));
            Set(tInterface, new Entry { Factory = theConstructor, IsSingleton = true });
        }

        // Dynamic: a new instance of tTo (built by constructor injection) at each resolve.
        public void RegisterType(Type tFrom, Type tTo)
        {
            if (tTo == null) throw new ArgumentNullException(nameof(tTo));
            Set(tFrom, new Entry { Factory = () => IoCConstruct(tTo) });
        }

        public void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            RegisterSingleton<TInterface>((TInterface)IoCConstruct(typeof(TType)));
        }

        private void Set(Type type, Entry entry)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            lock (_lock) _entries[type] = entry;
        }
    }
}
