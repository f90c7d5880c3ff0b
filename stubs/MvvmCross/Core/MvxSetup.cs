// Stand-in for MvvmCross (not served by any registry here): the platform-neutral setup sequence that a
// platform setup (MvxAndroidSetup<TApp>) derives from.
using System;
using System.Threading.Tasks;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace MvvmCross.Core
{
    public abstract class MvxSetup
    {
        // Builds everything, then starts the app; blocks until the first navigation is done and rethrows its failure.
        public virtual void Initialize(object hint = null) => InitializeAsync(hint).GetAwaiter().GetResult();

        public virtual async Task InitializeAsync(object hint = null)
        {
            InitializePrimary();
            await StartApp(hint);
        }

        // Fresh container, default dependencies, log provider, views/presenter, binding registry, then the app.
        public virtual void InitializePrimary()
        {
            var ioc = MvxIoCProvider.Initialize();
            RegisterDefaultSetupDependencies(ioc);
            ioc.RegisterSingleton(CreateLogProvider());
            InitializeViewsContainer();
            var registry = CreateBindingRegistry();
            ioc.RegisterSingleton(registry);
            FillTargetFactories(registry);
            var app = CreateApp();
            ioc.RegisterSingleton(app);
            app.Initialize();
        }

        // Starts the IMvxAppStart the app registered.
        protected virtual Task StartApp(object hint = null) => Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(hint);

        protected virtual void RegisterDefaultSetupDependencies(IMvxIoCProvider iocProvider)
        {
            iocProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            iocProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
        }

        protected abstract IMvxLogProvider CreateLogProvider();

        // Platform hook: create the views container and register the presenter as
        // MvvmCross.Presenters.IMvxViewPresenter.
        protected abstract void InitializeViewsContainer();

        protected virtual IMvxTargetBindingFactoryRegistry CreateBindingRegistry() => new MvxTargetBindingFactoryRegistry();

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry) { }

        protected virtual IMvxApplication CreateApp()
            => throw new InvalidOperationException($"{GetType().Name} must override CreateApp()");
    }
}
