// Stand-in for MvvmCross (not served by any registry here): application class and app start.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize() { }

        // Creatable types of the application's own assembly (the assembly of the derived class).
        protected virtual IEnumerable<Type> CreatableTypes() => CreatableTypes(GetType().Assembly);

        protected virtual IEnumerable<Type> CreatableTypes(Assembly assembly) => assembly.CreatableTypes();

        protected void RegisterCustomAppStart<TMvxAppStart>() where TMvxAppStart : class, IMvxAppStart
            => Mvx.IoCProvider.ConstructAndRegisterSingleton<IMvxAppStart, TMvxAppStart>();
    }

    public interface IMvxAppStart
    {
        bool IsStarted { get; }
        void Start(object hint = null);
        Task StartAsync(object hint = null);
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        protected readonly IMvxApplication Application;
        protected readonly IMvxNavigationService NavigationService;
        private int _started;

        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        public bool IsStarted => Volatile.Read(ref _started) == 1;

        // Blocking form of StartAsync; a failure is rethrown to the caller.
        public void Start(object hint = null) => StartAsync(hint).GetAwaiter().GetResult();

        // Runs ApplicationStartup then NavigateToFirstViewModel, once; a faulted task surfaces as an exception.
        public async Task StartAsync(object hint = null)
        {
            if (Interlocked.CompareExchange(ref _started, 1, 0) == 1) return;
            var applicationHint = await ApplicationStartup(hint);
            await NavigateToFirstViewModel(applicationHint);
        }

        protected virtual Task<object> ApplicationStartup(object hint = null) => Task.FromResult(hint);

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }
}
