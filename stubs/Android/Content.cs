// Stand-in for Android (Mono.Android; the .NET Android workload can't be had here): contexts, intents, resources, OS basics.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Internet = "android.permission.INTERNET";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    // The framework's R class (the app's own one is generated in the app's namespace).
    public sealed class Resource
    {
        public static class Attribute
        {
            public const int ColorPrimary = 16843827;
        }

        public static class Id
        {
            public const int Content = 16908290;
        }
    }
}

namespace Android.Content
{
    // Data files live under the device's data folder: $ANDROID_DATA (read at each access), else
    // <AppContext.BaseDirectory>/data, the folder the Xamarin.Essentials stand-in keeps preferences in.
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string WifiService = "wifi";

        private Resources.Theme _theme;

        public virtual Context ApplicationContext => Application.Context;
        public virtual string PackageName => ResourceTable.PackageName;
        public PackageManager PackageManager => new PackageManager();
        private Resources _resources;
        public virtual Resources Resources => _resources ??= new Resources();
        public virtual Resources.Theme Theme => _theme ??= new Resources.Theme();

        public Java.IO.File FilesDir
        {
            get
            {
                var path = System.IO.Path.Combine(Application.DataDirectory, "files");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            ConnectivityService => new ConnectivityManager(),
            LocationService => new LocationManager(),
            NotificationService => new NotificationManager(),
            WifiService => new WifiManager(),
            _ => null
        };

        public virtual void StartActivity(Intent intent) => Instrumentation.StartActivity(intent);

        public ComponentName StartService(Intent service) => Instrumentation.StartService(service);

        /// <summary>
        /// Starts the service just as StartService does, with no need for it to call
        /// StartForeground afterwards; Android stops an app whose foreground service does not call
        /// it soon after starting.
        /// </summary>
        public ComponentName StartForegroundService(Intent service) => Instrumentation.StartService(service);

        /// <summary>
        /// Every permission is reported as granted, so a permission request is never needed here;
        /// on Android, dangerous permissions such as the location ones are Denied until the user
        /// grants them.
        /// </summary>
        public Permission CheckSelfPermission(string permission) => Permission.Granted;

        // With no receiver, a filter for ACTION_BATTERY_CHANGED returns the sticky battery intent. NETWORK_STATE_CHANGED_ACTION
        // is sticky too: a receiver for it is handed the current network state at once, as if just broadcast.
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver == null) return filter.HasAction(Intent.ActionBatteryChanged) ? BatteryIntent() : null;
            Instrumentation.RegisterReceiver(receiver, filter);
            if (!filter.HasAction(WifiManager.NetworkStateChangedAction)) return null;
            var state = new Intent(WifiManager.NetworkStateChangedAction);
            Instrumentation.SendBroadcast(this, state, receiver);
            return state;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => Instrumentation.UnregisterReceiver(receiver);

        public void SendBroadcast(Intent intent) => Instrumentation.SendBroadcast(this, intent);

        private static Intent BatteryIntent()
            => new Intent(Intent.ActionBatteryChanged)
                .PutExtra(BatteryManager.ExtraLevel, AndroidDevice.BatteryLevel)
                .PutExtra(BatteryManager.ExtraScale, 100);
    }

    public class ContextWrapper : Context
    {
    }

    // The class an intent names.
    public sealed class ComponentName : Java.Lang.Object
    {
        internal ComponentName(Type cls) => Type = cls;

        internal Type Type { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraStream = "android.intent.extra.STREAM";

        private readonly Bundle _extras = new Bundle();

        public Intent(string action) => Action = action;

        public Intent(Context packageContext, Type type) => Component = new ComponentName(type);

        public Intent(Intent o)
        {
            Action = o.Action;
            Component = o.Component;
            Type = o.Type;
            _extras.PutAll(o._extras);
        }

        public string Action { get; set; }
        public ComponentName Component { get; set; }
        public string Type { get; set; }

        public Intent SetAction(string action) { Action = action; return this; }
        // Nothing here reads the flags.
        public Intent SetFlags(ActivityFlags flags) => this;
        public Intent AddFlags(ActivityFlags flags) => this;
        public Intent SetType(string type) { Type = type; return this; }

        public Intent PutExtra(string name, bool value) { _extras.Set(name, value); return this; }
        public Intent PutExtra(string name, int value) { _extras.Set(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { _extras.Set(name, value); return this; }

        public bool GetBooleanExtra(string name, bool defaultValue) => _extras.GetBoolean(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => _extras.GetInt(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => _extras.Get(name) as Java.Lang.Object;
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter() { }

        public IntentFilter(string action) => AddAction(action);

        public void AddAction(string action) => _actions.Add(action);

        public bool HasAction(string action) => _actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum PackageInfoFlags
    {
    }

    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager() { }

        // Only the app's own package is installed here.
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != ResourceTable.PackageName) throw new NameNotFoundException(packageName);
            return new PackageInfo(ResourceTable.VersionName);
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(string versionName) => VersionName = versionName;

        public string VersionName { get; }
    }
}

namespace Android.Content.Res
{
    // The locale the app gives its resources (Localize) is not kept: nothing here reads it.
    public class Configuration : Java.Lang.Object
    {
        public void SetLocale(Java.Util.Locale locale) { }
    }

    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics => DisplayMetrics.Current();

        public Configuration Configuration { get; } = new Configuration();

        /// <summary>
        /// Does nothing here, so neither the configuration nor its locale changes the strings
        /// GetString returns; on Android this applies the configuration to the resources.
        /// </summary>
        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics) { }

        // From Resources/values/*.xml of the app's output folder, by the name the app's Resource.String gives the id.
        public string GetString(int id)
        {
            var name = ResourceTable.GetName("String", id) ?? throw new NotFoundException($"String resource ID #0x{id:x}");
            return ResourceTable.GetString(name) ?? throw new NotFoundException($"No <string name=\"{name}\"> in Resources/values");
        }

        // The theme's colorPrimary (the id Theme.ResolveAttribute gives) as a ColorDrawable.
        public Drawable GetDrawable(int id)
            => id == ResourceTable.ColorPrimaryId ? new ColorDrawable(ResourceTable.PrimaryColor) : throw new NotFoundException($"Drawable resource ID #0x{id:x}");

        public sealed class Theme : Java.Lang.Object
        {
            internal Theme() { }

            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                // Only colorPrimary resolves, and resolveRefs is ignored; any other attribute
                // gives false, whereas Android resolves any attribute the theme defines.
                if (resid != Android.Resource.Attribute.ColorPrimary) return false;
                outValue.ResourceId = ResourceTable.ColorPrimaryId;
                return true;
            }
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.OS
{
    public interface IParcelable : IJavaObject
    {
    }

    public interface IBinder : IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutAll(Bundle bundle)
        {
            foreach (var pair in bundle._values) _values[pair.Key] = pair.Value;
        }

        public bool GetBoolean(string key, bool defaultValue) => Get(key) is bool b ? b : defaultValue;
        public int GetInt(string key, int defaultValue) => Get(key) is int i ? i : defaultValue;

        internal void Set(string key, object value) => _values[key] = value;
        internal object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;
    }

    public enum BuildVersionCodes
    {
        O = 26
    }

    public static class Build
    {
        public static class VERSION
        {
            // AndroidDevice.SdkInt (default 29, Android 10).
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidDevice.SdkInt;
        }
    }

    public class BatteryManager : Java.Lang.Object
    {
        public const string ExtraLevel = "level";
        public const string ExtraScale = "scale";
    }
}
