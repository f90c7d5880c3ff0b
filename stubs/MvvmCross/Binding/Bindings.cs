// Stand-in for MvvmCross binding (core part; not served by any registry here): target bindings, the registry of
// custom binding factories, and the fluent binding-set holder. The engine is the Android platform's (the layouts'
// MvxBind): it asks the registry for a binding (target object, property name) and pushes values with SetValue.
using System;
using System.Collections.Generic;
using MvvmCross.Binding.Bindings.Target;

namespace MvvmCross.Binding.Bindings.Target
{
    public interface IMvxTargetBinding : IDisposable
    {
        void SetValue(object value);
    }
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public class MvxTypeAndNamePair
    {
        public MvxTypeAndNamePair(Type type, string name)
        {
            Type = type;
            Name = name;
        }

        public Type Type { get; }
        public string Name { get; }
    }

    public interface IMvxPluginTargetBindingFactory
    {
        IEnumerable<MvxTypeAndNamePair> SupportedTypes { get; }
        bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding);
    }

    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterFactory(IMvxPluginTargetBindingFactory factory);
        bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding);
    }

    public class MvxCustomBindingFactory<TTarget> : IMvxPluginTargetBindingFactory where TTarget : class
    {
        private readonly string _targetFakePropertyName;
        private readonly Func<TTarget, IMvxTargetBinding> _targetBindingCreator;

        public MvxCustomBindingFactory(string targetFakePropertyName, Func<TTarget, IMvxTargetBinding> targetBindingCreator)
        {
            _targetFakePropertyName = targetFakePropertyName;
            _targetBindingCreator = targetBindingCreator ?? throw new ArgumentNullException(nameof(targetBindingCreator));
        }

        public IEnumerable<MvxTypeAndNamePair> SupportedTypes => new[] { new MvxTypeAndNamePair(typeof(TTarget), _targetFakePropertyName) };

        public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
        {
            binding = target is TTarget typed && targetName == _targetFakePropertyName ? _targetBindingCreator(typed) : null;
            return binding != null;
        }
    }

    // Keeps the factories by (target type, name); the factory for the most derived type of the target wins,
    // then the one for an interface it implements. A later registration for the same pair replaces the earlier one.
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly Dictionary<(Type, string), IMvxPluginTargetBindingFactory> _factories = new Dictionary<(Type, string), IMvxPluginTargetBindingFactory>();
        private readonly object _lock = new object();

        public void RegisterFactory(IMvxPluginTargetBindingFactory factory)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            lock (_lock)
            {
                foreach (var pair in factory.SupportedTypes)
                    _factories[(pair.Type, pair.Name)] = factory;
            }
        }

        public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
        {
            binding = null;
            if (target == null) return false;
            var candidates = new List<Type>();
            for (var type = target.GetType(); type != null; type = type.BaseType) candidates.Add(type);
            candidates.AddRange(target.GetType().GetInterfaces());
            foreach (var type in candidates)
            {
                IMvxPluginTargetBindingFactory factory;
                lock (_lock)
                {
                    if (!_factories.TryGetValue((type, targetName), out factory)) continue;
                }
                if (factory.TryCreateBinding(target, targetName, out binding)) return true;
            }
            return false;
        }
    }

    public static class MvxTargetBindingFactoryRegistryExtensions
    {
        public static void RegisterCustomBindingFactory<TView>(this IMvxTargetBindingFactoryRegistry registry, string customName,
            Func<TView, IMvxTargetBinding> creator) where TView : class
            => registry.RegisterFactory(new MvxCustomBindingFactory<TView>(customName, creator));
    }
}

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContextOwner
    {
    }

    // An empty holder: the views bind through their layouts (MvxBind), no view describes a fluent binding.
    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource>
        where TOwningTarget : class, IMvxBindingContextOwner
    {
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwningTarget, TSource> CreateBindingSet<TOwningTarget, TSource>(this TOwningTarget target)
            where TOwningTarget : class, IMvxBindingContextOwner
            => new MvxFluentBindingDescriptionSet<TOwningTarget, TSource>();
    }
}
