using System;
using System.Collections.Generic;
using System.Net.Http;
using TelraDex.Core.Extensions;
using TelraDex.Resources;
using Microsoft.AspNetCore.WebUtilities;
using MvvmCross;
using MvvmCross.Logging;
using Newtonsoft.Json;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace TelraDex.Core.Services.Synchronisation.Client
{
    /// <summary>
    /// Thin REST client bound to one base URL. Only string and Stream results are supported. Every
    /// failure reaches the caller as a plain Exception carrying a localised message; the original
    /// exception is only logged.
    /// </summary>
    public class WebServiceClient : IDisposable
    {
        #region Declarations

        /// <summary>
        /// Milliseconds, so the default is 30 s per request. It bounds each call through the
        /// cancellation token created in requestAsync.
        /// </summary>
        protected const int DefaultTimeout = 30000;
        private HttpClient httpClient;

        protected IMvxLog log;

        #endregion

        #region Setters / Getters

        /// <summary>Client HTTP</summary>
        private HttpClient client => ( this.httpClient ?? ( this.httpClient = new HttpClient( new HttpClientHandler() ) ) );

        /// <summary>URL de base</summary>
        public string BaseUrl { get; }

        /// <summary>Temps d'attente avant Timeout</summary>
        public int Timeout { get; set; } = DefaultTimeout;

        #endregion

        #region Constructeurs

        /// <summary>
        /// Création client API REST
        /// </summary>
        /// <param name="baseUrl">Adresse du service</param>
        public WebServiceClient( string baseUrl )
        {
            this.BaseUrl = ( !baseUrl.EndsWith( "/" ) ) ? baseUrl : baseUrl.TrimEnd( '/' );
            // Requires the MvvmCross IoC container to hold an IMvxLogProvider before any client is
            // built.
            this.log = Mvx.IoCProvider.Resolve<IMvxLogProvider>().GetLogFor<WebServiceClient>();
        }

        #endregion

        #region Methodes REST

        /// <summary>
        /// Désallocation de la mémoire
        /// </summary>
        public void Dispose()
        {
            // The HttpClient is disposed only if it was ever created.
            this.httpClient?.Dispose();
        }

        /// <summary>
        /// Méthode GET sur le service web
        /// </summary>
        /// <typeparam name="T">Type du retour déserialisé</typeparam>
        /// <param name="path">Chemin du service web</param>
        /// <param name="query">Parametre de l'url</param>
        /// <param name="auth">Utilisation du service authentifié</param>
        /// <returns>Retour du service avec le type Json déserialisé</returns>
        public async Task<T> GetAsync<T>( string path, Dictionary<string, string> query = null, bool auth = true )
        {
            string json = await GetAsync(path, query, auth: auth);
            // A null or empty body gives default(T) instead of a deserialisation error.
            return ( !string.IsNullOrEmpty( json ) ) ? JsonConvert.DeserializeObject<T>( json ) : default;
        }

        /// <summary>
        /// Méthode GET sur le service web
        /// </summary>
        /// <param name="path">Chemin du service web</param>
        /// <param name="query">Parametre de l'url</param>
        /// <param name="auth">Utilisation du service authentifié</param>
        /// <returns>Retour du service sous forme de chaine de caractère</returns>
        public async Task<string> GetAsync( string path, Dictionary<string, string> query = null, bool auth = true )
        {
            return await ( this.requestAsync<string>( "GET", path, null, query, auth ) );
        }

        /// <summary>
        /// Méthode GET sur le service web
        /// </summary>
        /// <param name="path">Chemin du service web</param>
        /// <param name="query">Parametre de l'url</param>
        /// <param name="auth">Utilisation du service authentifié</param>
        /// <returns>Retour du service sous forme de stream</returns>
        public async Task<Stream> GetStreamAsync( string path, Dictionary<string, string> query = null, bool auth = true )
        {
            return await ( this.requestAsync<Stream>( "GET", path, null, query, auth ) );
        }

        /// <summary>
        /// Méthode POST sur le service web
        /// </summary>
        /// <param name="path">Chemin du service web</param>
        /// <param name="request">Objet envoyé au serveur sérialisé en Json</param>
        /// <param name="auth">Utilisation du service authentifié</param>
        /// <returns>Retour du service sous forme de chaine de caractère</returns>
        public async Task<string> PostAsync( string path, object request, bool auth = true )
        {
            return await ( this.requestAsync<string>( "POST", path, request, null, auth: auth ) );
        }

        /// <summary>
        /// Méthode POST sur le service web
        /// </summary>
        /// <typeparam name="T">Type du retour déserialisé</typeparam>
        /// <param name="path">Chemin du service web</param>
        /// <param name="request">Objet envoyé au serveur sérialisé en Json</param>
        /// <param name="auth">Utilisation du service authentifié</param>
        /// <returns>Retour du service avec le type Json déserialisé</returns>
        public async Task<T> PostAsync<T>( string path, object request, bool auth = true )
        {
            string json = await PostAsync(path, request, auth);
            return ( !string.IsNullOrEmpty( json ) ) ? JsonConvert.DeserializeObject<T>( json ) : default;
        }

        /// <summary>
        /// Méthode HTTP sur le service web
        /// </summary>
        /// <typeparam name="T">Type du retour déserialisé</typeparam>
        /// <param name="verb">Méthode GET, POST, etc</param>
        /// <param name="path">Chemin du service web</param>
        /// <param name="request">Objet envoyé au serveur sérialisé en Json</param>
        /// <param name="query">Parametre de l'url</param>
        /// <param name="auth">Utilisation du service authentifié</param>
        /// <returns>Retour du service avec en Stream, Json ou string</returns>
        private async Task<T> requestAsync<T>(string verb, string path, object request, Dictionary<string, string> query, bool auth) where T : class
        {
            //--- Contrainte sur le type des retours
            if (typeof(T) != typeof(string) && typeof(T) != typeof(Stream)) throw new NotImplementedException();

            //--- Execution de l'appel au service
            Exception exception = null;
            string message = null;
            T response = default;

            // "ping" becomes "/ping". A null or blank path is left unchanged and only BaseUrl is
            // requested.
            if (!string.IsNullOrWhiteSpace(path) && !path.StartsWith("/"))
                path = "/" + path;

            try
            {
                if (auth)
                {
                    // Headers are reset only when auth is true. A call with auth false sends
                    // whatever default headers an earlier authenticated call left on the shared
                    // client.
                    client.DefaultRequestHeaders.Clear();
                    client.DefaultRequestHeaders.AddEncryptedLogin();
                }

                // The source cancels after Timeout ms. This surfaces as TaskCanceledException and
                // is reported as WS_Timeout.
                using var jeton = new System.Threading.CancellationTokenSource(Timeout);
                HttpResponseMessage result;

                //--- Méthode GET
                if (verb == "GET")
                    result = await client.GetAsync(query == null ? BaseUrl + path : QueryHelpers.AddQueryString(BaseUrl + path, query), jeton.Token);
                //--- Méthode POST
                else if (verb == "POST")
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                    // Any verb other than GET or POST throws inside the try and is caught by the
                    // general handler, so it is reported as WS_ConnexionImpossible.
                    result = await client.PostAsync(BaseUrl + path, httpContent, jeton.Token);
                }
                else throw new NotImplementedException();

                //--- Resultat json ou string
                if (typeof(T) == typeof(string))
                {
                    // The body is read before the status is checked, so a server error text can
                    // still become the message.
                    var content = await result.Content.ReadAsStringAsync();
                    response = content as T;

                    if (!result.IsSuccessStatusCode)
                    {
                        if (response != null)
                        {
                            // The error body is used as a resource key. When no translation
                            // exists, the raw body becomes the message.
                            string ErrorResponse = AppResources.ResourceManager.GetString(response.ToString());
                            message = string.IsNullOrEmpty(ErrorResponse) ? response.ToString() : ErrorResponse;
                        }
                        exception = new Exception(message);
                    }
                    // Safe to dispose here because the string has already been read out of the
                    // content.
                    result.Dispose();
                }
                //--- Resultat stream
                else
                {
                    var content = await result.Content.ReadAsStreamAsync();
                    response = content as T;

                    // On success the response is not disposed, because the returned stream belongs
                    // to its content. The caller owns that stream.
                    if (!result.IsSuccessStatusCode)
                    {
                        result.Dispose();
                        message = AppResources.WS_StreamErreur;
                        exception = new Exception(message);
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                exception = ex;
                message = AppResources.WS_Timeout;
            }
            catch(System.Net.WebException ex1)
            {
                exception = ex1;
                message = AppResources.WS_ServeurIndisponible;
            }
            catch (Exception ex2)
            {
                exception = ex2;
                message = AppResources.WS_ConnexionImpossible;
            }

            //--- Remontée d'une erreur
            if (exception != null)
            {
                this.log.Error(exception, message);
                // Status errors set above and caught exceptions both end here, so callers see a
                // single exception type with a user-facing message.
                throw new Exception(message);
            }

            return response;
        }

        #endregion
    }
}
