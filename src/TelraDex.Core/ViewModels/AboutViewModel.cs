/*
 * Backs the About screen. AboutService rebuilds the label from Nom and Version whenever either one
 * changes. Repeated taps on the text count toward setting the "Show_Param_Avance" preference. Taps
 * three to six show a countdown toast, and the next tap sets the flag. If the preference exists
 * but is false, it is removed and the count restarts at 1.
 */
using TelraDex.Core.Services;
using MvvmCross.Commands;
using System.Threading.Tasks;
using TelraDex.Resources;
using Xamarin.Essentials;
using Acr.UserDialogs;
using System.Drawing;
using System;

namespace TelraDex.Core.ViewModels
{
	public class AboutViewModel : BaseViewModel
	{
		private readonly AboutService aboutService;

		private string libelle;
		public string Libelle
		{
			get => libelle;
			set
			{
				libelle = value;
				RaisePropertyChanged(() => Libelle);
			}
		}

		private int compteurClick = 0;
		public int CompteurClick
		{
			get => compteurClick;
			set
			{
				compteurClick = value;
				RaisePropertyChanged(() => CompteurClick);
			}
		}

		private string nom;
		public string Nom
		{
			get => nom;
			set
			{
				nom = value;
				RaisePropertyChanged(() => Nom);
				// Recomputed on every set, so the label can be built while Version is still unset.
				getLibelle();
			}
		}

		private string version;
		public string Version
		{
			get => version;
			set
			{
				version = value;
				RaisePropertyChanged(() => Version);
				getLibelle();
			}
		}

		public AboutViewModel(AboutService aboutService)
			: base(typeof(AboutViewModel))
		{
			this.aboutService = aboutService;
		}

		public override async Task Initialize()
		{
			await base.Initialize();
		}

		private void getLibelle()
		{
			Libelle = aboutService.Libelle(Nom, Version);
		}

		private IMvxAsyncCommand clickTexte;
		public IMvxAsyncCommand ClickTexte
		{
			get => clickTexte ??= new MvxAsyncCommand(onClickTexte);
		}

		/// <summary>
		/// Worked trace from a fresh count: taps 1 and 2 are silent. Tap 3 makes the count 3 and
		/// the toast shows 6-(3-1)=4. Tap 6 shows 1. Tap 7 finds the count at 6 and sets the
		/// preference.
		/// </summary>
		private async Task onClickTexte()
		{
			if (Preferences.ContainsKey("Show_Param_Avance"))
			{
				if (Preferences.Get("Show_Param_Avance", false))
				{
					UserDialogs.Instance.Toast(AppResources.Params_Avances_Deja_Actives);
				}
				else
				{
					// A false entry is cleared so the next tap follows the counting branch,
					// already one step in.
					Preferences.Remove("Show_Param_Avance");
					CompteurClick = 1;
				}
			}
			else
			{
				if (CompteurClick < 6)
				{
					CompteurClick += 1;
					if (CompteurClick > 2)
					{
						// These are defaults, so the colours also apply to every later toast in
						// the app.
						ToastConfig.DefaultBackgroundColor = Color.DarkGray;
						ToastConfig.DefaultMessageTextColor = Color.White;
						UserDialogs.Instance.Toast(AppResources.Appuyez_Encore + (6 - (CompteurClick - 1)).ToString() + AppResources.Appuyez_Encore_Fin);
					}
				}
				else
				{
					Preferences.Set("Show_Param_Avance", true);
					UserDialogs.Instance.Toast(AppResources.Params_Avances_Actives);
				}
			}
		}
	}
}
