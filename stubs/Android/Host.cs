// Stand-in for the Android system (the .NET Android workload can't be had here): the launcher host and the device state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.Content;
using Android.Content.Res;
using Android.Net;
using Android.Net.Wifi;

namespace Android.App
{
    // The "main thread" of the stand-in. Lifecycle work (activity starts and finishes, service starts, broadcasts,
    // presenter transactions) is queued and run in order by whichever thread pumps: a request made while another thread
    // pumps waits until the queue has run dry, as when it pumps itself. While pumping, the thread's
    // SynchronizationContext queues posted continuations the same way (one at a time, as on the main looper) and
    // catches what an async void method throws; such a crash is rethrown to the host by the pump (or by the next one,
    // if it happened on another thread meanwhile). Layout work runs once the current task is over, before the rest of
    // the queue, as Android's layout pass.
    public static class Instrumentation
    {
        private static readonly object Gate = new object();
        private static readonly Queue<Action> Pending = new Queue<Action>();
        private static readonly Queue<Action> Layouts = new Queue<Action>();
        private static volatile Thread _pumpThread;
        private static int _drained;
        private static readonly List<Activity> _activities = new List<Activity>();
        private static readonly List<Service> _services = new List<Service>();
        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new List<(BroadcastReceiver, IntentFilter)>();
        private static readonly List<PostedNotification> _notifications = new List<PostedNotification>();
        private static readonly List<string> _toasts = new List<string>();
        private static readonly List<Intent> _intents = new List<Intent>();
        private static readonly Queue<Exception> _pendingCrashes = new Queue<Exception>();

        // Raised by Reset (the presenter and the connectivity manager clear their state).
        internal static event Action Resetting;

        public sealed class PostedNotification
        {
            internal PostedNotification(int id, Notification notification)
            {
                Id = id;
                Notification = notification;
            }

            public int Id { get; }
            public Notification Notification { get; }
            public string Title => Notification.ContentTitle;
            public string Text => Notification.ContentText;
        }

        // Activities alive, bottom to top; Current is the top one.
        public static IReadOnlyList<Activity> Activities { get { lock (Gate) return _activities.ToList(); } }
        public static Activity Current { get { lock (Gate) return _activities.LastOrDefault(); } }
        public static IReadOnlyList<Service> Services { get { lock (Gate) return _services.ToList(); } }
        public static IReadOnlyList<BroadcastReceiver> Receivers { get { lock (Gate) return _receivers.Select(r => r.Receiver).ToList(); } }
        // Every Notify / StartForeground, in order (a progress update is one more entry).
        public static IReadOnlyList<PostedNotification> Notifications { get { lock (Gate) return _notifications.ToList(); } }
        public static IReadOnlyList<string> Toasts { get { lock (Gate) return _toasts.ToList(); } }
        // Intents that named no activity of the app (system settings panels, share sheets...).
        public static IReadOnlyList<Intent> StartedIntents { get { lock (Gate) return _intents.ToList(); } }
        public static bool IsInBackground { get; private set; }

        // Resets the host, then creates the activity and runs OnCreate(null), OnResume, and whatever that
        // queued (for a splash screen: the MvvmCross setup and the first navigation).
        public static void Launch(Type activityType)
        {
            if (activityType == null || !typeof(Activity).IsAssignableFrom(activityType))
                throw new ArgumentException($"{activityType} is not an Android.App.Activity", nameof(activityType));
            Reset();
            ResourceTable.SetAppAssembly(activityType.Assembly);
            var intent = new Intent(Application.Context, activityType).SetAction(Intent.ActionMain);
            Execute(() => StartActivityNow(intent, null));
        }

        // Forgets every activity, service, receiver, notification, toast and crash (no callbacks are run).
        public static void Reset()
        {
            lock (Gate)
            {
                Pending.Clear();
                Layouts.Clear();
                _activities.Clear();
                _services.Clear();
                _receivers.Clear();
                _notifications.Clear();
                _toasts.Clear();
                _intents.Clear();
                _pendingCrashes.Clear();
                IsInBackground = false;
            }
            Resetting?.Invoke();
        }

        // Home button: the current activity gets OnPause and OnStop.
        public static void MoveToBackground() => Execute(() =>
        {
            if (IsInBackground) return;
            IsInBackground = true;
            var current = Current;
            if (current == null) return;
            if (current.State == ActivityState.Resumed) current.PerformPause();
            if (current.State == ActivityState.Paused) current.PerformStop();
        });

        // Back button: the current activity's OnBackPressed.
        public static void PressBack() => Execute(() => Current?.OnBackPressed());

        // Back to the app: the current activity gets OnRestart, OnStart and OnResume.
        public static void MoveToForeground() => Execute(() =>
        {
            if (!IsInBackground) return;
            IsInBackground = false;
            Current?.BringToFront();
        });

        // Runs code as the main thread would (for a host driving views): inline when already on it, else queued
        // and waited for. Exceptions reach the caller.
        public static void RunOnMainThread(Action action) => Execute(action);

        internal static bool IsMainThread => _pumpThread == Thread.CurrentThread;

        // Queues work (layout work ahead of the rest); runs it (and everything queued meanwhile) now unless a pump is already running.
        internal static void Post(Action action, bool layout = false)
        {
            lock (Gate)
            {
                (layout ? Layouts : Pending).Enqueue(action);
                if (_pumpThread != null) return;
                _pumpThread = Thread.CurrentThread;
            }
            Pump();
        }

        internal static void Execute(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            int? drained = null;
            ExceptionDispatchInfo error = null;
            lock (Gate)
            {
                if (_pumpThread == null)
                {
                    Pending.Enqueue(action);
                    _pumpThread = Thread.CurrentThread;
                }
                else
                {
                    drained = _drained;
                    Pending.Enqueue(() =>
                    {
                        try { action(); }
                        catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    });
                }
            }
            if (drained == null)
            {
                Pump();
                return;
            }
            // As when it pumps itself, the caller goes on once the queue has run dry.
            lock (Gate)
                while (_drained == drained) Monitor.Wait(Gate);
            error?.Throw();
        }

        // Runs the queue dry; a failure does not stop it, the first one is rethrown at the end.
        private static void Pump()
        {
            var saved = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(MainThreadContext.Instance);
            var failures = new List<ExceptionDispatchInfo>();
            try
            {
                while (true)
                {
                    Action next;
                    lock (Gate)
                    {
                        while (_pendingCrashes.Count > 0) failures.Add(ExceptionDispatchInfo.Capture(_pendingCrashes.Dequeue()));
                        if (Pending.Count == 0 && Layouts.Count == 0)
                        {
                            _pumpThread = null;
                            _drained++;
                            Monitor.PulseAll(Gate);
                            break;
                        }
                        next = Layouts.Count > 0 ? Layouts.Dequeue() : Pending.Dequeue();
                    }
                    try { next(); }
                    catch (Exception e) { failures.Add(ExceptionDispatchInfo.Capture(e)); }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(saved);
            }
            if (failures.Count == 0) return;
            foreach (var later in failures.Skip(1))
                Console.Error.WriteLine($"[main] a further failure in the same run: {later.SourceException}");
            failures[0].Throw();
        }

        internal static void ReportCrash(Exception e)
        {
            Console.Error.WriteLine($"[crash] {e}");
            lock (Gate) _pendingCrashes.Enqueue(e);
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            internal static readonly MainThreadContext Instance = new MainThreadContext();

            public override void Post(SendOrPostCallback d, object state) => Instrumentation.Post(() =>
            {
                try { d(state); }
                catch (Exception e) { ReportCrash(e); }
            });
        }

        internal static object Create(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, nonPublic: true);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Throw(e.InnerException);
                throw;
            }
        }

        // ---- activities ----

        internal static void StartActivity(Intent intent)
        {
            if (intent == null) throw new ArgumentNullException(nameof(intent));
            var type = intent.Component?.Type;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                lock (Gate) _intents.Add(intent);
                Console.WriteLine($"[intent] {intent.Action}");
                return;
            }
            Post(() => StartActivityNow(intent, null));
        }

        // Android order: the previous activity pauses, the new one is created and resumed, then the
        // previous one stops (and is finished if it is marked NoHistory).
        internal static void StartActivityNow(Intent intent, Action<Activity> beforeCreate)
        {
            var previous = Current;
            var activity = (Activity)Create(intent.Component.Type);
            activity.Intent = intent;
            beforeCreate?.Invoke(activity);
            lock (Gate) _activities.Add(activity);
            if (previous?.State == ActivityState.Resumed) previous.PerformPause();
            try
            {
                activity.PerformCreate(null);
                if (!IsInBackground && !activity.IsFinishing && activity.State == ActivityState.Created) activity.PerformResume();
            }
            catch
            {
                lock (Gate) _activities.Remove(activity);
                throw;
            }
            if (previous != null && previous.State == ActivityState.Paused) previous.PerformStop();
            if (previous != null && previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) FinishNow(previous, false);
        }

        internal static void Finish(Activity activity) => Post(() => FinishNow(activity, true));

        internal static void FinishAffinity() => Post(() =>
        {
            foreach (var activity in Activities.Reverse()) FinishNow(activity, false);
        });

        private static void FinishNow(Activity activity, bool resumeNext)
        {
            bool wasCurrent;
            lock (Gate)
            {
                if (!_activities.Contains(activity)) return;
                wasCurrent = _activities.LastOrDefault() == activity;
            }
            if (activity.State == ActivityState.Resumed) activity.PerformPause();
            lock (Gate) _activities.Remove(activity);
            var next = Current;
            if (resumeNext && wasCurrent && next != null && !IsInBackground) next.BringToFront();
            if (activity.State == ActivityState.Paused) activity.PerformStop();
            activity.PerformDestroy();
        }

        // ---- services ----

        internal static ComponentName StartService(Intent intent)
        {
            var type = intent.Component?.Type;
            if (type == null || !typeof(Service).IsAssignableFrom(type))
                throw new ArgumentException("The intent names no Android.App.Service", nameof(intent));
            Post(() =>
            {
                Service service;
                lock (Gate) service = _services.FirstOrDefault(s => s.GetType() == type);
                if (service == null)
                {
                    service = (Service)Create(type);
                    lock (Gate) _services.Add(service);
                    service.OnCreate();
                }
                service.OnStartCommand(intent, 0, ++service.StartId);
            });
            return intent.Component;
        }

        // ---- receivers ----

        internal static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Gate) _receivers.Add((receiver, filter));
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Gate)
            {
                if (_receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new ArgumentException($"Receiver not registered: {receiver}");
            }
        }

        // To every receiver whose filter has the action, or to the one given only (a sticky intent on registering).
        internal static void SendBroadcast(Context context, Intent intent, BroadcastReceiver only = null)
        {
            List<BroadcastReceiver> targets;
            lock (Gate) targets = _receivers.Where(r => r.Filter.HasAction(intent.Action) && (only == null || r.Receiver == only)).Select(r => r.Receiver).ToList();
            if (targets.Count == 0) return;
            Post(() =>
            {
                foreach (var receiver in targets)
                {
                    bool stillRegistered;
                    lock (Gate) stillRegistered = _receivers.Any(r => r.Receiver == receiver);
                    if (stillRegistered) receiver.OnReceive(context, intent);
                }
            });
        }

        // ---- notifications and toasts ----

        internal static void PostNotification(int id, Notification notification)
        {
            PostedNotification last;
            lock (Gate)
            {
                last = _notifications.LastOrDefault(n => n.Id == id);
                _notifications.Add(new PostedNotification(id, notification));
            }
            if (last == null || last.Title != notification.ContentTitle || last.Text != notification.ContentText)
                Console.WriteLine($"[notification] {notification.ContentTitle}: {notification.ContentText}");
        }

        internal static void ShowToast(string text)
        {
            lock (Gate) _toasts.Add(text);
            Console.WriteLine($"[toast] {text}");
        }
    }
}

namespace Android.OS
{
    // The device the stand-in pretends to be. Settable by the host at any time; defaults come back with Reset().
    // Wi-Fi: AccessPoints are the networks in range (SSID and WPA key, null for an open one); SavedNetworks are the
    // configured ones (WifiManager.ConfiguredNetworks); CurrentSsid is the network Wi-Fi is connected to (null = none).
    public static class AndroidDevice
    {
        private static readonly object Gate = new object();
        private static readonly List<AccessPoint> _accessPoints = new List<AccessPoint>();
        private static readonly List<WifiConfiguration> _saved = new List<WifiConfiguration>();
        private static bool _wifiEnabled = true;
        private static string _currentSsid;
        private static int _nextNetworkId;

        public sealed class AccessPoint
        {
            public AccessPoint(string ssid, string key)
            {
                Ssid = ssid ?? throw new ArgumentNullException(nameof(ssid));
                Key = key;
            }

            public string Ssid { get; }
            public string Key { get; }
        }

        // Build.VERSION.SdkInt.
        public static int SdkInt { get; set; } = 29;
        // Location services (LocationManager.IsProviderEnabled, the Play Services location settings check).
        public static bool GpsEnabled { get; set; } = true;
        // The sticky ACTION_BATTERY_CHANGED intent's level, out of 100.
        public static int BatteryLevel => 80;

        public static bool WifiEnabled
        {
            get { lock (Gate) return _wifiEnabled; }
            set
            {
                lock (Gate)
                {
                    if (_wifiEnabled == value) return;
                    _wifiEnabled = value;
                }
                Console.WriteLine($"[wifi] {(value ? "on" : "off")}");
                if (!value) SetConnected(null);
                if (value) Reconnect();
            }
        }

        public static string CurrentSsid
        {
            get { lock (Gate) return _currentSsid; }
            set => SetConnected(value);
        }

        public static IReadOnlyList<AccessPoint> AccessPoints { get { lock (Gate) return _accessPoints.ToList(); } }
        public static IReadOnlyList<WifiConfiguration> SavedNetworks { get { lock (Gate) return _saved.ToList(); } }

        public static void AddAccessPoint(string ssid, string key)
        {
            lock (Gate)
            {
                _accessPoints.RemoveAll(a => a.Ssid == ssid);
                _accessPoints.Add(new AccessPoint(ssid, key));
            }
        }

        public static void RemoveAccessPoint(string ssid)
        {
            lock (Gate) _accessPoints.RemoveAll(a => a.Ssid == ssid);
            if (CurrentSsid == ssid) SetConnected(null);
        }

        // Adds a configured network (as the user would in the settings); returns its network id.
        public static int SaveNetwork(string ssid, string key)
            => AddNetwork(new WifiConfiguration { Ssid = Quote(ssid), PreSharedKey = Quote(key) });

        public static void Reset()
        {
            lock (Gate)
            {
                _accessPoints.Clear();
                _saved.Clear();
                _wifiEnabled = true;
                _currentSsid = null;
                _nextNetworkId = 0;
            }
            SdkInt = 29;
            GpsEnabled = true;
        }

        // ---- used by WifiManager and ConnectivityManager ----

        internal static string Quote(string s) => "\"" + s + "\"";

        internal static string Unquote(string s)
            => s != null && s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : s;

        internal static bool KeyMatches(string ssid, string key)
        {
            AccessPoint ap;
            lock (Gate) ap = _accessPoints.FirstOrDefault(a => a.Ssid == ssid);
            return ap != null && ap.Key == key;
        }

        internal static WifiInfo ConnectionInfo()
        {
            lock (Gate)
            {
                if (_currentSsid == null) return new WifiInfo(WifiInfo.UnknownSsid, -1);
                var saved = _saved.FirstOrDefault(c => Unquote(c.Ssid) == _currentSsid);
                return new WifiInfo(Quote(_currentSsid), saved?.NetworkId ?? 9999);
            }
        }

        // As Android, a WPA key must be 8 to 63 characters (quoted); an invalid configuration is refused (-1).
        internal static int AddNetwork(WifiConfiguration config)
        {
            if (config == null || string.IsNullOrEmpty(config.Ssid)) return -1;
            // A 64-hex-digit raw key, given without quotes, is refused here, though Android
            // accepts it as well as a quoted 8 to 63 character passphrase.
            if (config.PreSharedKey != null && Unquote(config.PreSharedKey).Length is < 8 or > 63) return -1;
            lock (Gate)
            {
                config.NetworkId = _nextNetworkId++;
                _saved.Add(config);
                return config.NetworkId;
            }
        }

        internal static bool RemoveNetwork(int networkId)
        {
            WifiConfiguration config;
            lock (Gate)
            {
                config = _saved.FirstOrDefault(c => c.NetworkId == networkId);
                if (config == null) return false;
                _saved.Remove(config);
            }
            if (CurrentSsid == Unquote(config.Ssid)) SetConnected(null);
            return true;
        }

        internal static bool EnableNetwork(int networkId, bool attemptConnect)
        {
            WifiConfiguration config;
            lock (Gate) config = _saved.FirstOrDefault(c => c.NetworkId == networkId);
            if (config == null) return false;
            if (attemptConnect && !TryConnect(config)) ReportIfDisconnected();
            return true;
        }

        internal static bool Reconnect()
        {
            if (!WifiEnabled || CurrentSsid != null) return true;
            foreach (var config in SavedNetworks.OrderByDescending(c => c.Priority))
                if (TryConnect(config)) break;
            ReportIfDisconnected();
            return true;
        }

        internal static bool Disconnect()
        {
            if (CurrentSsid == null) ReportIfDisconnected();
            else SetConnected(null);
            return true;
        }

        // As a device, an attempt that ends without a connection still reports the Wi-Fi's state (disconnected).
        private static void ReportIfDisconnected()
        {
            if (CurrentSsid == null) Android.App.Application.Context.SendBroadcast(new Intent(WifiManager.NetworkStateChangedAction));
        }

        private static bool TryConnect(WifiConfiguration config)
        {
            var ssid = Unquote(config.Ssid);
            if (!WifiEnabled || !KeyMatches(ssid, Unquote(config.PreSharedKey))) return false;
            SetConnected(ssid);
            return true;
        }

        internal static void SetConnected(string ssid)
        {
            string previous;
            lock (Gate)
            {
                previous = _currentSsid;
                if (previous == ssid) return;
                _currentSsid = ssid;
            }
            Console.WriteLine(ssid == null ? "[wifi] disconnected" : $"[wifi] connected to \"{ssid}\"");
            Android.App.Application.Context.SendBroadcast(new Intent(WifiManager.NetworkStateChangedAction));
            if (ssid != null) ConnectivityManager.OnWifiConnected();
        }
    }
}
