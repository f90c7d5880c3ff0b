/*
 * Runs the app's startup sequence. It loads configuration.ini from the application folder into the
 * shared ContextService. It then sets the logger level and the default required-field message from
 * resources. ApplicationStartup sets canStart and NavigateToFirstViewModel reads it, so navigation
 * to SetupViewModel happens only after a configuration load has succeeded.
 */
using System;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using System.Threading.Tasks;
using TelraDex.Core.Services;
using TelraDex.Core.ViewModels;
using TelraDex.Core.Configuration;
using System.IO;
using MvvmCross;
using MvvmCross.Logging;
using TelraDex.Core.Logs;
using Microsoft.Extensions.Logging;
using TelraDex.Core.Enums;
using TelraDex.Resources;

namespace TelraDex.Core
{
	public class AppStart : MvxAppStart
	{
		private readonly ContextService context;
		/// <summary>
		/// Stays false until setupConfiguration succeeds; while false, the first navigation returns
		/// a faulted task carrying the configuration error.
		/// </summary>
		private bool canStart = false;

		public AppStart(IMvxApplication application, IMvxNavigationService navigationService, ContextService context)
			: base(application, navigationService)
		{
			this.context = context;
		}

		protected override async Task<object> ApplicationStartup(object hint = null)
		{
			// The base startup task is started first and only awaited at the end, so it runs
			// alongside the configuration load.
			var task = base.ApplicationStartup(hint);
			canStart = await setupConfiguration();

			var logger = (MvxTelraDexLoggerProvider)Mvx.IoCProvider.Resolve<ILoggerProvider>();
			// Enum.Parse matches the configured text against MvxLogLevel member names
			// case-sensitively and throws if no member matches.
			logger.MvxLogLevel = (MvxLogLevel)Enum.Parse(typeof(MvxLogLevel), context.Configuration.Logs.Level);

			TelraDex.Core.Validator.Rules.RequiredRule.DefaultMessage = AppResources.Validator_Required;

			return await task;
		}

		protected override Task NavigateToFirstViewModel(object hint = null)
		{
			if (!canStart)
			{
				return Task.FromException(new Exception(AppResources.ConfigurationErreur));
			}

			return NavigationService.Navigate<SetupViewModel>();
		}

		/// <summary>
		/// Returns true after a successful load, or after a load that succeeds once the file is
		/// deleted; if that second load also fails, it asks the context to close the app and
		/// returns false.
		/// </summary>
		private async Task<bool> setupConfiguration()
		{
			var path = $"{Mvx.IoCProvider.Resolve<FileSystemService>().DossierApplication}/configuration.ini";
			var configuration = new Config(path);

			try
			{
				// With missing-data skipping turned off, a file lacking expected data makes Load
				// throw and go down the delete-and-reload path below.
				configuration.SkipMissingDataException = false;
				configuration.Load();
			}
			catch
			{
				try
				{
					// On tente de supprimer le fichier configuration et d'en recréer une nouvelle
					File.Delete(path);
					configuration.Load();
				}
				catch
				{
					await context.CloseApp(AppResources.ChargementConfigurationErreur, AppResources.Erreur, AppResources.Quit);
					return false;
				}
			}

			// Shared configuration is published only on success; later code reads it from the
			// context.
			context.Configuration = configuration;
			return true;
		}
	}
}
