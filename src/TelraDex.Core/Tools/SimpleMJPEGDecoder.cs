/*
 * Reads an MJPEG HTTP stream without end, scanning its bytes for the JPEG start and end markers
 * and passing each complete image to action as a new array. It returns only by exception:
 * cancellation, an HTTP error, or an IOException when the server closes the stream. Bytes outside
 * a frame, such as multipart headers, are skipped, and an image longer than frameBufferSize is
 * dropped and scanning starts over at the next start marker.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TelraDex.Core.Tools
{
    /// <summary>
    /// Lecture d'un flux MJPEG HTTP : les images sont découpées sur les marqueurs JPEG de début (FF D8) et de fin (FF D9).
    /// </summary>
    public static class SimpleMJPEGDecoder
    {
        public static async Task StartAsync(Action<byte[]> action, string url, string login = null, string password = null, CancellationToken? token = null, int chunkMaxSize = 1024, int frameBufferSize = 1024 * 1024)
        {
            var cancellationToken = token ?? CancellationToken.None;

            // No timeout: the request stays open as long as the stream runs, and only the token or
            // a failure stops it.
            using (var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan })
            {
                if (login != null)
                {
                    // Basic authentication over login:password in ASCII, base64-encoded; a null
                    // password gives "login:".
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes($"{login}:{password}")));
                }

                using (var stream = await client.GetStreamAsync(url, cancellationToken).ConfigureAwait(false))
                {
                    var chunk = new byte[chunkMaxSize];
                    // One reusable frame buffer; each delivered image is a fresh copy sized to its
                    // frame, so the callback may keep it.
                    var frame = new byte[frameBufferSize];
                    int frameLength = 0;
                    bool inFrame = false;
                    // Carried across chunks, so a marker split between two reads is still found.
                    byte previous = 0;

                    while (true)
                    {
                        int read = await stream.ReadAsync(chunk, 0, chunk.Length, cancellationToken).ConfigureAwait(false);
                        if (read == 0)
                            throw new IOException("Flux MJPEG interrompu");

                        for (int i = 0; i < read; i++)
                        {
                            byte current = chunk[i];

                            if (!inFrame)
                            {
                                // The FF before D8 was never stored, so both marker bytes are
                                // written in by hand.
                                if (previous == 0xFF && current == 0xD8)
                                {
                                    inFrame = true;
                                    frame[0] = 0xFF;
                                    frame[1] = 0xD8;
                                    frameLength = 2;
                                }
                            }
                            else if (frameLength < frameBufferSize)
                            {
                                frame[frameLength++] = current;
                                // E.g. bytes FF D8 12 34 FF D9 give a six-byte image that contains
                                // both markers.
                                if (previous == 0xFF && current == 0xD9)
                                {
                                    var image = new byte[frameLength];
                                    Array.Copy(frame, image, frameLength);
                                    action(image);
                                    inFrame = false;
                                    current = 0;
                                }
                            }
                            else
                            {
                                // Image plus grande que le tampon : abandonnée
                                inFrame = false;
                            }

                            previous = current;
                        }
                    }
                }
            }
        }
    }
}
