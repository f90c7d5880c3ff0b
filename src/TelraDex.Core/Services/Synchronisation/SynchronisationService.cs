/*
 * Synchronises the app's local store with a remote server over HTTP. Local work is pushed:
 * inseminations, local and favourite bulls, media files with their deletions and note edits, log
 * files and external credentials. Server data is pulled into local services: user, herds, cows,
 * bulls, races, application parameters, validation results and media deletions. Most calls use a
 * WebServiceClient built from the configured synchronisation URL unless the caller passes one,
 * while large lists are downloaded to a file and then imported by the matching service. State is
 * shared through Preferences and ContextService: SynchroniseUtilisateurAsync sets the static login
 * that the herd and media methods use, and it can set "wasVersionLight", which makes every
 * dateMaj-filtered pull ask for the full data set until SendLogsAsync removes the flag.
 */
using TelraDex.Common.Helpers;
using TelraDex.Core.Extensions;
using TelraDex.Core.Services.Synchronisation.Client;
using TelraDex.Core.Tools;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Model;
using TelraDex.Model.Requests;
using TelraDex.Resources;
using TelraDex.Service.Animal;
using TelraDex.Service.Cheptel;
using TelraDex.Service.IA;
using TelraDex.Service.Langage;
using TelraDex.Service.Media;
using TelraDex.Service.RefApplication;
using TelraDex.Service.RefErreurNotif;
using TelraDex.Service.RefRace;
using TelraDex.Service.Taureau;
using TelraDex.Service.TaureauCheptel;
using TelraDex.Service.Utilisateur;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.Extensions.Logging;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TelraDex.Core.Services.Synchronisation
{
    /// <summary>
    /// Subclasses supply the platform-specific Wi-Fi and endoscope members; all synchronisation
    /// logic lives here and uses none of them.
    /// </summary>
    public abstract class SynchronisationService
    {
        #region Variables

        private readonly IAnimalService animalService;
        private readonly ICheptelService cheptelService;
        private readonly IRefErreurNotifService refErreurNotifService;
        private readonly ILangageService langageService;
        protected readonly ContextService context;
        private readonly FileSystemService fileSystemService;
        private readonly IIAService iaService;
        protected readonly ILogger log;
        private readonly IMediaService mediaService;
        private readonly ITaureauService taureauService;
        private readonly ITaureauCheptelService taureauCheptelService;
        private readonly IUtilisateurService utilisateurService;
        private readonly IRefRaceService refRaceService;
        private readonly IRefApplicationService refApplicationService;
        private readonly EncryptService encryptService;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Every dependency is resolved from the MvvmCross container, so all these registrations
        /// must exist before a subclass is created.
        /// </summary>
        protected SynchronisationService()
        {
            mediaService = Mvx.IoCProvider.Resolve<IMediaService>();
            cheptelService = Mvx.IoCProvider.Resolve<ICheptelService>();
            utilisateurService = Mvx.IoCProvider.Resolve<IUtilisateurService>();
            animalService = Mvx.IoCProvider.Resolve<IAnimalService>();
            taureauService = Mvx.IoCProvider.Resolve<ITaureauService>();
            taureauCheptelService = Mvx.IoCProvider.Resolve<ITaureauCheptelService>();
            refRaceService = Mvx.IoCProvider.Resolve<IRefRaceService>();
            refApplicationService = Mvx.IoCProvider.Resolve<IRefApplicationService>();
            iaService = Mvx.IoCProvider.Resolve<IIAService>();
            refErreurNotifService = Mvx.IoCProvider.Resolve<IRefErreurNotifService>();
            langageService = Mvx.IoCProvider.Resolve<ILangageService>();

            fileSystemService = Mvx.IoCProvider.Resolve<FileSystemService>();
            context = Mvx.IoCProvider.Resolve<ContextService>();
            encryptService = Mvx.IoCProvider.Resolve<EncryptService>();
            // All entries written by this class share the "SynchronisationService" logger
            // category.
            log = Mvx.IoCProvider.Resolve<ILoggerProvider>().CreateLogger("SynchronisationService");
        }

        #endregion Constructor

        #region Externals

        /// <summary>
        /// None of these abstract members is called inside this class; they are exposed to callers
        /// only.
        /// </summary>
        public abstract void ConnectTo(string ssid);

        public abstract void ConnectWifi();

        public abstract void DisconnectWifi();

        public abstract List<string> GetWifiSsidList();

        public abstract bool IsWifiConnected(string ssid);

        public abstract string IsAnyWifiConnected();

        public abstract bool IsEndoscopeConnected();

        #endregion Externals

        #region Methods

        /// <summary>
        /// Clears the local herd data by deleting all animals first, then all bulls; nothing is
        /// sent to the server.
        /// </summary>
        public async Task DeleteEffectif()
        {
            await animalService.DeleteAllAsync();
            await taureauService.DeleteAllAsync();
        }

        /// <summary>
        /// Test si le serveur répond
        /// </summary>
        public async Task<bool> IsOnline(WebServiceClient wsClient = null)
        {
            // A client passed in by the caller is reused, so one client can serve a whole run of
            // calls; otherwise a new one targets the configured URL.
            WebServiceClient client = wsClient ?? new WebServiceClient(context.Configuration.Synchronisation.Url);
            try
            {
                // The response content is ignored. Only whether the call completes without
                // throwing matters, so any failure, whatever its cause, yields false.
                await client.GetAsync("/ping", null, false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task sendTaureauxFavsAsync(List<TaureauCheptelDto> taureauxFromServer, WebServiceClient wsClient = null)
        {
            WebServiceClient client = wsClient ?? new WebServiceClient(context.Configuration.Synchronisation.Url);
            // Compares the favourites received from the server with all local herds to build the
            // list to upload; a null herd list is replaced by an empty one so the comparison still
            // runs.
            List<TaureauCheptel> completedFavList = await taureauCheptelService.GetTaureauxToSend(taureauxFromServer, await cheptelService.GetAllAsync() ?? new List<CheptelDto>());
            // No request is made when there is nothing to send.
            if (completedFavList.Count > 0)
            {
                await client.PostAsync("/taureaux/envoiTaureauxFavs", completedFavList, true);
            }
        }

        public async Task<List<TaureauCheptelDto>> SynchroniseTaureauxFavorisAsync(DateTime? dateMaj, Action<long?, long, double?> downloadProgress, Action<int, int> count)
        {
            Dictionary<string, string> parameters = null;
            // A non-null dateMaj is sent as a round-trip ("O") timestamp so that only later
            // changes come back. When dateMaj is null, or the account has just moved off the light
            // version, parameters stays null and the server sends everything.
            if (dateMaj != null && !Preferences.Get("wasVersionLight", false))
            {
                parameters = new Dictionary<string, string> { { "dateMaj", dateMaj.Value.ToString("O") } };
            }
            string path;
            using (var client = new HttpClientDownloadWithProgress(context.Configuration.Synchronisation.Url + "/taureaux/taureauxFav", parameters))
            {
                // Progress events are forwarded unchanged, so downloadProgress must not be null or
                // the first event throws.
                client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) => downloadProgress.Invoke(totalFileSize, totalBytesDownloaded, progressPercentage);
                // ConfigureAwait(false) means the import below, and any count callbacks it raises,
                // may run off the calling thread.
                path = await client.StartDownload(true).ConfigureAwait(false);
            }
            // The imported favourites are returned; their type matches what sendTaureauxFavsAsync
            // expects as the server list.
            return await taureauCheptelService.ImportSqlCsv(path, count);
        }

        public async Task SendIAsAsync(WebServiceClient wsClient = null)
        {
            WebServiceClient client = wsClient ?? new WebServiceClient(context.Configuration.Synchronisation.Url);
            // Each pending insemination is marked "EN_Envoye" and saved before the upload. The
            // copy returned by SaveAsync is the one that is sent.
            List<IADto> iasNotT = await iaService.GetAllASynchroniserAsync(false, false);
            List<IADto> iasToSend = new List<IADto>();
            foreach (IADto ia in iasNotT)
            {
                ia.CodeEtat = "EN_Envoye";
                IADto updatedIA = await iaService.SaveAsync(ia);
                iasToSend.Add(updatedIA);
            }

            // The list is posted even when it is empty.
            try
            {
                await client.PostAsync("/notificationsIA", iasToSend, true);
            }
            catch
            {
                // Non reçues par le serveur : elles restent à renvoyer
                foreach (IADto ia in iasToSend)
                {
                    // If the post fails, every record already marked as sent is switched to
                    // "EN_Renvoyer" and saved. The exception is then rethrown, so the caller still
                    // sees the failure.
                    ia.CodeEtat = "EN_Renvoyer";
                    await iaService.SaveAsync(ia);
                }
                throw;
            }
        }

        public async Task SendTaureaux(WebServiceClient wsClient = null)
        {
            WebServiceClient client = wsClient ?? new WebServiceClient(context.Configuration.Synchronisation.Url);
            // Only locally created bulls are posted, and only when at least one exists.
            List<TaureauDto> tauxToSend = await taureauService.GetAllTaureauxLocaux();
            if (tauxToSend.Count > 0)
            {
                await client.PostAsync("/taureaux/envoiTaureauxLocaux", tauxToSend, true);
            }
        }

        /// <summary>
        /// Envoi des logs
        /// </summary>
        public async Task SendLogsAsync()
        {
            // A single local-time stamp is shared by all uploads in this run; sendFile prefixes
            // each name with it, giving a name in the form "yyyy-MM-dd_HHmmss - DeviceInfo.txt".
            string now = DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            string url = context.Configuration.Synchronisation.Url + "/logs";

            DeviceInfoModel deviceInfo = new DeviceInfoModel
            {
                Name = DeviceInfo.Name,
                Model = DeviceInfo.Model,
                Manufacturer = DeviceInfo.Manufacturer,
                Version = DeviceInfo.Version.ToString(),
                Platform = DeviceInfo.Platform.ToString(),
                Idiom = DeviceInfo.Idiom.ToString(),
                DeviceType = DeviceInfo.DeviceType.ToString(),
                VersionApp = AppInfo.Version.ToString()
            };
            // The device description is the model's ToString text, encoded as UTF-8 and uploaded
            // as if it were a file. A failure is logged and does not stop the log upload.
            byte[] bytes = Encoding.UTF8.GetBytes(deviceInfo.ToString());
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                try
                {
                    await sendFile(stream, "DeviceInfo.txt", now, url);
                }
                catch (Exception e)
                {
                    log.LogError(e, "Envoi fichier infos [DeviceInfo.txt]");
                }
            }

            // Every file in the log folder is uploaded in turn. A file stays on disk unless the
            // server answers with a success status.
            string[] files = Directory.GetFiles(fileSystemService.DossierLogs);
            foreach (string file in files)
            {
                string filename = Path.GetFileName(file);
                bool isOk;
                // FileShare.ReadWrite lets the file be opened while another writer still holds it
                // open for writing.
                using (System.IO.Stream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        // sendFile returns false on a non-success status and throws on transport
                        // errors. Both cases leave isOk false, so the file is kept for the next
                        // run.
                        isOk = await sendFile(fileStream, filename, now, url);
                    }
                    catch (Exception e)
                    {
                        log.LogError(e, "Envoi fichier de log [" + filename + "]");
                        isOk = false;
                    }
                }

                if (isOk)
                {
                    try
                    {
                        // Delete failures are only logged, so one locked file does not stop the
                        // remaining uploads.
                        LogHelper.Delete(file);
                    }
                    catch (Exception e)
                    {
                        log.LogError(e, "Suppression fichier de log [" + filename + "]");
                    }
                }
            }
            // Ends the full-download mode set by SynchroniseUtilisateurAsync. If an exception
            // escapes earlier, such as from Directory.GetFiles, the flag stays set.
            Preferences.Remove("wasVersionLight");
        }

        /// <summary>
        /// Méthode qui va envoyer les medias en attente d'envoi
        /// </summary>
        /// <param name="includeMedias"></param>
        /// <param name="count"></param>
        /// <param name="fileProgress"></param>
        /// <returns>string message</returns>
        public async Task<string> SendMediaAsync(bool includeMedias, Action<int, int> count, Action<string, long, long> fileProgress)
        {
            string message = "";

            // When includeMedias is false, the service decides which pending records are still
            // returned. The flag is simply passed through.
            List<MediaDto> mediasAEnvoyer = await mediaService.GetMediasAEnvoyerAsync(includeMedias);
            if (mediasAEnvoyer?.Count > 0)
            {
                // Local paths are looked up by file name. Only the files that this call returns
                // are uploaded.
                List<FileInfo> fichiersAEnvoyer = fileSystemService.GetMediasFullPathAEnvoyer(mediasAEnvoyer.Select(o => o.NomFichier).ToList());
                if (fichiersAEnvoyer?.Count > 0)
                {
                    // Each file is paired with the first pending media whose NomFichier equals the
                    // file name; Media is null when none matches.
                    List<CustomFileInfo> filesToSend = fichiersAEnvoyer.Select(o => new CustomFileInfo(o, mediasAEnvoyer.FirstOrDefault(m => m.NomFichier == o.Name))).ToList();
                    int nbFichiers = filesToSend.Count;
                    int index = 0;
                    foreach (CustomFileInfo media in filesToSend)
                    {
                        try
                        {
                            // count reports progress before and after each upload. With 3 files
                            // and the second failing, the calls are (0,3), (1,3), (1,3), (1,3),
                            // (2,3): a failed file does not advance the index.
                            count.Invoke(index, nbFichiers);
                            // A refused upload is turned into an exception so that refusals and
                            // network errors both reach the outer catch. That adds a message line
                            // and skips SetEnvoyeAsync, which leaves the media pending.
                            if (!await sendFile(media, context.Configuration.Synchronisation.Url + "/medias", (sent, total) =>
                            {
                                fileProgress.Invoke(media.Name, sent, total);
                            }))
                                throw new HttpRequestException("Envoi refusé par le serveur : " + media.Name);
                            count.Invoke(++index, nbFichiers);

                            // Kept separate from the send so that a file already accepted by the
                            // server is reported as a status-update error, not a send error.
                            try
                            {
                                await mediaService.SetEnvoyeAsync(media.Media.Id);
                            }
                            catch (Exception e)
                            {
                                message += "Erreur modificiation status " + media.Name + Environment.NewLine;
                                log.LogError(e, "SendMediaAsync() - mediaService.SetEnvoyeAsync");
                            }
                        }
                        catch (Exception e)
                        {
                            message += "Erreur envoi fichier " + media.Name + Environment.NewLine;
                            log.LogError(e, "SendMediaAsync() - sendFile");
                        }
                    }
                }
            }

            // Media deleted locally by the current login are removed on the server one id at a
            // time with DELETE /medias/{id}. A failure on one id does not stop the others.
            List<string> deleted = await mediaService.GetAllIdDeletedAsync(ContextService.Login);
            if (deleted != null)
            {
                using (HttpClient httpClient = new HttpClient(new HttpClientHandler()))
                {
                    // The encrypted-login header is added once and then applies to every request
                    // made with this client.
                    httpClient.DefaultRequestHeaders.AddEncryptedLogin();
                    foreach (string id in deleted)
                    {
                        try
                        {
                            HttpResponseMessage response = await httpClient.DeleteAsync(context.Configuration.Synchronisation.Url + "/medias/" + id);
                            if (!response.IsSuccessStatusCode)
                            {
                                string error = await response.Content.ReadAsStringAsync();
                                if (error != null)
                                {
                                    // A non-success body is treated as a resource key.
                                    // ResourceManager.GetString returns null for unknown keys, so
                                    // for example a body "X" with no matching resource is appended
                                    // as raw "X".
                                    string messageTraduit = AppResources.ResourceManager.GetString(error);
                                    message += (string.IsNullOrEmpty(messageTraduit) ? error : messageTraduit) + Environment.NewLine;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            message += "Erreur envoi suppression : " + id + Environment.NewLine;
                            log.LogError(e, "SendMediaAsync() - httpClient.DeleteAsync");
                        }
                    }
                }
            }

            // Notes edited locally are pushed as JSON Patch documents. Ids with no local media are
            // skipped without a message.
            List<string> modified = await mediaService.GetAllIdModifiedAsync(ContextService.Login);
            if (modified != null)
            {

                using (HttpClient httpClient = new HttpClient(new HttpClientHandler()))
                {
                    httpClient.DefaultRequestHeaders.AddEncryptedLogin();
                    foreach (string id in modified)
                    {
                        MediaDto media = await mediaService.GetByIdAsync(id);
                        if (media != null)
                        {
                            try
                            {
                                // The patch holds a single replace operation on Note, so no other
                                // field changes on the server, and it is sent with the JSON Patch
                                // media type.
                                StringContent content = new StringContent(
                                    JsonConvert.SerializeObject(
                                        new JsonPatchDocument<MediaDto>()
                                            .Replace(o => o.Note, media.Note)
                                    ),
                                    Encoding.UTF8,
                                    "application/json-patch+json"
                                );
                                HttpResponseMessage response = await httpClient.PatchAsync(context.Configuration.Synchronisation.Url + "/medias/" + id, content);
                                if (!response.IsSuccessStatusCode)
                                {
                                    string error = await response.Content.ReadAsStringAsync();
                                    if (error != null)
                                    {
                                        string messageTraduit = AppResources.ResourceManager.GetString(error);
                                        message += (string.IsNullOrEmpty(messageTraduit) ? error : messageTraduit) + Environment.NewLine;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                message += "Erreur envoi suppression : " + id + Environment.NewLine;
                                log.LogError(e, "SendMediaAsync() - httpClient.PatchAsync");
                            }
                        }
                    }
                }
            }

            // Per-item failures are collected here instead of thrown; an empty string means none
            // was recorded. Exceptions from the initial local lookups still propagate.
            return message;
        }

        public async Task SynchroniseCheptelsAsync(DateTime? dateMaj, WebServiceClient wsClient = null)
        {
            WebServiceClient client = wsClient ?? new WebServiceClient(context.Configuration.Synchronisation.Url);
            Dictionary<string, string> parameters = null;
            if (dateMaj != null && !Preferences.Get("wasVersionLight", false))
            {
                parameters = new Dictionary<string, string> { { "dateMaj", dateMaj.Value.ToString("O") } };
            }
            List<CheptelDto> cheptels = await client.GetAsync<List<CheptelDto>>("/cheptels", parameters, true);
            // Herds are stored against ContextService.Login, so SynchroniseUtilisateurAsync must
            // have set the login first.
            await cheptelService.SaveRangeWithUtilisateurAsync(cheptels, ContextService.Login);
        }

        /// <summary>
        /// Same download-then-import flow as the favourites, into the bull table; nothing is
        /// returned.
        /// </summary>
        public async Task SynchroniseTaureauxAsync(DateTime? dateMaj, Action<long?, long, double?> downloadProgress, Action<int, int> count)
        {
            Dictionary<string, string> parameters = null;
            if (dateMaj != null && !Preferences.Get("wasVersionLight", false))
            {
                parameters = new Dictionary<string, string> { { "dateMaj", dateMaj.Value.ToString("O") } };
            }
            string path;
            using (var client = new HttpClientDownloadWithProgress(context.Configuration.Synchronisation.Url + "/taureaux", parameters))
            {
                client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) => downloadProgress.Invoke(totalFileSize, totalBytesDownloaded, progressPercentage);
                path = await client.StartDownload(true).ConfigureAwait(false);
            }
            await taureauService.ImportSqlCsv(path, count);
        }

        /// <summary>
        /// Same download-then-import flow, into the race reference data.
        /// </summary>
        public async Task SynchroniseRacesAsync(DateTime? dateMaj, Action<long?, long, double?> downloadProgress, Action<int, int> count)
        {
            Dictionary<string, string> parameters = null;
            if (dateMaj != null && !Preferences.Get("wasVersionLight", false))
            {
                parameters = new Dictionary<string, string> { { "dateMaj", dateMaj.Value.ToString("O") } };
            }
            string path;
            using (var client = new HttpClientDownloadWithProgress(context.Configuration.Synchronisation.Url + "/races", parameters))
            {
                client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) => downloadProgress.Invoke(totalFileSize, totalBytesDownloaded, progressPercentage);
                path = await client.StartDownload(true).ConfigureAwait(false);
            }
            await refRaceService.ImportSqlCsv(path, count);
        }


        /// <summary>
        /// Synchronise les paramètres de l'application
        /// </summary>
        public async Task SynchroniseParametresApplicationAsync(DateTime? dateMaj, Action<long?, long, double?> downloadProgress)
        {
            Dictionary<string, string> parameters = null;
            if (dateMaj != null && !Preferences.Get("wasVersionLight", false))
            {
                parameters = new Dictionary<string, string> { { "dateMaj", dateMaj.Value.ToString("O") } };
            }
            string path;
            using (var client = new HttpClientDownloadWithProgress(context.Configuration.Synchronisation.Url + "/Application", parameters))
            {
                client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) => downloadProgress.Invoke(totalFileSize, totalBytesDownloaded, progressPercentage);
                path = await client.StartDownload(true).ConfigureAwait(false);
            }
            // Each imported Code/Valeur pair is written straight into Preferences, replacing any
            // existing value under that key.
            foreach (RefApplication refApplication in refApplicationService.ImportCsvIntoPreferences(path))
            {
                Preferences.Set(refApplication.Code, refApplication.Valeur);
            }
        }

        public async Task SendInfosEdel(WebServiceClient wsClient = null)
        {
            WebServiceClient client = wsClient ?? new WebServiceClient(context.Configuration.Synchronisation.Url);
            // The stored password is encrypted by encryptService before it is sent and stays null
            // if nothing is stored. The login is sent as stored.
            string pwd = await SecureStorage.GetAsync("IAExterne_pwd");
            var modifUserEdelRequest = new ModifUserEdelRequest()
            {
                Datemaj = Preferences.Get("maj_auth_recuperer_IA_externes", new DateTime(1950, 1, 1)),
                LoginEdel = await SecureStorage.GetAsync("IAExterne_login"),
                PasswordEdel = pwd != null ? encryptService.cryptageChaine(pwd) : null
            };
            await client.PostAsync("/utilisateurs/editInfosEdel", modifUserEdelRequest, true);
        }

        public async Task SynchroniseUtilisateurAsync(WebServiceClient wsClient = null)
        {
            WebServiceClient client = wsClient ?? new WebServiceClient(context.Configuration.Synchronisation.Url);
            // A null user is treated as failed authentication and raises the localized resource
            // message.
            UtilisateurDto user = await client.GetAsync<UtilisateurDto>("/utilisateurs/me", null,true);
            if (user == null)
            {
                throw new Exception(AppResources.LoginMdPIncorrect);
            }
            // Login is static on ContextService and is also saved to Preferences. Later herd and
            // media calls read it.
            ContextService.Login = user.Login;
            ContextService.isVersionLight = user.isVersionLight;
            Preferences.Set("login", ContextService.Login);
            // A move from the light to the full version is detected against the stored value. For
            // example, stored true and server false sets "wasVersionLight", so the next dateMaj
            // pulls fetch everything.
            if (Preferences.Get("isVersionLight", false) && !ContextService.isVersionLight)
            {
                Preferences.Set("wasVersionLight", true);
            }
            Preferences.Set("isVersionLight", ContextService.isVersionLight);

            // A selected animal is dropped whenever the account is on the light version.
            if (ContextService.isVersionLight && context.AnimalSelected != null)
            {
                context.AnimalSelected = null;
            }

            // External credentials are only refreshed when the server's DateMaj is newer than the
            // last recorded one. If either value is empty, the authorisation flag is cleared but
            // earlier SecureStorage entries are not removed.
            if (Preferences.Get("maj_auth_recuperer_IA_externes", new DateTime(1950, 1, 1)) < user.DateMaj)
            {

                if (!string.IsNullOrEmpty(user.LoginEdel) && !string.IsNullOrEmpty(user.MdpEdel))
                {
                    await SecureStorage.SetAsync("IAExterne_login", user.LoginEdel);
                    await SecureStorage.SetAsync("IAExterne_pwd", user.MdpEdel);
                    Preferences.Set("auth_recuperer_IA_externes", true);
                }
                else
                {
                    Preferences.Set("auth_recuperer_IA_externes", false);
                }
                Preferences.Set("maj_auth_recuperer_IA_externes", user.DateMaj);
            }
            // The credentials are cleared before the local save, so they are kept only in
            // SecureStorage and not in the stored user record.
            user.LoginEdel = null;
            user.MdpEdel = null;

            await utilisateurService.SaveAsync(user);
        }

        public async Task SynchroniseVachesAsync(DateTime? dateMaj, WebServiceClient wsClient = null)
        {
            WebServiceClient client = wsClient ?? new WebServiceClient(context.Configuration.Synchronisation.Url);
            Dictionary<string, string> parameters = null;
            if (dateMaj != null && !Preferences.Get("wasVersionLight", false))
            {
                parameters = new Dictionary<string, string> { { "dateMaj", dateMaj.Value.ToString("O") } };
            }

            List<AnimalDto> animaux = await client.GetAsync<List<AnimalDto>>("/vaches", parameters, true);
            // Cows returned by the server are saved as a batch into the local animal store.
            await animalService.SaveRangeAsync(animaux);
        }

        public async Task SynchroniseSuppressionMediasAsync(DateTime? dateMaj, WebServiceClient wsClient = null)
        {
            WebServiceClient client = wsClient ?? new WebServiceClient(context.Configuration.Synchronisation.Url);
            Dictionary<string, string> parameters = null;
            if (dateMaj != null && !Preferences.Get("wasVersionLight", false))
            {
                parameters = new Dictionary<string, string> { { "dateMaj", dateMaj.Value.ToString("O") } };
            }

            // The server returns ids of media deleted since dateMaj. Only ids known locally are
            // acted on: the file is removed from disk first, then the record.
            var medias = await client.GetAsync<List<string>>("/medias/suppression", parameters, true);
            if(medias != null)
            {
                foreach(string id in medias)
                {
                    MediaDto media = await mediaService.GetByIdAsync(id);
                    if(media != null)
                    {
                        fileSystemService.DeleteMedia(media);
                        await mediaService.DeleteAsync(id, false, false);
                    }
                }
            }
        }

        public async Task SynchroniseValidationIAAsync(DateTime? dateMaj, WebServiceClient wsClient = null)
        {
            WebServiceClient client = wsClient ?? new WebServiceClient(context.Configuration.Synchronisation.Url);
            Dictionary<string, string> parameters = null;
            if (dateMaj != null && !Preferences.Get("wasVersionLight", false))
            {
                parameters = new Dictionary<string, string> { { "dateMaj", dateMaj.Value.ToString("O") } };
            }
            var ias = await client.GetAsync<List<IADto>>("/notificationsIA", parameters, true);
            List<LangageDto> langages = await langageService.GetAllAsync();

            // Server-side error definitions are registered before the inseminations are saved.
            // Each label is stored under the code of its language, and labels whose language is
            // not known locally are skipped.
            foreach (var erreur in ias.Select(o => o.Erreur).Where(o => o != null).ToList())
            {
                foreach (RefLibelleErreurNotifDto libelle in erreur.RefLibelleErreurNotifs)
                {
                    LangageDto langage = langages?.FirstOrDefault(o => o.Id == libelle.LangageId);
                    if (langage != null)
                    {
                        await refErreurNotifService.AddAsync(erreur.PaysId, erreur.Code, libelle.Libelle, langage.Code);
                    }
                }
            }

            // Each returned insemination is saved, replacing the local copy with the server's
            // validation state.
            foreach (IADto ia in ias)
            {
                await iaService.SaveAsync(ia);
            }
        }
        #endregion Methods

        #region OutilsMethods
        /// <summary>
        /// Uploads the stream as the single "file" part of a multipart form, with the shared
        /// timestamp in its name. Returns whether the status was a success; transport errors throw
        /// to the caller.
        /// </summary>
        private async Task<bool> sendFile(Stream stream, string filename, string now, string url)
        {
            HttpContent fileStreamContent = new StreamContent(stream);
            fileStreamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "file",
                FileName = now + " - " + filename
            };
            fileStreamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            using (HttpClient client = new HttpClient(new HttpClientHandler()))
            {
                client.DefaultRequestHeaders.AddEncryptedLogin();
                using (MultipartFormDataContent formData = new MultipartFormDataContent())
                {
                    formData.Add(fileStreamContent);
                    HttpResponseMessage httpResponseMessage = await client.PostAsync(url, formData);
                    return httpResponseMessage.IsSuccessStatusCode;
                }
            }
        }

        /// <summary>
        /// Uploads one media file with its metadata and reports progress. Returns the response's
        /// success flag; transport errors throw.
        /// </summary>
        private async Task<bool> sendFile(CustomFileInfo fileInfo, string url, Action<long, long> progress)
        {
            using (var httpClient = new HttpClient(new HttpClientHandler()))
            {
                // With no timeout, a large upload is not cut off by HttpClient's default timeout,
                // but it can also wait indefinitely.
                httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;

                var formData = new MultipartFormDataContent();
                
                httpClient.DefaultRequestHeaders.AddEncryptedLogin();

                if (fileInfo.Media != null)
                {
                    // The metadata part is named "json" and serialized in camelCase. It is added
                    // only when a matching media was found, and DateMedia falls back to the
                    // current time.
                    StringContent stringContent = new StringContent(JsonConvert.SerializeObject(new
                    {
                        id = fileInfo.Media.Id,
                        name = fileInfo.Media.NomFichier,
                        cheptelId = fileInfo.Media.CheptelId,
                        codePaysAnimal = fileInfo.Media.CodePaysAnimal,
                        numeroOfficielAnimal = fileInfo.Media.NumeroOfficielAnimal,
                        note = fileInfo.Media.Note,
                        dateMedia = fileInfo.Media.DateMedia ?? DateTime.Now,
                    }, new JsonSerializerSettings
                    {
                        ContractResolver = new CamelCasePropertyNamesContractResolver()
                    }), Encoding.UTF8, "application/json");
                    formData.Add(stringContent, "json");
                }

                // The whole file is read into memory before the request is built.
                var fileContent = new ByteArrayContent(File.ReadAllBytes(fileInfo.FullName));
                formData.Add(fileContent, "file", fileInfo.Name);

                // Wraps the form so that each chunk written (4096-byte buffer) reports bytes sent
                // and total to the console and to the caller's callback.
                var progressContent = new ProgressableStreamContent(
                    formData,
                    4096,
                    (sent, total) =>
                    {
                        Console.WriteLine("Uploading {0}/{1}", sent, total);
                        progress.Invoke(sent, total);
                    });

                HttpResponseMessage response = await httpClient.PostAsync(url, progressContent);
                return response.IsSuccessStatusCode;
            }
        }
        #endregion OutilsMethods

        /// <summary>
        /// Holds a file's full path and name together with its matched media record, which may be
        /// null.
        /// </summary>
        private sealed class CustomFileInfo
        {
            public string FullName { get; }
            public MediaDto Media { get; }
            public string Name { get; }

            public CustomFileInfo(FileInfo fileInfo, MediaDto media)
            {
                FullName = fileInfo.FullName;
                Name = fileInfo.Name;
                Media = media;
            }
        }
    }
}
