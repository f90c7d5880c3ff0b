/*
 * Creates either an ordinary animal or a bull (taureau) for the cheptel given in the parameters.
 * Prepare loads the countries, preselects the cheptel's country, loads races for bulls and
 * registers required and length rules. The length bounds come from the selected country. The
 * command validates the fields, builds a TaureauDto or AnimalDto and saves it through the matching
 * service. For bulls it also adds a favourite link to the cheptel. It then closes the view with
 * the saved animal, while errors show an alert and leave the view open.
 */
using Acr.UserDialogs;
using TelraDex.Common.Exceptions;
using TelraDex.Core.Enums;
using TelraDex.Core.Validator;
using TelraDex.Core.Validator.Rules;
using TelraDex.Dto;
using TelraDex.Model;
using TelraDex.Resources;
using TelraDex.Service.Animal;
using TelraDex.Service.Pays;
using TelraDex.Service.RefRace;
using TelraDex.Service.Taureau;
using TelraDex.Service.TaureauCheptel;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TelraDex.Core.ViewModels
{
	public class AnimalCreationViewModel : BaseViewModel<AnimalCreationViewModelParameters, IAnimalDto>
	{
		private readonly IAnimalService animalService;
		private readonly IPaysService paysService;
		private readonly ITaureauService taureauService;
		private readonly IRefRaceService refRaceService;
		private readonly ITaureauCheptelService taureauCheptelService;

		private MvxCommand animalCreationCommand;
		private CheptelDto cheptel;
		private bool isTaureau;
		private string nom;

		private string numeroAnimal;

		private string numeroTravail;
		private IList<PaysDto> pays;
		private PaysDto selectedPays;
		private string selectedRace;
		private IList<string> races;

		public MvxCommand AnimalCreationCommand => animalCreationCommand ??= new MvxCommand(async () => await onAnimalCreationCommand());

		public bool IsTaureau
		{
			get => this.isTaureau;
			set => this.SetProperty(ref this.isTaureau, value);
		}

		public string Nom
		{
			get => this.nom;
			set => this.SetProperty(ref this.nom, value);
		}

		public IValidationErrors NomErrors { get; set; }

		public string NumeroAnimal
		{
			get => this.numeroAnimal;
			set => this.SetProperty(ref this.numeroAnimal, value);
		}

		public IValidationErrors NumeroAnimalErrors { get; set; }

		public string NumeroTravail
		{
			get => this.numeroTravail;
			set => this.SetProperty(ref this.numeroTravail, value);
		}

		public IValidationErrors NumeroTravailErrors { get; set; }

		public IList<PaysDto> Pays
		{
			get => this.pays;
			set => this.SetProperty(ref this.pays, value);
		}

		public IList<string> Races
		{
			get => this.races;
			set => this.SetProperty(ref this.races, value);
		}

		public string SelectedRace
		{
			get => selectedRace;
			set
			{
				// Keeps the trimmed text before the first '-'; for example "HO - Holstein" is
				// stored as "HO", and a value with no '-' is kept whole after trimming.
				var strValue = value.Split('-');
				this.SetProperty(ref selectedRace, strValue[0].Trim());
			}
		}

		public PaysDto SelectedPays
		{
			get => selectedPays;
			set => this.SetProperty(ref this.selectedPays, value);
		}

		public AnimalCreationViewModel(IPaysService paysService, IAnimalService animalService
			, ITaureauService taureauService, IRefRaceService refRaceService,
			ITaureauCheptelService taureauCheptelService) : base(typeof(AnimalCreationViewModel))
		{
			this.paysService = paysService;
			this.animalService = animalService;
			this.taureauService = taureauService;
			this.refRaceService = refRaceService;
			this.taureauCheptelService = taureauCheptelService;
		}

		public override void ViewAppeared()
		{
			// Races only matter for bulls, so only a bull creation with no races loaded warns that
			// a race synchronisation is needed.
			if (this.races is null || this.races.Count == 0)
			{
				if (isTaureau)
					UserDialogs.Instance.Alert(AppResources.Besoin_Synchro_Races);
			}
		}

		/// <summary>
		/// Being async void, Prepare hands control back at its first await; the countries, races
		/// and validation rules are in place only once those loads finish.
		/// </summary>
		public override async void Prepare(AnimalCreationViewModelParameters parameters)
		{
			this.cheptel = parameters.Cheptel;

			this.Pays = await paysService.GetAllAsync();
			// Null when no loaded country has the cheptel's PaysId.
			this.SelectedPays = this.pays.FirstOrDefault(o => o.Id == this.cheptel.PaysId);

			this.IsTaureau = parameters.IsTaureau;

			if (IsTaureau)
			{
				Races = await refRaceService.GetRaces();
            }

			// Each field pairs a required check with a length rule keyed by a field name, which
			// picks that field's bounds from the selected country.
			this.AddValidationFor(() => this.NumeroAnimal).WithErrorProperty(() => NumeroAnimalErrors).Required(null)
				.AddRule(new LenghtRule(this, "NumeroOfficiel"));

			this.AddValidationFor(() => this.NumeroTravail).WithErrorProperty(() => NumeroTravailErrors).Required(null)
				.AddRule(new LenghtRule(this, "NumeroTravail"));

			this.AddValidationFor(() => this.Nom).WithErrorProperty(() => NomErrors).Required(null)
				.AddRule(new LenghtRule(this, "Nom"));

			this.SaveValidationState();
		}

		public override void ViewDestroy(bool viewFinishing = true)
		{
			if (viewFinishing)
				CloseCompletionSource?.TrySetResult(null);
		}

		private async Task onAnimalCreationCommand()
		{
			this.EnableValidation();

			// HasError is read right after validation is enabled, so it reflects the current field
			// values.
			if (!this.HasError)
			{
				IAnimalDto animal;
				if (this.IsTaureau)
				{
					animal = new TaureauDto()
					{                        
						Nom = nom,
						NumeroOfficiel = numeroAnimal,
						NumeroTravail = numeroTravail,
						PaysId = this.selectedPays.Id,
						PaysUtilisationId = this.selectedPays.Id,
						Race = this.selectedRace,
						Local = true
					};
				}
				else
				{
					animal = new AnimalDto()
					{
						Nom = nom,
						NumeroOfficiel = numeroAnimal,
						NumeroTravail = numeroTravail,
						PaysId = this.selectedPays.Id,
						CheptelId = this.cheptel.Id
					};
				}

				try
				{
					if (this.IsTaureau)
					{
						// The service's returned TaureauDto replaces the local one, and its Id
						// feeds the favourite link, so the add has to come first.
						animal = await this.taureauService.AddAsync(animal as TaureauDto, this.cheptel.Id);
                        await this.taureauCheptelService.CreateTaureauFavoris((animal as TaureauDto).Id, this.cheptel.Id);
                        // Only on iOS is a TaureauMessage carrying the new bull also published
                        // before the view closes.
                        if (Context.OS == OS.iOS)
						{
							Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new TaureauMessage(this, animal));
						}

						// Closing with the animal completes the caller's awaited result with the
						// saved object.
						await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(this, animal);
					}
					else
					{
						animal = await this.animalService.AddAsync(animal as AnimalDto, this.cheptel.Id, DateTime.Now);
						await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(this, animal);
					}
				}
				catch (MetierException be)
				{
					Log.Error(be, "{0}", animal);

					UserDialogs.Instance.Alert(be.Message);
				}
				catch (Exception e)
				{
					Log.Error(e, AppResources.ErreurInterne);

					UserDialogs.Instance.Alert(e.Message + Environment.NewLine + e.StackTrace);
				}
			}
			else
			{
				UserDialogs.Instance.Alert(AppResources.AnimalCreation_CorrigerErreurs);
			}
		}
	}

	/// <summary>
	/// Checks a string's length against the min and max bounds of the country selected at call
	/// time, for the field names "NumeroOfficiel", "NumeroTravail" and "Nom". Any other name
	/// passes. For example, with work-number bounds 4 and 6, "12345" passes, while "123" fails with
	/// a message formatted with 4 and 6.
	/// </summary>
	internal class LenghtRule : IValidationRule
	{
		private readonly string fieldName;
		private readonly AnimalCreationViewModel vm;

		public LenghtRule(AnimalCreationViewModel vm, string fieldName)
		{
			this.fieldName = fieldName;
			this.vm = vm;
		}

		/// <summary>
		/// Set only when a check fails and never cleared, so after a pass it still holds the
		/// previous failure text.
		/// </summary>
		public string Message { get; private set; }

		public bool Validate(object value)
		{
			if (value is null)
			{
				// Null passes this rule; an empty string has length 0 and fails whenever the
				// minimum is above zero.
				return true;
			}

			string strValue = (string)value;

			// Read on each call, so changing SelectedPays changes the limits for the next
			// validation.
			PaysDto select = vm.SelectedPays;

			switch (fieldName)
			{
				case "NumeroOfficiel":
					if (strValue.Length < select.LongMiniNumOff || strValue.Length > select.LongMaxiNumOff)
					{
						Message = string.Format(AppResources.AnimalCreation_MessageLongueur, select.LongMiniNumOff, select.LongMaxiNumOff);
						return false;
					}
					break;
				case "NumeroTravail":
					if (strValue.Length < select.LongMiniNumTra || strValue.Length > select.LongMaxiNumTra)
					{
						Message = string.Format(AppResources.AnimalCreation_MessageLongueur, select.LongMiniNumTra, select.LongMaxiNumTra);
						return false;
					}
					break;
				case "Nom":
					if (strValue.Length < select.LongMiniNom || strValue.Length > select.LongMaxiNom)
					{
						Message = string.Format(AppResources.AnimalCreation_MessageLongueur, select.LongMiniNom, select.LongMaxiNom);
						return false;
					}
					break;
			}

			return true;
		}
	}

	/// <summary>
	/// Cheptel supplies the Id used for saving and the PaysId used to preselect the country;
	/// IsTaureau chooses the bull path.
	/// </summary>
	public class AnimalCreationViewModelParameters
	{
		public CheptelDto Cheptel { get; set; }

		public bool IsTaureau { get; set; }
	}
}
