// Stand-in for MvvmCross (not served by any registry here): application class and app start.
using System;
using System.Collections.Generic;
using System.Reflection;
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
        Task StartAsync(object hint = null);
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        protected readonly IMvxApplication Application;
        protected readonly IMvxNavigationService NavigationService;

        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        // Runs ApplicationStartup then NavigateToFirstViewModel; a faulted task surfaces as an exception.
        public async Task StartAsync(object hint = null)
        {
            // A second StartAsync runs both steps again here, whereas MvvmCross ignores it.
            var applicationHint = await ApplicationStartup(hint);
            await NavigateToFirstViewModel(applicationHint);
        }

        protected virtual Task<object> ApplicationStartup(object hint = null) => Task.FromResult(hint);

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }
}
