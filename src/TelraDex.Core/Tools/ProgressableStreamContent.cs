/*
 * Wraps another HttpContent and, while it is sent, copies it in bufferSize chunks, calling
 * progress after each write with the bytes sent so far and the total. Headers are copied from the
 * inner content at construction, and disposing this content also disposes the wrapped one.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace TelraDex.Core.Tools
{
    /// <summary>
    /// Contenu HTTP qui signale l'avancement de son envoi (octets envoyés, total).
    /// </summary>
    public class ProgressableStreamContent : HttpContent
    {
        private readonly HttpContent content;
        private readonly int bufferSize;
        private readonly Action<long, long> progress;

        public ProgressableStreamContent(HttpContent content, int bufferSize, Action<long, long> progress)
        {
            this.content = content;
            this.bufferSize = bufferSize;
            this.progress = progress;

            // Copied so headers set on the inner content, such as Content-Type and Content-Length,
            // go out with the request.
            foreach (var header in content.Headers)
            {
                Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            var buffer = new byte[bufferSize];
            // -1 when the inner content has no known length, and progress then receives -1 as
            // total; e.g. 10000 bytes with bufferSize 4096 reports 4096, 8192, then 10000.
            long total = content.Headers.ContentLength ?? -1;
            long sent = 0;

            using (var source = await content.ReadAsStreamAsync())
            {
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, read);
                    sent += read;
                    progress(sent, total);
                }
            }
        }

        protected override bool TryComputeLength(out long length)
        {
            length = content.Headers.ContentLength ?? -1;
            // False lets HttpClient send the body without a known length.
            return length >= 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                content.Dispose();
            base.Dispose(disposing);
        }
    }
}
