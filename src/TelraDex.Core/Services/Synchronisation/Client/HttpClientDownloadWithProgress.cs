/*
 * Downloads a text resource over HTTP and returns it as a string, reporting progress along the
 * way. StartDownload creates the client and sends the GET, awaiting only the headers.
 * DownloadFileFromHttpResponseMessage checks the status and reads the length header.
 * ProcessContentStream reads the body in blocks, and TriggerProgressChanged raises ProgressChanged
 * after every tenth block. Dispose releases the client created by the latest StartDownload.
 */
using Microsoft.AspNetCore.WebUtilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using TelraDex.Core.Extensions;

namespace TelraDex.Core.Services.Synchronisation.Client
{
    public class HttpClientDownloadWithProgress : IDisposable
    {
        #region Declarations

        private readonly string _downloadUrl;
        /// <summary>
        /// Optional query parameters appended to the URL; when null, the URL is used as given.
        /// </summary>
        private readonly Dictionary<string, string> _query;
        private HttpClient _httpClient;

        /// <summary>
        /// Total size and percentage are null when the response has no Content-Length.
        /// </summary>
        public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);
        
        #endregion

        #region Evenements

        /// <summary>
        /// Recupère le statut d'avancement du téléchargement du fichier
        /// </summary>
        public event ProgressChangedHandler ProgressChanged;

        #endregion
        
        #region Constructeurs

        /// <summary>
        /// Appel de l'adresse permettant le téléchargement du fichier
        /// </summary>
        /// <param name="downloadUrl">URL du fichier</param>
        public HttpClientDownloadWithProgress(string downloadUrl, Dictionary<string, string> query = null)
        {
            _downloadUrl = downloadUrl;
            _query = query;
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Désalouation de la mémoire
        /// </summary>
        public void Dispose()
        {
            _httpClient?.Dispose();
        }

        /// <summary>
        /// Démarrage du téléchargement du fichier
        /// </summary>
        /// <returns></returns>
        public async Task<string> StartDownload(bool auth)
        {
            // Each call creates a new client with a one-day timeout and stores it in the field
            // that Dispose releases.
            _httpClient = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromDays(1) };

            // With auth false, no Authorization header is sent.
            if (auth)
            {
                _httpClient.DefaultRequestHeaders.Clear();
                _httpClient.DefaultRequestHeaders.AddEncryptedLogin();
            }

            // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed
            // through ProcessContentStream instead of being buffered first.
            using (var response = await _httpClient.GetAsync(_query == null ? _downloadUrl : QueryHelpers.AddQueryString(_downloadUrl, _query), HttpCompletionOption.ResponseHeadersRead))
                return await DownloadFileFromHttpResponseMessage(response);
        }

        /// <summary>
        /// Téléchargement du fichier
        /// </summary>
        /// <param name="response">Statut de téléchargement du fichier</param>
        /// <returns></returns>
        private async Task<string> DownloadFileFromHttpResponseMessage(HttpResponseMessage response)
        {
            // A non-success status throws HttpRequestException before any of the body is read.
            response.EnsureSuccessStatusCode();

            var totalBytes = response.Content.Headers.ContentLength;

            using (var contentStream = await response.Content.ReadAsStreamAsync())
                return await ProcessContentStream(totalBytes, contentStream);
        }

        /// <summary>
        /// Décodage du contenu
        /// </summary>
        /// <param name="totalDownloadSize">Taille du téléchargement</param>
        /// <param name="contentStream">Contenu du téléchargement</param>
        /// <returns></returns>
        private async Task<string> ProcessContentStream(long? totalDownloadSize, Stream contentStream)
        {
            var totalBytesRead = 0L;
            var readCount = 0L;
            // The buffer holds characters, not bytes: up to 8192 characters per read.
            var buffer = new char[8192];
            var isMoreToRead = true;

            using (var textWriter = new StringWriter())
            {
                using (var reader = new StreamReader(contentStream))
                {

                    do
                    {
                        // ReadBlockAsync fills the buffer unless the end is reached, so only the
                        // last block is short and 0 means nothing is left.
                        var bytesRead = await reader.ReadBlockAsync(buffer, 0, buffer.Length);
                        if (bytesRead == 0)
                        {
                            isMoreToRead = false;
                            // In a do-while, continue jumps to the condition, which is now false,
                            // so the loop ends.
                            continue;
                        }

                        await textWriter.WriteAsync(buffer, 0, bytesRead);

                        // Bytes are counted by re-encoding the decoded characters with the
                        // reader's encoding, so the total can differ from what was received; a
                        // byte-order mark, for example, is not counted.
                        totalBytesRead += reader.CurrentEncoding.GetByteCount(buffer, 0, bytesRead);
                        readCount += 1;
                        // A 25-block body raises progress only after blocks 10 and 20, and no
                        // event follows the final block.
                        if (readCount % 10 == 0)
                            TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                    }
                    while (isMoreToRead);

                }

                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Mise à jours du téléchargement du fichier
        /// </summary>
        /// <param name="totalDownloadSize">Taille du fichier</param>
        /// <param name="totalBytesRead">Longueur lue</param>
        private void TriggerProgressChanged(long? totalDownloadSize, long totalBytesRead)
        {
            // With no subscriber, nothing is computed.
            if (ProgressChanged == null)
                return;

            double? progressPercentage = null;
            // Example: 40,960 bytes read of 81,920 gives 50, rounded to two decimals.
            if (totalDownloadSize.HasValue)
                progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100, 2);

            ProgressChanged(totalDownloadSize, totalBytesRead, progressPercentage);
        }

        #endregion
    }
}
