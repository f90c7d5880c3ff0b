// Stand-in for MvvmCross (not served by any registry here): convention-based registration helpers
// used as CreatableTypes().EndingWith("Service").AsTypes()/AsInterfaces().RegisterAsLazySingleton()/RegisterAsDynamic().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.IoC
{
    public static class MvxTypeExtensions
    {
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

        // Non-abstract, non-generic-definition classes of the assembly that have a public instance constructor.
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructors().Length > 0);
        }

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
            => types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsTypes(this IEnumerable<Type> types)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(new List<Type> { t }, t));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));

        // One instance per implementation type, built by constructor injection at the first resolve of any of its service types.
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            var ioc = Mvx.IoCProvider;
            foreach (var pair in pairs)
            {
                if (pair.ServiceTypes.Count == 0) continue;
                var implementationType = pair.ImplementationType;
                var gate = new object();
                object instance = null;
                Func<object> creator = () =>
                {
                    lock (gate) return instance ??= ioc.IoCConstruct(implementationType);
                };
                foreach (var serviceType in pair.ServiceTypes)
                    ioc.RegisterSingleton(serviceType, creator);
            }
        }

        public static void RegisterAsDynamic(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            var ioc = Mvx.IoCProvider;
            foreach (var pair in pairs)
                foreach (var serviceType in pair.ServiceTypes)
                    ioc.RegisterType(serviceType, pair.ImplementationType);
        }
    }
}
