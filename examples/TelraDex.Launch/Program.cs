// The host's part of starting TelraDex, as Android does it: the device's data folder, then the launcher activity.
using System;
using System.IO;
using Android.App;
using TelraDex.Droid;

var dossier = Path.GetFullPath(args.Length > 0 ? args[0] : "device");
Environment.SetEnvironmentVariable("ANDROID_DATA", dossier);
Console.WriteLine($"[device] data folder {dossier}");

Instrumentation.Launch(typeof(SplashScreen));
