/*
 * Drives the synchronisation screen. It keeps the user's choice between mobile data and a Wi-Fi
 * link in preferences, lists and joins Wi-Fi networks through the synchronisation service, and
 * runs a full exchange with the web service. A run checks connectivity, then downloads user, herd,
 * settings, bull, favourite, breed, IA validation and media-deletion data. It then uploads EDEL
 * info, IAs, media, local bulls, favourites and logs, recording each as a SynchroStep that the
 * view binds to. When an earlier error was stored for a notification, Prepare restores those steps
 * and the launchedFromNotif flag stops the mode setters from clearing them or reconnecting.
 */
using Acr.UserDialogs;
using TelraDex.Core.Services;
using TelraDex.Core.Services.Synchronisation;
using TelraDex.Core.Services.Synchronisation.Client;
using TelraDex.Dto;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using TelraDex.Resources;

namespace TelraDex.Core.ViewModels
{
    public class SynchronisationViewModel : BaseViewModel
    {
        private readonly CommunicationService communicationService;
        private readonly SynchronisationService synchronisationService;
        private readonly IMvxMessenger messenger;

        /// <summary>
        /// True while onWifiSelectedCommand is polling for the chosen network to report itself
        /// connected; forced back to false when polling ends.
        /// </summary>
        private bool connecting;
        private bool dataSelected;
        private MvxCommand retryCommand;
        private bool retrying;
        private MvxAsyncCommand synchronizeCommand;
        private MvxAsyncCommand connexionAndroidXCommand;
        private ObservableCollection<SynchroStep> synchroSteps;
        private ObservableCollection<String> wifis;
        private bool wifiSelected;
        private MvxAsyncCommand<String> wifiSelectedCommand;

        /// <summary>
        /// Set by Prepare when error steps were restored. While it is true, switching mode or
        /// picking a network leaves SynchroSteps in place, and onWifiSelected skips connecting.
        /// onSynchronizeCommand clears it at the start of every run.
        /// </summary>
        private bool launchedFromNotif;

        public SynchronisationViewModel(CommunicationService communicationService, SynchronisationService synchronisationService) : base(typeof(SynchronisationViewModel))
        {
            this.communicationService = communicationService;
            this.synchronisationService = synchronisationService;
            // The services are injected, but the messenger comes from the IoC container; it is
            // used to ask the menu to refresh its counters after the user data download.
            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
        }

        public bool Connecting
        {
            get { return connecting; }
            set { SetProperty(ref connecting, value); }
        }

        public bool ShowAndroidXSpecialMenu { get; set; }
        /// <summary>
        /// Both mode setters write the two preference keys as complements, so synchroParData and
        /// synchroParWifi never both read true after either setter runs. Turning data on forces
        /// WifiSelected to false, whose setter takes its false branch and does not call back here,
        /// so the pair does not loop.
        /// </summary>
        public bool DataSelected
        {
            get { return dataSelected; }
            set
            {
                SetProperty(ref dataSelected, value);
                Xamarin.Essentials.Preferences.Set("synchroParWifi", !dataSelected);
                Xamarin.Essentials.Preferences.Set("synchroParData", dataSelected);

                if (dataSelected)
                {
                    WifiSelected = false;
                    // onDataSelected drops any Wi-Fi link and the network list, and clears the
                    // steps unless they came from a notification.
                    onDataSelected();
                }
            }
        }
        /// <summary>
        /// Defaults to 1 January 1950 when never set, so a first run asks for everything since
        /// then. The setter also writes dateDerniereSynchroUserData, which the user data sub-step
        /// reads through its own key.
        /// </summary>
        public DateTime DateDerniereSynchro
        {
            get
            {
                return Preferences.Get("dateDerniereSynchro", new DateTime(1950, 1, 1));
            }
            set
            {
                Preferences.Set("dateDerniereSynchro", value);
                Preferences.Set("dateDerniereSynchroUserData", value);
                RaisePropertyChanged(() => DateDerniereSynchro);
            }
        }

        /// <summary>
        /// Commands are created on first access and then reused; the ?? keeps a single instance for
        /// every binding.
        /// </summary>
        public MvxCommand RetryCommand { get { return retryCommand = retryCommand ?? new MvxCommand(onRetryCommand); } }

        public bool Retrying
        {
            get { return retrying; }
            set { SetProperty(ref retrying, value); }
        }

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so launchedFromNotif is already set when
        /// Initialize applies the stored mode. The showErrorSynchro preference holds the serialised
        /// steps of an earlier run, and it is removed here so the restore happens only once.
        /// </summary>
        public override void Prepare()
        {

            if (Preferences.ContainsKey("showErrorSynchro"))
            {
                launchedFromNotif = true;
                SynchroSteps = JsonConvert.DeserializeObject<ObservableCollection<SynchroStep>>(Preferences.Get("showErrorSynchro", ""));

                // Any non-empty string from IsAnyWifiConnected selects Wi-Fi mode; because
                // launchedFromNotif is already true, the setter does not call ConnectWifi or
                // refresh the list.
                if (!string.IsNullOrEmpty(synchronisationService.IsAnyWifiConnected()))
                {
                    WifiSelected = true;
                }

                Preferences.Remove("showErrorSynchro");
            }

        }

        public MvxAsyncCommand SynchronizeCommand { get { return synchronizeCommand = synchronizeCommand ?? new MvxAsyncCommand(onSynchronizeCommand); } }

        public MvxAsyncCommand ConnexionAndroidXCommand { get { return connexionAndroidXCommand = connexionAndroidXCommand ?? new MvxAsyncCommand(onAndroidXClick); } }

        /// <summary>
        /// Kept in preferences under the Synchronizing key rather than in a field, so code reading
        /// that key can see that a run is in progress; the finally block of every run resets it.
        /// </summary>
        public bool SynchronizingBackground
        {
            get { return Preferences.Get("Synchronizing", false); }
            set { Preferences.Set("Synchronizing", value); }
        }

        public bool Synchronizing { get; set; }

        public ObservableCollection<SynchroStep> SynchroSteps { get { return synchroSteps; } set { SetProperty(ref synchroSteps, value); } }

        public ObservableCollection<String> Wifis { get { return wifis; } set { SetProperty(ref wifis, value); } }

        public bool WifiSelected
        {
            get { return wifiSelected; }
            set
            {
                // Mirror of the DataSelected setter: turning Wi-Fi on forces data off, and the
                // data setter's false branch does not call back here.
                SetProperty(ref wifiSelected, value);
                Xamarin.Essentials.Preferences.Set("synchroParWifi", wifiSelected);
                Xamarin.Essentials.Preferences.Set("synchroParData", !wifiSelected);
                if (wifiSelected)
                {
                    DataSelected = false;
                    onWifiSelected();
                }
            }
        }

        public MvxAsyncCommand<String> WifiSelectedCommand
        {
            get { return wifiSelectedCommand = wifiSelectedCommand ?? new MvxAsyncCommand<String>(onWifiSelectedCommand); }
        }

        public override Task Initialize()
        {
            Console.WriteLine("SynchronisationViewModel ===== > Initialize()");

            // Déconnexion d'éventuelles connexions endoscopes
            communicationService.DisconnectWifiEndoscope();

            // Order matters because the DataSelected setter rewrites both keys before the next
            // line reads synchroParWifi. If data=true was stored, the setter writes synchroParWifi
            // as false, so Wi-Fi is read as off. If data=false was stored, synchroParWifi becomes
            // true, so WifiSelected turns on and connects unless the screen was opened from a
            // notification. With no stored keys, data mode wins.
            DataSelected = Xamarin.Essentials.Preferences.Get("synchroParData", true);
            WifiSelected = Xamarin.Essentials.Preferences.Get("synchroParWifi", false);

            return base.Initialize();
        }

        /// <summary>
        /// Asks for confirmation, then resets the last-sync date and deletes the local herd under a
        /// loading dialog before starting a full run. Cancelling returns without changing anything.
        /// </summary>
        public void ReinitEffectif()
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig()
            {
                Title = AppResources.Synchro_Reinit,
                Message = AppResources.Synchro_ReinitConfirm,
                CancelText = AppResources.Annuler,
                OkText = AppResources.Oui,
                OnAction = async result =>
                {
                    if (!result)
                    {
                        return;
                    }
                    using (UserDialogs.Instance.Loading(AppResources.SuppressionEnCours))
                    {
                        await Task.Delay(300);
                        // Resetting to 1950 makes the following run download everything again;
                        // through the setter it also resets the user data date.
                        DateDerniereSynchro = new DateTime(1950, 1, 1);
                        await synchronisationService.DeleteEffectif();
                    }
                    // The run starts after the loading dialog is disposed, so its own step list is
                    // what the user sees.
                    await onSynchronizeCommand();
                }
            });
        }

        private void onDataSelected()
        {
            if (!launchedFromNotif)
            {
                SynchroSteps = null;
            }
            synchronisationService.DisconnectWifi();
            Wifis = null;
        }

        /// <summary>
        /// Replaces the list with the networks the service currently reports; used by the retry
        /// button and after switching to Wi-Fi.
        /// </summary>
        private void onRetryCommand()
        {
            Wifis = new ObservableCollection<String>(synchronisationService.GetWifiSsidList());
        }

        /// <summary>
        /// Each step object is added to SynchroSteps before its work starts, so the view shows it
        /// as in progress. Each sub-step has its own try/catch that logs the error and marks only
        /// that step failed, so later steps still run. The finally block clears both running flags
        /// on every exit, including the early return when offline.
        /// </summary>
        private async Task onSynchronizeCommand()
        {
            try
            {
                // A fresh run owns the step list, so later mode changes may clear it again.
                launchedFromNotif = false;
                Synchronizing = true;
                SynchronizingBackground = true;

                // Starts empty so that the favourites upload still gets a list when the favourites
                // download fails.
                var taureauxFavorisFromServer = new List<TaureauCheptelDto>();

                // One client, built from the configured URL, is shared by every step that takes
                // one.
                var client = new WebServiceClient(Context.Configuration.Synchronisation.Url);

                // SynchroSteps
                SynchroSteps = new ObservableCollection<SynchroStep>();

                // Connexion
                var connexionStep = new SynchroStep { Title = AppResources.Synchro_ConnexionServeur };
                SynchroSteps.Add(connexionStep);

                // When offline, only the connection step is shown, marked as failed, and no report
                // step is added.
                if (!await synchronisationService.IsOnline())
                {
                    connexionStep.Etat = AppResources.Synchro_Erreur;
                    return;
                }
                else
                {
                    connexionStep.Etat = AppResources.Ok;
                }

                // Téléchargement
                var majStep = new SynchroStep { Title = AppResources.Synchro_MajDonnees, Etat = AppResources.Synchro_EnCours };
                SynchroSteps.Add(majStep);

                // Utilisateur et cheptel
                var userStep = new SynchroStep { Title = AppResources.Synchro_DonneesUtilisateur, Etat = AppResources.Synchro_EnCours, SubStep = true };

                try
                {
                    SynchroSteps.Add(userStep);

                    // Read from its own key before the calls; it only changes through the
                    // DateDerniereSynchro setter, after a clean run or a reset.
                    DateTime ddSynchroUser = Preferences.Get("dateDerniereSynchroUserData", new DateTime(1950, 1, 1));

                    // User, then herds, then cows, all inside one try, so a failure in any of them
                    // skips the rest and marks the whole user step failed.
                    await synchronisationService.SynchroniseUtilisateurAsync(client);

                    await synchronisationService.SynchroniseCheptelsAsync(ddSynchroUser, client);

                    await synchronisationService.SynchroniseVachesAsync(ddSynchroUser, client);

                    userStep.Etat = AppResources.Ok;
                    // Envoyer un Message afin de rafraichire le compteur d'élèments
                    messenger.Publish(new ActualisationMessage(this, true, "Menu"));
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Données utilisateurs");
                    userStep.Etat = AppResources.Synchro_Erreur;
                }

                // Parametres
                var parametresStep = new SynchroStep { Title = AppResources.Synchro_Parametres, Etat = AppResources.Synchro_EnCours, SubStep = true };

                try
                {
                    SynchroSteps.Add(parametresStep);

                    parametresStep.ShowMessage = true;
                    parametresStep.Message = AppResources.Synchro_Taureaux_Recuperation;
                    // Every download step passes DateDerniereSynchro, which stays the same
                    // throughout the run because it is written only after the report.
                    await synchronisationService.SynchroniseParametresApplicationAsync(DateDerniereSynchro, (size, total, progress) =>
                     {
                         parametresStep.ShowPercent = true;

                         // progress is nullable; without a value, only the percent display is
                         // switched on. For example, 42.7 gives Percent 42 by truncation and
                         // Progress 0.427.
                         if (progress.HasValue)
                         {
                             parametresStep.Percent = (int)progress.Value;
                             parametresStep.Progress = (float)(progress.Value / 100f);
                         }
                     });

                    parametresStep.ShowPercent = false;
                    parametresStep.ShowMessage = false;
                    parametresStep.Etat = AppResources.Ok;

                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Parametres");
                    parametresStep.Etat = AppResources.Synchro_Erreur;
                }

                // Taureaux
                var taureauxStep = new SynchroStep { Title = AppResources.Synchro_Taureaux, Etat = AppResources.Synchro_EnCours, SubStep = true };

                try
                {
                    SynchroSteps.Add(taureauxStep);

                    taureauxStep.ShowMessage = true;
                    taureauxStep.Message = AppResources.Synchro_Taureaux_Recuperation;

                    // The second callback reports local insertion: it switches the message and
                    // computes a rounded percentage from the counts.
                    await synchronisationService.SynchroniseTaureauxAsync(DateDerniereSynchro, (size, total, progress) =>
                    {
                        taureauxStep.ShowPercent = true;

                        if (progress.HasValue)
                        {
                            taureauxStep.Percent = (int)progress.Value;
                            taureauxStep.Progress = (float)(progress.Value / 100f);
                        }
                    }, (int sent, int total) =>
                    {
                        taureauxStep.Message = AppResources.Synchro_Taureaux_Insertion;
                        taureauxStep.ShowPercent = true;
                        // For example, 3 sent of 8 gives 37.5, which Math.Round rounds to the even
                        // 38, so Percent is 38 and Progress is 0.38.
                        var progress = (int)Math.Round((double)(100 * sent) / total);
                        taureauxStep.Percent = progress;
                        taureauxStep.Progress = progress / 100f;
                    });

                    taureauxStep.ShowPercent = false;
                    taureauxStep.ShowMessage = false;
                    taureauxStep.Etat = AppResources.Ok;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Taureaux");
                    taureauxStep.Etat = AppResources.Synchro_Erreur;
                }

                // TaureauxFavoris
                var taureauxFavorisStep = new SynchroStep { Title = AppResources.Synchro_TaureauxFavs, Etat = AppResources.Synchro_EnCours, SubStep = true };

                try
                {
                    SynchroSteps.Add(taureauxFavorisStep);

                    taureauxFavorisStep.ShowMessage = true;
                    taureauxFavorisStep.Message = AppResources.Synchro_Taureaux_Recuperation;

                    // The returned server favourites are kept for the favourites upload further
                    // down.
                    taureauxFavorisFromServer = await synchronisationService.SynchroniseTaureauxFavorisAsync(DateDerniereSynchro, (size, total, progress) =>
                    {
                        taureauxFavorisStep.ShowPercent = true;

                        if (progress.HasValue)
                        {
                            taureauxFavorisStep.Percent = (int)progress.Value;
                            taureauxFavorisStep.Progress = (float)(progress.Value / 100f);
                        }
                    }, (int sent, int total) =>
                    {
                        taureauxFavorisStep.Message = AppResources.Synchro_Taureaux_Insertion;
                        taureauxFavorisStep.ShowPercent = true;
                        var progress = (int)Math.Round((double)(100 * sent) / total);
                        taureauxFavorisStep.Percent = progress;
                        taureauxFavorisStep.Progress = progress / 100f;
                    });

                    taureauxFavorisStep.ShowPercent = false;
                    taureauxFavorisStep.ShowMessage = false;
                    taureauxFavorisStep.Etat = AppResources.Ok;

                }
                catch (Exception exception)
                {
                    Log.Error(exception, "TaureauxFavoris");
                    taureauxFavorisStep.Etat = AppResources.Synchro_Erreur;
                }

                // Races
                var racesStep = new SynchroStep { Title = AppResources.Synchro_Races, Etat = AppResources.Synchro_EnCours, SubStep = true };

                try
                {
                    SynchroSteps.Add(racesStep);

                    racesStep.ShowMessage = true;
                    racesStep.Message = AppResources.Synchro_Taureaux_Recuperation;
                    await synchronisationService.SynchroniseRacesAsync(DateDerniereSynchro, (size, total, progress) =>
                    {
                        racesStep.ShowPercent = true;

                        if (progress.HasValue)
                        {
                            racesStep.Percent = (int)progress.Value;
                            racesStep.Progress = (float)(progress.Value / 100f);
                        }
                    }, (int sent, int total) =>
                    {
                        racesStep.Message = AppResources.Synchro_Taureaux_Insertion;
                        racesStep.ShowPercent = true;
                        var progress = (int)Math.Round((double)(100 * sent) / total);
                        racesStep.Percent = progress;
                        racesStep.Progress = progress / 100f;
                    });

                    racesStep.ShowPercent = false;
                    racesStep.ShowMessage = false;
                    racesStep.Etat = AppResources.Ok;

                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Races");
                    racesStep.Etat = AppResources.Synchro_Erreur;
                }

                // Validation IA
                var validationIAStep = new SynchroStep { Title = AppResources.Synchro_ValidationIA, Etat = AppResources.Synchro_EnCours, SubStep = true };

                try
                {
                    SynchroSteps.Add(validationIAStep);

                    await synchronisationService.SynchroniseValidationIAAsync(DateDerniereSynchro, client);

                    validationIAStep.Etat = AppResources.Ok;

                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Récupération notification IA");
                    validationIAStep.Etat = AppResources.Synchro_Erreur;
                }

                // Suppression Medias
                var suppressionMediaStep = new SynchroStep { Title = AppResources.Synchro_SuppressionMedias, Etat = AppResources.Synchro_EnCours, SubStep = true };

                try
                {
                    SynchroSteps.Add(suppressionMediaStep);

                    await synchronisationService.SynchroniseSuppressionMediasAsync(DateDerniereSynchro, client);

                    suppressionMediaStep.Etat = AppResources.Ok;


                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Récupération suppression média");
                    suppressionMediaStep.Etat = AppResources.Synchro_Erreur;
                }

                // The download header is marked done whatever its sub-steps returned; failures
                // show only on the sub-steps and in the report count.
                majStep.Etat = AppResources.Synchro_Fait;


                // Envoi
                var envoiStep = new SynchroStep { Title = AppResources.Synchro_Envoi, Etat = AppResources.Synchro_EnCours };
                SynchroSteps.Add(envoiStep);

                // infos EDEL
                var envoiPrefEdelStep = new SynchroStep { Title = AppResources.Synchro_EnvoiInfosEdel, Etat = AppResources.Synchro_EnCours, SubStep = true };

                try
                {
                    SynchroSteps.Add(envoiPrefEdelStep);
                    await synchronisationService.SendInfosEdel(client);

                    envoiPrefEdelStep.Etat = AppResources.Ok;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Envoi infos EDEL");
                    envoiPrefEdelStep.Etat = AppResources.Synchro_Erreur;
                }

                // IAs
                if (Preferences.Get("auth_send_notifs", true))
                {
                    var envoiIAsStep = new SynchroStep { Title = AppResources.Synchro_EnvoiIAs, Etat = AppResources.Synchro_EnCours, SubStep = true };

                    try
                    {
                        SynchroSteps.Add(envoiIAsStep);
                        await synchronisationService.SendIAsAsync(client);

                        envoiIAsStep.Etat = AppResources.Ok;
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception, "Notification IA");
                        envoiIAsStep.Etat = AppResources.Synchro_Erreur;
                    }
                }

                // Medias
                var envoiMediasStep = new SynchroStep { Title = AppResources.Synchro_EnvoiMedias, Etat = "0/0", SubStep = true };

                try
                {
                    SynchroSteps.Add(envoiMediasStep);

                    envoiMediasStep.ShowMessage = true;
                    envoiMediasStep.ShowPercent = true;

                    // Defaults to true when the preference has never been written; when it is
                    // false the send is skipped and the step keeps its initial values.
                    var envoyerMedias = Preferences.Get("auth_save_medias", true);

                    if (envoyerMedias)
                    {
                        await synchronisationService.SendMediaAsync(envoyerMedias, (index, nbDetailsTraites) =>
                        {
                            envoiMediasStep.Etat = $"{index}/{nbDetailsTraites}";
                        }, (nomFichier, sent, total) =>
                        {
                            envoiMediasStep.Message = nomFichier;
                            // Percent is rounded while Progress is the raw ratio, so 3 sent of 8
                            // shows 38 percent with a bar at 0.375.
                            var progress = (int)Math.Round((double)(100 * sent) / total);
                            envoiMediasStep.Percent = progress;
                            envoiMediasStep.Progress = 1f * sent / total;
                        });
                        envoiMediasStep.ShowMessage = false;
                        envoiMediasStep.ShowPercent = false;
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Médias");
                    envoiMediasStep.Etat = AppResources.Synchro_Erreur;
                }

                // Taureaux Locaux
                var envoiTaureauxStep = new SynchroStep { Title = AppResources.Synchro_EnvoiTaureauxLocaux, Etat = AppResources.Synchro_EnCours, SubStep = true };

                try
                {
                    SynchroSteps.Add(envoiTaureauxStep);

                    await synchronisationService.SendTaureaux(client);

                    envoiTaureauxStep.Etat = AppResources.Ok;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Taureaux locaux");
                    envoiTaureauxStep.Etat = AppResources.Synchro_Erreur;
                }

                // Taureaux favoris
                var envoiTaureauxFavsStep = new SynchroStep { Title = AppResources.Synchro_TaureauxFavs, Etat = AppResources.Synchro_EnCours, SubStep = true };

                try
                {
                    SynchroSteps.Add(envoiTaureauxFavsStep);

                    // Receives the list fetched during download, or the empty list when that step
                    // failed.
                    await synchronisationService.sendTaureauxFavsAsync(taureauxFavorisFromServer, client);

                    envoiTaureauxFavsStep.Etat = AppResources.Ok;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Taureaux favoris");
                    envoiTaureauxFavsStep.Etat = AppResources.Synchro_Erreur;
                }

                // Données de gestion (= Logs)
                var gestionStep = new SynchroStep { Title = AppResources.Synchro_EnvoiDonneesGestion, Etat = AppResources.Synchro_EnCours, SubStep = true };

                try
                {
                    SynchroSteps.Add(gestionStep);

                    await synchronisationService.SendLogsAsync();

                    gestionStep.Etat = AppResources.Ok;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Données de gestion (= Logs)");
                    gestionStep.Etat = AppResources.Synchro_Erreur;
                }

                // Fin envoi
                envoiStep.Etat = AppResources.Synchro_Fait;

                // Rapport
                var countErreur = 0;
                // Only sub-steps can hold the error text at this point, because headers are set to
                // Fait; each failed sub-step adds one to the count.
                foreach (var step in synchroSteps)
                {
                    if (step.Etat == AppResources.Synchro_Erreur)
                    {
                        countErreur++;
                    }
                }
                // The report reuses the success or error text as its colour key; with two failed
                // steps, Rapport is the AvecErreurs format filled with 2.
                synchroSteps.Add(new SynchroStep
                {
                    ShowRapport = true,
                    RapportColor = (countErreur == 0 ? AppResources.Synchro_Succes : AppResources.Synchro_Erreur),
                    Rapport = (countErreur == 0 ? AppResources.Synchro_Succes : string.Format(AppResources.Synchro_AvecErreurs, countErreur))
                });
                // Only a run with no failed step moves the last-sync date forward, so a partial
                // run asks for the same window again next time.
                if (countErreur == 0)
                    DateDerniereSynchro = DateTime.Now;


                // on nettoie les referes à l'életat Synchro (évitera d'avoir trop de message lors de la synchro suivant)
                if (ContextService.messages != null)
                {
                    // Only entries whose typeNotif is Synchro are removed; other messages stay in
                    // the list.
                    ContextService.messages.RemoveAll(o => o.typeNotif == "Synchro");
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "onSynchronizeCommand()");

                // Reached only for errors raised outside the per-step blocks, such as while
                // building the client.
                UserDialogs.Instance.Alert(AppResources.ErreurInterne);
            }
            finally
            {
                Synchronizing = false;
                SynchronizingBackground = false;
            }
        }

        /// <summary>
        /// Connects and refreshes the network list only on a normal open; a notification open keeps
        /// the current link and steps.
        /// </summary>
        private void onWifiSelected()
        {
            if (!launchedFromNotif)
            {
                synchronisationService.ConnectWifi();
                onRetryCommand();
            }
        }

        private async Task onAndroidXClick()
        {
            // Only asks the service to connect; the network list is not refreshed here.
            synchronisationService.ConnectWifi();
        }

        /// <summary>
        /// Clears old steps unless they came from a notification, asks to join ssid, then polls
        /// IsWifiConnected once a second, up to ten times. Connecting means not yet connected
        /// during the loop and is forced to false at the end, so the indicator stops after about
        /// ten seconds even if the link never comes up.
        /// </summary>
        private async Task onWifiSelectedCommand(String ssid)
        {
            if (!launchedFromNotif)
            {
                SynchroSteps = null;
            }
            Connecting = true;
            synchronisationService.ConnectTo(ssid);
            for (int i = 1; i <= 10; i++)
            {
                Console.WriteLine($"onWifiSelectedCommand =====> nbFois = {i}");
                Connecting = !synchronisationService.IsWifiConnected(ssid);
                Console.WriteLine($"onWifiSelectedCommand =====> Connecting = {Connecting}");

                if (!Connecting)
                {
                    break;
                }

                await Task.Delay(1000);
            }
            Connecting = false;
        }
    }
    /// <summary>
    /// A messenger message that carries only its sender.
    /// </summary>
    public class DatabaseLibere : MvxMessage
    {
        public DatabaseLibere(object sender) : base(sender)
        {
        }
    }
}
