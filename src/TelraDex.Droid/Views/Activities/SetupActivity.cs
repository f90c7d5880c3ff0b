/*
 * Holds app start-up until Android permissions and location settings allow it, then opens the
 * local SQLite database and hands navigation to the view model. OnCreate applies the saved
 * language and requests the permissions. If Google Play Services is available, it also checks the
 * location settings and may ask the system to resolve them. The permission callback, the activity
 * result callback and OnResume all lead to InitializeAfterPermissionsGranting. The static
 * localizationPermissionGranted flag records that start-up may proceed, while the per-instance
 * initialized flag makes the database setup and navigation run once per activity.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Locations;
using Android.Runtime;
using Android.Widget;
using System.Threading.Tasks;
using AndroidX.Preference;
using TelraDex.Db;
using MvvmCross;
using Xamarin.Essentials;
using Task = System.Threading.Tasks.Task;
using TelraDex.Db.Migrations;
using MvvmCross.Logging;
using Android.Accounts;
using TelraDex.Core.Services;
using TelraDex.Droid.Helpers;
using TelraDex.Resources;
using TelraDex.Db.Sqlite;
using TelraDex.Droid.Views.Base;
using Android.OS;
using TelraDex.Core.ViewModels;
using System.Globalization;

namespace TelraDex.Droid.Views.Activities
{
    [Activity(Label = "Setup")]
	class SetupActivity : BaseMvxActivity<SetupViewModel> 
	{

		private IMvxLog Log;
		public override bool IsFullScreen => true;

		/// <summary>
		/// Every one of these must be granted; a single denial ends start-up in
		/// OnRequestPermissionsResult.
		/// </summary>
		readonly string[] neededPermissions = new string[] {
			Android.Manifest.Permission.ReadExternalStorage,
			Android.Manifest.Permission.WriteExternalStorage,
			Android.Manifest.Permission.Internet,
			Android.Manifest.Permission.AccessCoarseLocation,
			Android.Manifest.Permission.AccessFineLocation,
		};
		/// <summary>
		/// The same code 0 goes with the permission request and with the location settings
		/// resolution, so both result callbacks test against it.
		/// </summary>
		private const int permissionsCode = 0;
		private static bool localizationPermissionGranted;
		private bool initialized;

		public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			if (requestCode == permissionsCode)
			{
				foreach (var res in grantResults)
				{
					// One denied entry shows a toast and finishes the task's activities. An empty
					// result array denies nothing, so it also reaches initialization.
					if (res == Permission.Denied)
					{
						Toast.MakeText(this, AppResources.Setup_RefusPermission, ToastLength.Short).Show();
						this.FinishAffinity();
						return;
					}

				}
				localizationPermissionGranted = true;
				await InitializeAfterPermissionsGranting();
			}

		}

		protected async override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (requestCode == permissionsCode)
			{
				// Here Ok means the user accepted the settings change. Only the flag is set,
				// because OnResume runs right after this callback and starts initialization from
				// it.
				if (resultCode == Result.Ok)
				{
					localizationPermissionGranted = true;
				}
				else
				{
					// Declining the settings change offers a choice: the negative button quits,
					// and the other button continues without those settings.
					var dialogResult = await MessageBox.Show(this, AppResources.Avertissement, AppResources.Setup_RefusLocalisation, AppResources.Ok, AppResources.Quit);

					if (dialogResult is MessageBox.MessageBoxResult.Negative)
					{
						this.FinishAffinity();
					}
					else
					{
						localizationPermissionGranted = true;
						await InitializeAfterPermissionsGranting();
					}
				}
			}

		}

		protected override async void OnCreate(Android.OS.Bundle savedInstanceState)
		{

			base.OnCreate(savedInstanceState);

			IMvxLogProvider logProvider = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
			Log = logProvider.GetLogFor<SetupActivity>();
			var contextService = Mvx.IoCProvider.Resolve<ContextService>();
			// The saved "langue" preference wins. When it is absent, the two-letter code of the
			// device UI language (for example "fr") is used.
			string defaultLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			contextService.SetLocale(Preferences.Get("langue", defaultLanguage));

			SetContentView(Resource.Layout.activity_setup);

			// When this returns false, OnCreate ends here, leaving start-up to the permission
			// result callback that checks the same code.
			if (!EssayerObtenirPermissions(neededPermissions, permissionsCode))
				return;

			// Without Play Services the location settings check is skipped and start-up proceeds
			// directly.
			if (!await IsGooglePlayServicesInstalled())
			{
				await InitializeAfterPermissionsGranting();
				return;
			}

			// The intervals are in milliseconds: updates about every 60 s and never faster than
			// every 50 s. They only shape the request whose settings are checked.
			long UpdateInterval = 60000;
			long FastestInterval = 50000;

			try
			{
				var ApiClient = new GoogleApiClient.Builder(this).AddApi(LocationServices.API).Build();
				ApiClient.Connect();

				LocationRequest locationRequest = LocationRequest.Create()
									 .SetPriority(LocationRequest.PriorityBalancedPowerAccuracy)
									 .SetInterval(UpdateInterval)
									 .SetFastestInterval(FastestInterval);


				var locationSettingsRequestBuilder = new LocationSettingsRequest.Builder()
																		   .AddLocationRequest(locationRequest);
				locationSettingsRequestBuilder.SetAlwaysShow(false);

				var locationSettingsResult = await LocationServices.SettingsApi.CheckLocationSettingsAsync(ApiClient, locationSettingsRequestBuilder.Build());
				ApiClient.Disconnect();
				// A resolution is requested only when the settings need a change and start-up has
				// not already been allowed. Returning here defers initialization to
				// OnActivityResult or OnResume.
				if (locationSettingsResult.Status.StatusCode == CommonStatusCodes.ResolutionRequired && !localizationPermissionGranted)
				{
					locationSettingsResult.Status.StartResolutionForResult(this, permissionsCode);
					return;
				}

				await InitializeAfterPermissionsGranting();
			}
			catch (Exception ex)
			{
				// Any failure of the check is logged and shown as a warning. Start-up still
				// continues.
				Log.Error(ex, "OnCreate() Error");
				await MessageBox.Show(this, AppResources.Avertissement, AppResources.Setup_AvertissementGooglePlaysService_NotInstalled, AppResources.Ok, null);
				await InitializeAfterPermissionsGranting();
			}
		}

		protected override async void OnResume()
		{
			base.OnResume();

			//Si on a l'autorsiation, on navigue dans l'app (si ce n'est déjà fait)
			if (localizationPermissionGranted)
			{
				await InitializeAfterPermissionsGranting();
			}
		}

		private async Task InitializeAfterPermissionsGranting()
		{
			// Une seule fois par activité : OnResume la relancerait sinon, le drapeau statique restant levé
			if (initialized)
				return;
			// The flag is set before any await, so a second async callback that arrives during the
			// database work returns early.
			initialized = true;

			// The context is registered as a singleton for later resolution. The schema is created
			// if missing before the migrations run on it.
			var dataBase = SqliteContextFactory<TelraDexContext>.GetContext(Mvx.IoCProvider.Resolve<FileSystemService>().DatabaseFilePath);
			Mvx.IoCProvider.RegisterSingleton(dataBase);
			dataBase.Database.EnsureCreated();

			MigrationHelper.Migrate(dataBase);

			await ViewModel.NavigateToRightView();
		}

		private async Task<bool> IsGooglePlayServicesInstalled()
		{
			var queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
			if (queryResult == ConnectionResult.Success)
			{
				Log.Info("Google Play Services is installed on this device.");
				return true;
			}

			// Errors the user cannot resolve show no dialog. Every path other than success returns
			// false.
			if (GoogleApiAvailability.Instance.IsUserResolvableError(queryResult))
			{
				var errorString = GoogleApiAvailability.Instance.GetErrorString(queryResult);
				Log.Error("There is a problem with Google Play Services on this device: {0} - {1}", queryResult, errorString);

				//Affichage du message d'alerte que le service play google n'est pas à jour avec bouton d'update
				if (queryResult == ConnectionResult.ServiceUpdateRequired)
				{
					await MessageBox.Show(this, AppResources.Avertissement, AppResources.Setup_AvertissementGooglePlaysService_NeedUpdate, AppResources.Ok, null);
				}
				else
				{
					await MessageBox.Show(this, AppResources.Avertissement, AppResources.Setup_AvertissementGooglePlaysService_NotInstalled, AppResources.Ok, null);

				}
			}
			return false;
		}
	}
}
