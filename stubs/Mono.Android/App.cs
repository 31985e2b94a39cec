// Stand-in for the Android host: activities, services, alarms and notifications.
// Plain behaviour for one device: alarms fire when the Device moves the clock past them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        public Android.Views.View ContentView { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public void SetContentView(Android.Views.View view) { ContentView = view; }

        /// <summary>Runs at once on the UI thread, else queues for it.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.IsMainThread) action();
            else Looper.Post(action);
        }

        /// <summary>Creates the activity and calls OnCreate on the UI thread, as the launcher does.</summary>
        internal void Create() => OnCreate(null);
    }

    public static class Instrumentation
    {
        public static T StartActivity<T>() where T : Activity, new()
        {
            T activity = null;
            Looper.Run(() => { activity = new T(); activity.Create(); });
            Looper.Idle();
            return activity;
        }
    }

    public abstract class Service : Context { }

    /// <summary>
    /// Android's IntentService keeps one instance and handles intents one at a time on one worker
    /// thread; here each intent gets a new instance and a new thread, so they can overlap.
    /// </summary>
    public abstract class IntentService : Service
    {
        internal static int Running;

        protected abstract void OnHandleIntent(Intent intent);

        /// <summary>Starts the service named by the intent and hands it the intent on a worker thread.</summary>
        internal static void Start(Intent intent)
        {
            var service = (IntentService)Activator.CreateInstance(intent.Component);
            Interlocked.Increment(ref Running);
            new Thread(() =>
            {
                try { service.OnHandleIntent(intent); }
                finally { Interlocked.Decrement(ref Running); }
            }) { IsBackground = true }.Start();
        }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000, CancelCurrent = 0x10000000 }

    /// <summary>
    /// Matches compares only kind, request code and component, not action or data as Android does;
    /// GetService and GetActivity ignore their flags.
    /// </summary>
    public class PendingIntent
    {
        public bool IsService { get; private set; }
        public int RequestCode { get; private set; }
        public Intent Intent { get; private set; }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent { IsService = true, RequestCode = requestCode, Intent = intent };
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent { RequestCode = requestCode, Intent = intent };

        /// <summary>The same kind, component and request code make the same pending intent.</summary>
        public bool Matches(PendingIntent other)
            => other.IsService == IsService && other.RequestCode == RequestCode && other.Intent.Component == Intent.Component;
    }

    public enum AlarmType { RtcWakeup = 0 }

    public class AlarmManager
    {
        public class Alarm { public long TriggerAtMillis; public PendingIntent Operation; }

        public readonly List<Alarm> Alarms = new List<Alarm>();
        static long offsetMillis;

        /// <summary>The device clock in ms: real time plus what the Device moved it by.</summary>
        static long NowMillis => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + offsetMillis;

        /// <summary>
        /// The alarm type is ignored; alarms fire only when the Device calls AdvanceClock, not as
        /// real time passes.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (Alarms)
            {
                Alarms.RemoveAll(a => a.Operation.Matches(operation));
                Alarms.Add(new Alarm { TriggerAtMillis = triggerAtMillis, Operation = operation });
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (Alarms) Alarms.RemoveAll(a => a.Operation.Matches(operation));
        }

        /// <summary>Moves the clock on and fires, in time order, every alarm now due.</summary>
        public void AdvanceClock(TimeSpan by)
        {
            offsetMillis += (long)by.TotalMilliseconds;
            List<Alarm> due;
            lock (Alarms)
            {
                due = Alarms.Where(a => a.TriggerAtMillis <= NowMillis).OrderBy(a => a.TriggerAtMillis).ToList();
                Alarms.RemoveAll(due.Contains);
            }
            // Due alarms from GetActivity are dropped without launching anything, unlike Android.
            foreach (var alarm in due)
            {
                if (alarm.Operation.IsService) IntentService.Start(alarm.Operation.Intent);
                Looper.Idle();
            }
        }
    }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2 }
    [Flags]
    public enum NotificationFlags { ShowLights = 1, Insistent = 4, AutoCancel = 16 }

    public class Notification
    {
        public string Title, Text;
        public PendingIntent ContentIntent;
        public int SmallIcon;
        public NotificationDefaults Defaults;
        public long[] Vibrate;
        public int LedOnMS, LedOffMS;
        public NotificationFlags Flags;

        public class Builder
        {
            readonly Notification n = new Notification();
            public Builder(Context context) { }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetDefaults(NotificationDefaults defaults) { n.Defaults = defaults; return this; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            /// <summary>
            /// Returns the same Notification on every call, unlike Android's Builder, so setters
            /// used afterwards change notifications already built.
            /// </summary>
            public Notification Build() => n;
        }
    }

    public class NotificationManager
    {
        /// <summary>What is shown in the status bar, by id.</summary>
        public readonly SortedDictionary<int, Notification> Shown = new SortedDictionary<int, Notification>();
        public event Action<int, Notification> Notified;

        public void Notify(int id, Notification notification)
        {
            lock (Shown) Shown[id] = notification;
            Notified?.Invoke(id, notification);
        }
    }
}
