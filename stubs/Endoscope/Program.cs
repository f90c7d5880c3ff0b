// Stands in for the Wi-Fi endoscope (a device that can't be had here): an HTTP MJPEG stream of placeholder frames
// on the MJPEG port and, on the TCP port, the battery channel (one text line per measurement: percentage, -1 = charging).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace TelraDex.Endoscope
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int mjpegPort) || !int.TryParse(args[1], out int tcpPort))
            {
                Console.Error.WriteLine("usage: Endoscope MJPEG_PORT TCP_PORT [BATTERY_LEVEL (default 80, -1 = charging)]");
                return 1;
            }
            int level = args.Length > 2 ? int.Parse(args[2], CultureInfo.InvariantCulture) : 80;
            await EndoscopeStandIn.Start(mjpegPort, tcpPort, level).Running;
            return 0;
        }
    }

    // The device: Start listens on both ports; Dispose switches it off (listeners and open connections closed).
    public sealed class EndoscopeStandIn : IDisposable
    {
        private readonly byte[][] frames = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "frames"), "*.jpg").OrderBy(f => f).Select(File.ReadAllBytes).ToArray();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener mjpeg;
        private TcpListener battery;
        private int level;

        public Task Running { get; private set; }

        public static EndoscopeStandIn Start(int mjpegPort, int tcpPort, int level = 80)
        {
            var endoscope = new EndoscopeStandIn { level = level };
            endoscope.mjpeg = new TcpListener(IPAddress.Loopback, mjpegPort);
            endoscope.battery = new TcpListener(IPAddress.Loopback, tcpPort);
            endoscope.mjpeg.Start();
            endoscope.battery.Start();
            Console.WriteLine($"Endoscope stand-in: MJPEG on http://127.0.0.1:{mjpegPort}/ ({endoscope.frames.Length} frames), battery on 127.0.0.1:{tcpPort} (level {level})");
            endoscope.Running = Task.WhenAll(endoscope.Accept(endoscope.mjpeg, "MJPEG", endoscope.ServeMjpeg), endoscope.Accept(endoscope.battery, "battery", endoscope.ServeBattery));
            return endoscope;
        }

        public void Dispose()
        {
            mjpeg.Stop();
            battery.Stop();
            lock (clients)
                clients.ForEach(c => c.Dispose());
        }

        private async Task Accept(TcpListener listener, string name, Func<NetworkStream, Task> serve)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
                {
                    return;
                }
                lock (clients)
                    clients.Add(client);
                _ = Task.Run(async () =>
                {
                    string who = $"{name} client {client.Client.RemoteEndPoint}";
                    Console.WriteLine($"{who} connected");
                    try
                    {
                        using (client)
                            await serve(client.GetStream());
                    }
                    catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
                    {
                    }
                    Console.WriteLine($"{who} disconnected");
                });
            }
        }

        // The request (the app's GET) read: 200 and an endless multipart/x-mixed-replace stream, ~10 frames a second.
        private async Task ServeMjpeg(NetworkStream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
            {
            }
            await Write(stream, "HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\nCache-Control: no-cache\r\nConnection: close\r\n\r\n");
            for (int i = 0; ; i = (i + 1) % frames.Length)
            {
                await Write(stream, $"--frame\r\nContent-Type: image/jpeg\r\nContent-Length: {frames[i].Length}\r\n\r\n");
                await stream.WriteAsync(frames[i]);
                await Write(stream, "\r\n");
                await Task.Delay(100);
            }
        }

        // The level line at once, then every 5 s until the client leaves (a read that ends means it has).
        private async Task ServeBattery(NetworkStream stream)
        {
            var closed = Task.Run(async () =>
            {
                var buffer = new byte[256];
                while (await stream.ReadAsync(buffer) > 0)
                {
                }
            });
            do
                await Write(stream, level.ToString(CultureInfo.InvariantCulture) + "\n");
            while (await Task.WhenAny(closed, Task.Delay(5000)) != closed);
        }

        private static Task Write(Stream stream, string text) => stream.WriteAsync(Encoding.ASCII.GetBytes(text)).AsTask();
    }
}
