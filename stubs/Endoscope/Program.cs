// Stands in for the Wi-Fi endoscope (a device that can't be had here): an HTTP MJPEG stream of placeholder frames
// on the MJPEG port and, on the TCP port, the battery channel (one text line per measurement: percentage, -1 = charging).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

if (args.Length < 2 || !int.TryParse(args[0], out int mjpegPort) || !int.TryParse(args[1], out int tcpPort))
{
    Console.Error.WriteLine("usage: Endoscope MJPEG_PORT TCP_PORT [BATTERY_LEVEL (default 80, -1 = charging)]");
    return 1;
}
int level = args.Length > 2 ? int.Parse(args[2], CultureInfo.InvariantCulture) : 80;
byte[][] frames = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "frames"), "*.jpg").OrderBy(f => f).Select(File.ReadAllBytes).ToArray();

var mjpeg = new TcpListener(IPAddress.Loopback, mjpegPort);
var battery = new TcpListener(IPAddress.Loopback, tcpPort);
mjpeg.Start();
battery.Start();
Console.WriteLine($"Endoscope stand-in: MJPEG on http://127.0.0.1:{mjpegPort}/ ({frames.Length} frames), battery on 127.0.0.1:{tcpPort} (level {level})");
await Task.WhenAll(Accept(mjpeg, "MJPEG", ServeMjpeg), Accept(battery, "battery", ServeBattery));
return 0;

static async Task Accept(TcpListener listener, string name, Func<NetworkStream, Task> serve)
{
    while (true)
    {
        var client = await listener.AcceptTcpClientAsync();
        _ = Task.Run(async () =>
        {
            string who = $"{name} client {client.Client.RemoteEndPoint}";
            Console.WriteLine($"{who} connected");
            try
            {
                using (client)
                    await serve(client.GetStream());
            }
            catch (Exception e) when (e is IOException || e is SocketException)
            {
            }
            Console.WriteLine($"{who} disconnected");
        });
    }
}

// Any GET: 200 and an endless multipart/x-mixed-replace stream, ~10 frames a second.
async Task ServeMjpeg(NetworkStream stream)
{
    var reader = new StreamReader(stream, Encoding.ASCII);
    string request = await reader.ReadLineAsync();
    while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
    {
    }
    if (request == null || !request.StartsWith("GET "))
    {
        await Write(stream, "HTTP/1.0 405 Method Not Allowed\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
        return;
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
async Task ServeBattery(NetworkStream stream)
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

static Task Write(Stream stream, string text) => stream.WriteAsync(Encoding.ASCII.GetBytes(text)).AsTask();
