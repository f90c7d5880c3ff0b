/*
 * Runs a background synchronisation between local data and a web service at most about once a day,
 * and reports progress through one notification. Android calls OnCreate first, which builds the
 * notification builder and manager and, from Android 8, creates the channel and puts the service
 * in the foreground. OnStartCommand then starts a one-minute timer, and each tick calls
 * checkInternetAndSynchronize once a day has passed since the stored last-sync date. That method
 * calls the SynchronisationService download methods in a fixed order, then its send methods, and
 * records each as a SynchroStep. Each step has its own try/catch, so one failure does not stop the
 * rest. State shared between ticks is kept in Preferences: the running flag, the two last-sync
 * dates and the IsUsingDb flag, whose release is announced through the messenger as
 * DatabaseLibere.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using TelraDex.Core.Services;
using TelraDex.Core.Services.Synchronisation;
using TelraDex.Core.Services.Synchronisation.Client;
using TelraDex.Core.ViewModels;
using TelraDex.Dto;
using TelraDex.Resources;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TelraDex.Droid.Views.Activities;
using Xamarin.Essentials;
using MvvmCross.Plugin.Visibility;

namespace TelraDex.Droid.BackgroundServices
{
    /// <summary>
    ///  Voir la documentation sur 
    ///  https://xamarinhelp.com/xamarin-android-services-part-1/
    ///  https://developer.android.com/guide/components/services#java
    /// </summary>
    [Service]
    public class SynchroBackgroundService : Android.App.Service
    {
        #region Variables

        protected readonly IMvxLog Log;
        /// <summary>
        /// Publishes ActualisationMessage after some steps succeed and DatabaseLibere at the end of
        /// every run.
        /// </summary>
        private readonly IMvxMessenger messenger;
        /// <summary>
        /// Does all the network and database work; this class orders its calls, tracks each result
        /// and reports on them.
        /// </summary>
        private readonly SynchronisationService synchronisationService;
        /// <summary>
        /// Created in OnCreate and reused by every run. Text, icon, progress and content intent set
        /// on it stay until overwritten, and each Notify posts a fresh Build of its current state.
        /// </summary>
        private NotificationCompat.Builder mBuilder;
        private NotificationManager notificationManager;
        /// <summary>
        /// Replaced on each OnStartCommand call. Holding it in a field keeps the timer referenced,
        /// so it is not garbage-collected while the service lives.
        /// </summary>
        private System.Threading.Timer timer;
        public ContextService ContextService { get; set; }

        /// <summary>
        /// Last-sync date read from Preferences. The 1950 default makes the day check in
        /// OnStartCommand pass on first launch.
        /// </summary>
        public DateTime DateDerniereSynchro
        {
            get { return Preferences.Get("dateDerniereSynchro", new DateTime(1950, 1, 1)); }
            set
            {
                // Both keys get the same value. The user-data key is read on its own at the start
                // of the user sync, and only this setter writes it.
                Preferences.Set("dateDerniereSynchro", value);
                Preferences.Set("dateDerniereSynchroUserData", value);
            }
        }

        /// <summary>
        /// Running flag stored in Preferences rather than in memory, so every instance shares it
        /// and it survives a process restart. checkInternetAndSynchronize sets it for the length of
        /// a run and clears it in its finally block.
        /// </summary>
        public static bool Synchronizing
        {
            get { return Preferences.Get(nameof(Synchronizing), false); }
            set { Preferences.Set(nameof(Synchronizing), value); }
        }
        #endregion Variables

        // Binder given to clients
        private readonly IBinder binder = new Binder();

        /// <summary>
        /// Dependencies come from the MvvmCross container. It must already hold ContextService,
        /// IMvxLogProvider, SynchronisationService and IMvxMessenger when Android creates the
        /// service.
        /// </summary>
        public SynchroBackgroundService()
        {
            ContextService = Mvx.IoCProvider.Resolve<ContextService>();
            IMvxLogProvider logProvider = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
            this.Log = logProvider.GetLogFor(typeof(SynchroBackgroundService));
            synchronisationService = Mvx.IoCProvider.Resolve<SynchronisationService>();
            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Clears a flag left set by a run that never reached its finally block, for example
            // when the process was killed. Otherwise every later tick would see a run in progress
            // and skip.
            Synchronizing = false;
        }

        #region Méthode service
        /// <summary>
        /// Bound clients receive a bare Binder, which exposes no methods of this service.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return binder;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // The first tick fires at once, then one every minute. Most ticks only compare dates,
            // so network work starts only once a day has elapsed and the guards inside
            // checkInternetAndSynchronize pass.
            var startTimeSpan = TimeSpan.Zero;
            var periodTimeSpan = TimeSpan.FromMinutes(1);

            // The timer does not await the async callback, so a tick never waits for a previous
            // run. Overlapping ticks rely on the Synchronizing flag to skip while a run is in
            // progress.
            timer = new System.Threading.Timer(async (e) =>
            {
                // Days is the whole-day part of the difference: 23 hours since the last sync gives
                // 0 and skips, while 25 hours gives 1 and syncs. A run with errors does not
                // advance the date, so the next tick a minute later tries again.
                if ((DateTime.Now - DateDerniereSynchro).Days >= 1)
                {
                    await checkInternetAndSynchronize();
                }
            }, null, startTimeSpan, periodTimeSpan);

            // Sticky asks Android to recreate the service after it is killed and to call this
            // method again with a null intent, which this method never reads.
            return StartCommandResult.Sticky;
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Le gestionnaire et la notification servent à chaque synchronisation ; le canal n'existe qu'à partir d'Android 8
            notificationManager = (NotificationManager)GetSystemService(NotificationService);
            // The builder names the same channel id that is created below. On versions before
            // Android 8 NotificationCompat ignores the id.
            mBuilder = new NotificationCompat.Builder(Android.App.Application.Context, "notif_telradex");
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channelId = "notif_telradex";
                var channel = new NotificationChannel(channelId,
                    AppResources.Endoscope_Titre,
                    NotificationImportance.Default);
                notificationManager.CreateNotificationChannel(channel);
                mBuilder.SetChannelId(channelId);

                // Id 1 is the id every Notify call in the sync uses, so those updates replace this
                // notification instead of adding new ones. Below Android 8 the service is not
                // moved to the foreground here.
                StartForeground(1, mBuilder.Build());
            }
        }

        #endregion

        #region Méthode

        /// <summary>
        /// Runs one full synchronisation only if the device is connected, no run is in progress and
        /// the IsInBackground preference is true; otherwise it returns without doing anything. Each
        /// step's Etat later drives the error count, the report and whether the last-sync date
        /// advances.
        /// </summary>
        private async Task checkInternetAndSynchronize()
        {
            bool isInBackground = Preferences.Get("IsInBackground", false);
            if (CrossConnectivity.Current.IsConnected && !Synchronizing && isInBackground)
            {
                // Set before the first await, so ticks that arrive during the run see it and skip.
                Synchronizing = true;
                try
                {
                    // Marks the database as busy for the whole run. The outer finally resets it
                    // and publishes DatabaseLibere, including after the early return when the
                    // server is unreachable.
                    Preferences.Set("IsUsingDb", true);
                    // Title and icon are set once per run, and the builder keeps them for every
                    // later Notify.
                    mBuilder.SetContentTitle(AppResources.Synchro_Synchroniser);
                    mBuilder.SetSmallIcon(Resource.Mipmap.icon);

                    // Starts empty, so if the favourites download fails the favourites upload
                    // still receives an empty list rather than null.
                    List<TaureauCheptelDto> taureauxFavorisFromServer = new List<TaureauCheptelDto>();
                    // One client built from the configured URL is shared by the calls that take a
                    // client. The parameter, Taureaux, TaureauxFavoris and Races downloads,
                    // SendMediaAsync and SendLogsAsync do not take it.
                    WebServiceClient client = new WebServiceClient(ContextService.Configuration.Synchronisation.Url);
                    // Collects every step in order. Its final contents, plus a report entry, are
                    // stored as JSON under showErrorSynchro at the end.
                    ObservableCollection<SynchroStep> SynchroSteps = new ObservableCollection<SynchroStep>();
                    SynchroStep connexionStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_ConnexionServeur
                    };
                    SynchroSteps.Add(connexionStep);
                    mBuilder.SetContentText(AppResources.Synchro_ConnexionServeur);
                    notificationManager.Notify(1, mBuilder.Build());

                    // On failure the run stops here. The step list is not saved, the notification
                    // keeps the connection text, and the last-sync date stays unchanged, so a
                    // later tick retries.
                    bool result = await synchronisationService.IsOnline(null);
                    if (!result)
                    {
                        connexionStep.Etat = AppResources.Synchro_Erreur;
                        return;
                    }
                    connexionStep.Etat = AppResources.Ok;

                    // Parent step for the download phase. It is set to done after all download
                    // sub-steps, whatever their individual results.
                    SynchroStep majStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_MajDonnees,
                        Etat = AppResources.Synchro_EnCours
                    };
                    SynchroSteps.Add(majStep);

                    SynchroStep userStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_DonneesUtilisateur,
                        Etat = AppResources.Synchro_EnCours,
                        SubStep = true
                    };
                    // Each sub-step from here on has its own try/catch. A failure is logged under
                    // a label, marks only that step as an error, and the run moves on to the next
                    // step.
                    try
                    {
                        mBuilder.SetContentText(AppResources.Synchro_DonneesUtilisateur);
                        notificationManager.Notify(1, mBuilder.Build());
                        SynchroSteps.Add(userStep);
                        // Read before the user sync and passed to SynchroniseCheptelsAsync and
                        // SynchroniseVachesAsync; the other downloads use DateDerniereSynchro.
                        DateTime ddSynchroUser = Preferences.Get("dateDerniereSynchroUserData", new DateTime(1950, 1, 1));
                        await synchronisationService.SynchroniseUtilisateurAsync(client);
                        await synchronisationService.SynchroniseCheptelsAsync(ddSynchroUser, client);
                        await synchronisationService.SynchroniseVachesAsync(ddSynchroUser, client);
                        userStep.Etat = AppResources.Ok;
                        // Published only after all three calls succeed; a failure in any of them
                        // jumps to the catch and skips it.
                        messenger.Publish(new ActualisationMessage(this, true, "Menu"));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Données utilisateurs");
                        userStep.Etat = AppResources.Synchro_Erreur;
                    }

                    SynchroStep parametresStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_Parametres,
                        Etat = AppResources.Synchro_EnCours,
                        SubStep = true
                    };
                    try
                    {
                        SynchroSteps.Add(parametresStep);

                        // The parameters step reports progress only on its SynchroStep fields and
                        // never updates the notification bar.
                        parametresStep.ShowMessage = true;
                        parametresStep.Message = AppResources.Synchro_Taureaux_Recuperation;
                        await synchronisationService.SynchroniseParametresApplicationAsync(DateDerniereSynchro,
                            (long? totalFileSize, long totalBytesDownloaded, double? progressPercentage) =>
                            {
                                parametresStep.ShowPercent = true;
                                if (progressPercentage != null)
                                {
                                    // The percentage is truncated for Percent and scaled to the
                                    // 0–1 range for Progress: 42.7 gives Percent 42 and Progress
                                    // 0.427.
                                    parametresStep.Percent = (int)progressPercentage;
                                    parametresStep.Progress = (float)((double)progressPercentage / 100);
                                }
                            });
                        parametresStep.ShowPercent = false;
                        parametresStep.ShowMessage = false;
                        parametresStep.Etat = AppResources.Ok;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Parametres");
                        parametresStep.Etat = AppResources.Synchro_Erreur;
                    }


                    //Récupération des taureaux
                    SynchroStep taureauxStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_Taureaux,
                        Etat = AppResources.Synchro_EnCours,
                        SubStep = true
                    };
                    try
                    {
                        mBuilder.SetContentText(AppResources.Synchro_Taureaux_Recuperation);
                        notificationManager.Notify(1, mBuilder.Build());
                        SynchroSteps.Add(taureauxStep);
                        // Two callbacks: the first receives download progress as a percentage, the
                        // second receives progress as a count sent against a total.
                        await synchronisationService.SynchroniseTaureauxAsync(DateDerniereSynchro,
                            (long? totalFileSize, long totalBytesDownloaded, double? progressPercentage) =>
                            {
                                if (progressPercentage != null)
                                {
                                    // The download percentage drives the notification bar
                                    // directly. At exactly 100 the text switches to the insertion
                                    // message, which appears with the next Notify.
                                    mBuilder.SetProgress(100, (int)progressPercentage, false);
                                    notificationManager.Notify(1, mBuilder.Build());
                                    if ((int)progressPercentage == 100)
                                        mBuilder.SetContentText(AppResources.Synchro_Taureaux_Insertion);
                                }
                            },
                            (sent, total) =>
                            {
                                // Worked example: 3 sent of 8 gives 37.5, which Math.Round rounds
                                // to the even value, 38.
                                int percent = (int)Math.Round((double)(100 * sent) / total);
                                // Updates go out only in steps of at least 5 points: with 20
                                // stored, 24 is skipped, and 25 is shown and stored as the new
                                // base.
                                if (percent - taureauxStep.Percent >= 5)
                                {
                                    mBuilder.SetProgress(100, percent, false);
                                    notificationManager.Notify(1, mBuilder.Build());
                                    taureauxStep.Percent = percent;
                                }
                            });
                        taureauxStep.Etat = AppResources.Ok;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Taureaux");
                        taureauxStep.Etat = AppResources.Synchro_Erreur;
                    }
                    finally
                    {
                        // A progress of 0 out of 0 removes the bar from the notification, whether
                        // the step succeeded or failed.
                        mBuilder.SetProgress(0, 0, false);
                        notificationManager.Notify(1, mBuilder.Build());
                    }

                    SynchroStep taureauxFavorisStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_TaureauxFavs,
                        Etat = AppResources.Synchro_EnCours,
                        SubStep = true
                    };
                    try
                    {
                        mBuilder.SetContentText(AppResources.Synchro_Taureaux_Recuperation);
                        notificationManager.Notify(1, mBuilder.Build());
                        SynchroSteps.Add(taureauxFavorisStep);
                        // The returned list is kept for sendTaureauxFavsAsync near the end of the
                        // upload phase.
                        taureauxFavorisFromServer = await synchronisationService.SynchroniseTaureauxFavorisAsync(DateDerniereSynchro,
                            (long? totalFileSize, long totalBytesDownloaded, double? progressPercentage) =>
                            {
                                if (progressPercentage != null)
                                {
                                    mBuilder.SetProgress(100, (int)progressPercentage, false);
                                    notificationManager.Notify(1, mBuilder.Build());
                                    if ((int)progressPercentage == 100)
                                        mBuilder.SetContentText(AppResources.Synchro_Taureaux_Insertion);
                                }
                            },
                            (sent, total) =>
                            {
                                int percent = (int)Math.Round((double)(100 * sent) / total);
                                if (percent - taureauxFavorisStep.Percent >= 5)
                                {
                                    taureauxFavorisStep.Percent = percent;
                                    mBuilder.SetProgress(100, percent, false);
                                    notificationManager.Notify(1, mBuilder.Build());
                                }
                            });
                        taureauxFavorisStep.Etat = AppResources.Ok;
                        messenger.Publish(new ActualisationMessage(this, true, "Taureaux"));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "TaureauxFavoris");
                        taureauxFavorisStep.Etat = AppResources.Synchro_Erreur;
                    }
                    finally
                    {
                        mBuilder.SetProgress(0, 0, false);
                        notificationManager.Notify(1, mBuilder.Build());
                    }

                    SynchroStep racesStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_Races,
                        Etat = AppResources.Synchro_EnCours,
                        SubStep = true
                    };
                    try
                    {
                        mBuilder.SetContentText(AppResources.Synchro_Taureaux_Recuperation);
                        notificationManager.Notify(1, mBuilder.Build());
                        SynchroSteps.Add(racesStep);
                        await synchronisationService.SynchroniseRacesAsync(DateDerniereSynchro,
                            (long? totalFileSize, long totalBytesDownloaded, double? progressPercentage) =>
                            {
                                if (progressPercentage != null)
                                {
                                    mBuilder.SetProgress(100, (int)progressPercentage, false);
                                    notificationManager.Notify(1, mBuilder.Build());
                                    if ((int)progressPercentage == 100)
                                        mBuilder.SetContentText(AppResources.Synchro_Taureaux_Insertion);
                                }
                            },
                            (sent, total) =>
                            {
                                // Unlike the Taureaux and favourites steps, this callback is not
                                // throttled, so every call posts a notification update.
                                int percent = (int)Math.Round((double)(100 * sent) / total);
                                mBuilder.SetProgress(100, percent, false);
                                notificationManager.Notify(1, mBuilder.Build());
                            });
                        racesStep.Etat = AppResources.Ok;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Races");
                        racesStep.Etat = AppResources.Synchro_Erreur;
                    }
                    finally
                    {
                        mBuilder.SetProgress(0, 0, false);
                        notificationManager.Notify(1, mBuilder.Build());
                    }

                    SynchroStep validationIAStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_ValidationIA,
                        Etat = AppResources.Synchro_EnCours,
                        SubStep = true
                    };
                    try
                    {
                        SynchroSteps.Add(validationIAStep);
                        mBuilder.SetContentText(AppResources.Synchro_ValidationIA);
                        notificationManager.Notify(1, mBuilder.Build());
                        // Uses the main last-sync date and the shared client, like the
                        // media-deletion download that follows.
                        await synchronisationService.SynchroniseValidationIAAsync(DateDerniereSynchro, client);
                        validationIAStep.Etat = AppResources.Ok;
                        messenger.Publish(new ActualisationMessage(this, true, "IA"));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Récupération notification IA");
                        validationIAStep.Etat = AppResources.Synchro_Erreur;
                    }

                    SynchroStep suppressionMediaStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_SuppressionMedias,
                        Etat = AppResources.Synchro_EnCours,
                        SubStep = true
                    };
                    try
                    {
                        SynchroSteps.Add(suppressionMediaStep);
                        mBuilder.SetContentText(AppResources.Synchro_SuppressionMedias);
                        notificationManager.Notify(1, mBuilder.Build());
                        await synchronisationService.SynchroniseSuppressionMediasAsync(DateDerniereSynchro, client);
                        suppressionMediaStep.Etat = AppResources.Ok;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Récupération suppression média");
                        suppressionMediaStep.Etat = AppResources.Synchro_Erreur;
                    }

                    // Marked done even when some download sub-steps failed. Failures are counted
                    // from the sub-steps themselves.
                    majStep.Etat = AppResources.Synchro_Fait;

                    // Parent step for the upload phase. Like the download parent, it is set to
                    // done once every upload has been attempted.
                    SynchroStep envoiStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_Envoi,
                        Etat = AppResources.Synchro_EnCours,
                    };
                    SynchroSteps.Add(envoiStep);

                    //Envoi des infos EDEL
                    SynchroStep envoiPrefEdelStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_EnvoiInfosEdel,
                        Etat = AppResources.Synchro_EnCours,
                        SubStep = true
                    };
                    try
                    {
                        SynchroSteps.Add(envoiPrefEdelStep);
                        // The notification text is not changed for this call, so the
                        // media-deletion text stays on screen while it runs.
                        await synchronisationService.SendInfosEdel(client);
                        envoiPrefEdelStep.Etat = AppResources.Ok;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Envoi infos EDEL");
                        envoiPrefEdelStep.Etat = AppResources.Synchro_Erreur;
                    }
                    //Envoi des ias
                    if (Preferences.Get("auth_send_notifs", true))
                    {
                        SynchroStep envoiIAsStep = new SynchroStep
                        {
                            Title = AppResources.Synchro_EnvoiIAs,
                            Etat = AppResources.Synchro_EnCours,
                            SubStep = true
                        };
                        try
                        {
                            mBuilder.SetContentText(AppResources.Synchro_EnvoiIAs);
                            notificationManager.Notify(1, mBuilder.Build());
                            SynchroSteps.Add(envoiIAsStep);
                            await synchronisationService.SendIAsAsync(client);
                            envoiIAsStep.Etat = AppResources.Ok;
                            messenger.Publish(new ActualisationMessage(this, true, "IA"));
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Notification IA");
                            envoiIAsStep.Etat = AppResources.Synchro_Erreur;
                        }
                    }
                    //Envoi des médias                
                    SynchroStep envoiMediasStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_EnvoiMedias,
                        Etat = $"0/0",
                        SubStep = true
                    };
                    // The media step's Etat starts at 0/0 and becomes index/count as files are
                    // sent. On success it keeps the last count rather than Ok. If auth_save_medias
                    // is false, nothing is sent and it stays 0/0.
                    try
                    {
                        SynchroSteps.Add(envoiMediasStep);
                        mBuilder.SetContentText(AppResources.Synchro_EnvoiMedias);
                        notificationManager.Notify(1, mBuilder.Build());
                        bool sendMedias = Preferences.Get("auth_save_medias", true);
                        // sendMedias is also the condition, so the argument is true whenever this
                        // call runs.
                        if (sendMedias)
                            await synchronisationService.SendMediaAsync(sendMedias,
                                (index, nbFichiers) =>
                                {
                                    // Called per file: the step and the notification both show
                                    // index/nbFichiers, for example 3/10.
                                    envoiMediasStep.Etat = $"{index}/{nbFichiers}";
                                    mBuilder.SetContentText($"Envoi fichier {index}/{nbFichiers}");
                                    notificationManager.Notify(1, mBuilder.Build());
                                }, (nomFichier, sent, total) =>
                                {
                                    // Per-file byte progress uses the same 5-point throttle as the
                                    // Taureaux step, compared against this step's stored Percent.
                                    int percent = (int)Math.Round(((double)(100 * sent) / total));
                                    if (percent - envoiMediasStep.Percent >= 5)
                                    {
                                        envoiMediasStep.Percent = percent;
                                        mBuilder.SetProgress(100, percent, false);
                                        notificationManager.Notify(1, mBuilder.Build());
                                    }
                                });
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Médias");
                        envoiMediasStep.Etat = AppResources.Synchro_Erreur;
                    }
                    finally
                    {
                        mBuilder.SetProgress(0, 0, false);
                        notificationManager.Notify(1, mBuilder.Build());
                    }

                    SynchroStep envoiTaureauxStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_EnvoiTaureauxLocaux,
                        Etat = AppResources.Synchro_EnCours,
                        SubStep = true
                    };
                    try
                    {
                        SynchroSteps.Add(envoiTaureauxStep);
                        mBuilder.SetContentText(AppResources.Synchro_EnvoiTaureauxLocaux);
                        notificationManager.Notify(1, mBuilder.Build());
                        await synchronisationService.SendTaureaux(client);
                        envoiTaureauxStep.Etat = AppResources.Ok;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Taureaux locaux");
                        envoiTaureauxStep.Etat = AppResources.Synchro_Erreur;
                    }

                    SynchroStep envoiTaureauxFavsStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_TaureauxFavs,
                        Etat = AppResources.Synchro_EnCours,
                        SubStep = true
                    };
                    try
                    {
                        SynchroSteps.Add(envoiTaureauxFavsStep);
                        mBuilder.SetContentText(AppResources.Synchro_TaureauxFavs);
                        notificationManager.Notify(1, mBuilder.Build());
                        // Receives the list from the favourites download, or the initial empty
                        // list if that download threw before assigning it.
                        await synchronisationService.sendTaureauxFavsAsync(taureauxFavorisFromServer, client);
                        envoiTaureauxFavsStep.Etat = AppResources.Ok;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Taureaux favoris");
                        envoiTaureauxFavsStep.Etat = AppResources.Synchro_Erreur;
                    }

                    //Envoi des logs           
                    SynchroStep gestionStep = new SynchroStep
                    {
                        Title = AppResources.Synchro_EnvoiDonneesGestion,
                        Etat = AppResources.Synchro_EnCours,
                        SubStep = true
                    };
                    try
                    {
                        SynchroSteps.Add(gestionStep);
                        mBuilder.SetContentText(AppResources.Synchro_EnvoiDonneesGestion);
                        notificationManager.Notify(1, mBuilder.Build());
                        await synchronisationService.SendLogsAsync();
                        gestionStep.Etat = AppResources.Ok;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Données de gestion (= Logs)");
                        gestionStep.Etat = AppResources.Synchro_Erreur;
                    }

                    envoiStep.Etat = AppResources.Synchro_Fait;

                    //Affichage du message de synchronisation
                    int errorCount = 0;
                    // Counts every step, parents included, whose Etat equals the error text.
                    // Parents never hold it, and neither does a successful media step. For
                    // example, failures in the Taureaux and media steps give 2.
                    foreach (SynchroStep step in SynchroSteps)
                    {
                        if (step.Etat == AppResources.Synchro_Erreur)
                            errorCount++;
                    }
                    // The last entry is a report rather than a step. RapportColor carries the
                    // success or error resource text, matching the message chosen below.
                    SynchroSteps.Add(new SynchroStep
                    {
                        ShowRapport = true,
                        RapportColor = errorCount == 0 ? AppResources.Synchro_Succes : AppResources.Synchro_Erreur,
                        Rapport = errorCount == 0 ? AppResources.Synchro_Succes : string.Format(AppResources.Synchro_AvecErreurs, errorCount),
                    });
                    if (errorCount == 0)
                    {
                        mBuilder.SetContentText(AppResources.Synchro_Succes);
                    }
                    else
                    {
                        mBuilder.SetContentText(string.Format(AppResources.Synchro_AvecErreurs, errorCount));
                    }
                    // Tapping the notification opens SynchronisationActivity.
                    Intent resultIntent = new Intent(Android.App.Application.Context, typeof(SynchronisationActivity));
                    PendingIntent resultPendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, 0, resultIntent, 0);
                    mBuilder.SetContentIntent(resultPendingIntent);

                    // Saved after the report entry is added, so the stored JSON includes it.
                    Preferences.Set("showErrorSynchro", JsonConvert.SerializeObject(SynchroSteps));

                    notificationManager.Notify(1, mBuilder.Build());

                    // Only an error-free run advances the last-sync date, and that also advances
                    // the user-data date. After any error the next tick starts the full run again.
                    if (errorCount == 0)
                        DateDerniereSynchro = DateTime.Now;
                    // Queued messages of type Synchro are removed whatever the error count.
                    ContextService.messages.RemoveAll(o => o.typeNotif == "Synchro");
                }
                catch (Exception ex)
                {
                    // Reached only by exceptions outside the per-step try blocks, such as one
                    // thrown by IsOnline or by the notification calls.
                    Log.Error(ex, "onSynchronizeCommand()");
                    UserDialogs.Instance.Alert(AppResources.ErreurInterne);
                }
                finally
                {
                    // Runs on every exit from the try, including the early return after a failed
                    // server check, so the running flag and IsUsingDb are reset and DatabaseLibere
                    // is published.
                    Synchronizing = false;
                    Preferences.Set("IsUsingDb", false);
                    messenger.Publish<DatabaseLibere>(new DatabaseLibere(this));
                }
            }
        }
        #endregion
    }
}
