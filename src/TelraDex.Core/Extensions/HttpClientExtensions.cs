/*
 * Adds to HttpClient a PATCH helper and an authorization header built from the current login. All
 * four PatchAsync overloads end in the one taking a Uri and a token, which builds and sends the
 * request.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using TelraDex.Common.Helpers;
using TelraDex.Core.Services;

namespace TelraDex.Core.Extensions
{
    public static class HttpClientExtensions
    {
        public static void AddEncryptedLogin(this HttpRequestHeaders headers)
        {
            // Joins the login and the current UTC time, in round-trip 'O' format, with a semicolon
            // before encrypting with the context's public key, so the header differs on each call.
            var encryptedLogin = CryptographyHelper.Encrypt($"{ContextService.Login};{DateTime.UtcNow:O}", ContextService.PublicKey);
            // TryAddWithoutValidation lets the custom 'EncryptedLogin' scheme through without
            // header parsing.
            headers.TryAddWithoutValidation("Authorization", $"EncryptedLogin {encryptedLogin}");
        }

        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, string requestUri, HttpContent content)
        {
            return PatchAsync(client, createUri(requestUri), content);
        }
        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, Uri requestUri, HttpContent content)
        {
            return PatchAsync(client, requestUri, content, CancellationToken.None);
        }
        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, string requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            return PatchAsync(client, createUri(requestUri), content, cancellationToken);
        }

        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, Uri requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri)
            {
                Content = content
            };
            return client.SendAsync(request, cancellationToken);
        }

        private static Uri createUri(string uri)
        {
            // Null or empty gives a null Uri; RelativeOrAbsolute lets HttpClient resolve a
            // relative path against its BaseAddress.
            return string.IsNullOrEmpty(uri) ? null : new Uri(uri, UriKind.RelativeOrAbsolute);
        }
    }
}
