/*
 * Sets up the MvvmCross container at startup. Core types whose names end in "Service" become lazy
 * singletons. Service-assembly types ending in "Service" are registered by their interfaces with a
 * new instance on each resolve. The resx text provider and the custom AppStart are registered
 * before a startup debug line is logged.
 */
using MvvmCross.ViewModels;
using TelraDex.Service;
using MvvmCross.IoC;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Plugin.ResxLocalization;
using TelraDex.Resources;
using MvvmCross.Logging;
using TelraDex.Core.Logs;

namespace TelraDex.Core
{
	public class App : MvxApplication
	{
		public override void Initialize()
		{
			// Injection automatique des service de l'assembly Core
			CreatableTypes()
				.EndingWith("Service")
				.AsTypes()
				.RegisterAsLazySingleton();

			// Injection automatique des service de l'assembly Service
			CreatableTypes(typeof(BaseService).Assembly)
				.EndingWith("Service")
				.AsInterfaces()
				.RegisterAsDynamic();

			Mvx.IoCProvider.RegisterSingleton<IMvxTextProvider>(new MvxResxTextProvider(AppResources.ResourceManager));

			// AppStart is registered last because its constructor takes a ContextService, which
			// the Core registration above supplies.
			this.RegisterCustomAppStart<AppStart>();

			Mvx.IoCProvider.Resolve<IMvxLogProvider>().GetLogFor<App>().Debug("[Démarrage de l'application]");
		}
	}
}
