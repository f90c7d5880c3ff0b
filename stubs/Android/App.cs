// Stand-in for Android (Mono.Android; the .NET Android workload can't be had here): activities, services, notifications.
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    /// <summary>
    /// Only Ok is defined in this stub; Android's Result also has Canceled (0) and FirstUser (1).
    /// </summary>
    public enum Result
    {
        Ok = -1
    }

    internal enum ActivityState
    {
        Initialized,
        Created,
        Resumed,
        Paused,
        Stopped,
        Destroyed
    }

    // What a view's lifecycle means for its view model (MvvmCross views map these to ViewCreated, ViewAppearing...).
    internal enum ViewLifecycle
    {
        BeforeCreate,
        Created,
        Appearing,
        Appeared,
        Disappearing,
        Disappeared,
        Destroyed
    }

    // Run by Instrumentation: created -> OnCreate, OnResume; covered or sent to the background -> OnPause, stopped;
    // back on top -> OnResume; finished -> OnPause, stopped, OnDestroy.
    public class Activity : ContextWrapper
    {
        private Window _window;
        private bool _menuBuilt;
        private bool _menuInvalid;

        internal ActivityState State { get; private set; }

        public Intent Intent { get; set; }
        public Window Window => _window ??= new Window(this);
        public IWindowManager WindowManager => WindowManagerImpl.Instance;
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        public bool IsFinishing { get; private set; }
        // The options menu as last built (after the first OnResume, then on each InvalidateOptionsMenu).
        public IMenu OptionsMenu { get; private set; }

        /// <summary>
        /// Only these four lifecycle callbacks exist in this stub, so there is no OnStart, OnStop
        /// or OnRestart to override, while Android calls all three.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>
        /// Runs the action at once on the calling thread; Android runs it at once only on the UI
        /// thread and otherwise posts it to that thread's queue.
        /// </summary>
        public void RunOnUiThread(Action action) => action();

        // Every permission is granted: OnRequestPermissionsResult is called back once the current lifecycle step is over.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(_ => Permission.Granted).ToArray();
            Instrumentation.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public virtual void OnBackPressed() => Finish();

        public void Finish()
        {
            IsFinishing = true;
            Instrumentation.Finish(this);
        }

        public void FinishAffinity()
        {
            IsFinishing = true;
            Instrumentation.FinishAffinity();
        }

        public void InvalidateOptionsMenu()
        {
            if (State != ActivityState.Resumed)
            {
                _menuInvalid = true;
                return;
            }
            _menuBuilt = true;
            _menuInvalid = false;
            var menu = new MenuImpl();
            OptionsMenu = menu;
            CreateChildOptionsMenus(menu);
        }

        // ---- driven by Instrumentation (and the location-settings resolution) ----

        internal void DeliverActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnViewLifecycle(ViewLifecycle.BeforeCreate);
            OnCreate(savedInstanceState);
            State = ActivityState.Created;
            OnViewLifecycle(ViewLifecycle.Created);
        }

        internal void PerformResume()
        {
            OnViewLifecycle(ViewLifecycle.Appearing);
            OnResume();
            State = ActivityState.Resumed;
            OnViewLifecycle(ViewLifecycle.Appeared);
            ResumeChildren();
            if (!_menuBuilt || _menuInvalid) InvalidateOptionsMenu();
        }

        internal void PerformPause()
        {
            PauseChildren();
            OnViewLifecycle(ViewLifecycle.Disappearing);
            OnPause();
            State = ActivityState.Paused;
            OnViewLifecycle(ViewLifecycle.Disappeared);
        }

        internal void PerformStop()
        {
            StopChildren();
            State = ActivityState.Stopped;
        }

        internal void PerformDestroy()
        {
            IsFinishing = true;
            DestroyChildren();
            OnDestroy();
            State = ActivityState.Destroyed;
            OnViewLifecycle(ViewLifecycle.Destroyed);
        }

        // Back on top: resumed, unless already resumed or destroyed.
        internal void BringToFront()
        {
            if (State == ActivityState.Resumed || State == ActivityState.Destroyed) return;
            PerformResume();
        }

        internal virtual void OnViewLifecycle(ViewLifecycle stage) { }
        internal virtual void PauseChildren() { }
        internal virtual void ResumeChildren() { }
        internal virtual void StopChildren() { }
        internal virtual void DestroyChildren() { }
        internal virtual void CreateChildOptionsMenus(IMenu menu) { }
    }

    public class Application : ContextWrapper
    {
        private static readonly Application Instance = new Application();

        // The application context. Its data folder is $ANDROID_DATA, else <AppContext.BaseDirectory>/data.
        public static global::Android.Content.Context Context => Instance;

        internal static string DataDirectory
        {
            get
            {
                var data = Environment.GetEnvironmentVariable("ANDROID_DATA");
                return string.IsNullOrEmpty(data) ? Path.Combine(AppContext.BaseDirectory, "data") : data;
            }
        }
    }

    /// <summary>
    /// Only Sticky is defined in this stub; Android also has NotSticky, RedeliverIntent and
    /// StickyCompatibility.
    /// </summary>
    public enum StartCommandResult
    {
        Sticky = 1
    }

    public enum StartCommandFlags
    {
    }

    // Started by Context.StartService / StartForegroundService: created once (OnCreate), then OnStartCommand per start.
    public abstract class Service : ContextWrapper
    {
        internal int StartId;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
            => StartCommandResult.Sticky;

        /// <summary>
        /// Only posts the notification here; on Android it also makes the service a foreground
        /// service.
        /// </summary>
        public void StartForeground(int id, Notification notification) => Instrumentation.PostNotification(id, notification);
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { }
    }

    // What NotificationCompat.Builder.Build() made.
    public class Notification : Java.Lang.Object
    {
        internal Notification() { }

        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public int Number { get; internal set; }
    }

    // Notify is recorded in Instrumentation.Notifications and prints "[notification] title: text" when the title or
    // text differs from the last one posted with that id.
    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager() { }

        /// <summary>
        /// Does nothing in this stub, so no channel is kept or checked.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }

        public void Notify(int id, Notification notification) => Instrumentation.PostNotification(id, notification);
    }

    public enum PendingIntentFlags
    {
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Context _context;

        private PendingIntent(Context context, Intent intent)
        {
            _context = context;
            Intent = intent;
        }

        public Intent Intent { get; }

        /// <summary>
        /// requestCode and flags are ignored here, so each call makes a new PendingIntent; on
        /// Android they decide whether an existing matching one is returned or updated.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(context, intent);

        // As when the user taps the notification: starts the intent's activity.
        public void Send() => _context.StartActivity(new Intent(Intent));
    }
}

namespace AndroidX.Core.App
{
    using Android.App;

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            private string _title;
            private string _text;
            private PendingIntent _contentIntent;
            private int _number;

            public Builder(Context context, string channelId) { }

            public Builder SetChannelId(string channelId) => this;
            public Builder SetContentTitle(string title) { _title = title; return this; }
            public Builder SetContentText(string text) { _text = text; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentIntent(PendingIntent intent) { _contentIntent = intent; return this; }
            public Builder SetNumber(int number) { _number = number; return this; }
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetShowWhen(bool show) => this;
            public Builder SetProgress(int max, int progress, bool indeterminate) => this;

            /// <summary>
            /// Build keeps only title, text, content intent and number: the channel, small icon,
            /// auto-cancel, show-when and progress setters change nothing in this stub.
            /// </summary>
            public Notification Build() => new Notification
            {
                ContentTitle = _title,
                ContentText = _text,
                ContentIntent = _contentIntent,
                Number = _number
            };
        }
    }
}
