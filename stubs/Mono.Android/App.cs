// Stand-in for Mono.Android's Android.App: Activity, Application, Service, the manifest attributes and the
// notifications (a notification shown is kept in NotificationManager.Shown, which the host's screen prints).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public string Label { get; set; }
    }

    public class Activity : Context
    {
        // The activity started last: the one on the screen.
        public static Activity Current { get; private set; }

        // What the system does when the user opens the app or an intent names an activity: create it, run OnCreate.
        public static Activity Launch(Type activityType)
        {
            var activity = (Activity)Activator.CreateInstance(activityType);
            Current = activity;
            activity.OnCreate(null);
            return activity;
        }

        // The phone is switched off: running services, location updates, queued work and notifications go.
        public static void Shutdown()
        {
            Current = null;
            StopAll();
            Android.Locations.LocationManager.Instance.Reset();
            AndroidX.Work.WorkManager.Reset();
            NotificationManager.Shown.Clear();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }
    }

    public class Application : Context
    {
        /// <summary>
        /// Gives the current activity here, so it is null before any Launch and after Shutdown; the
        /// real Application.Context is the application-wide context.
        /// </summary>
        public static Context Context => Activity.Current;
    }

    public enum StartCommandResult
    {
        Sticky = 1,
    }

    [Flags]
    public enum StartCommandFlags
    {
    }

    public abstract class Service : Context
    {
        internal int LastStartId;
        int? foregroundId;

        public virtual void OnCreate()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public void StartForeground(int id, Notification notification)
        {
            foregroundId = id;
            NotificationManager.Shown[id] = notification;
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && foregroundId is int id) NotificationManager.Shown.Remove(id);
            foregroundId = null;
        }

        public bool StopSelfResult(int startId) => Stop(this, startId);
    }

    public enum NotificationImportance
    {
        Max = 5,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The id, name and importance are ignored here; the real channel keeps them for the
        /// system.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        // What the status bar shows, by notification id.
        public static IDictionary<int, Notification> Shown { get; } = new ConcurrentDictionary<int, Notification>();

        /// <summary>
        /// Does nothing here, whereas the real call registers the channel with the system.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification) => Shown[id] = notification;
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; private set; }
        public string Text { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            /// <summary>
            /// The icon and the ongoing flag are dropped here; the real builder sets them on the
            /// notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetOngoing(bool ongoing) => this;
            public Notification Build() => notification;
        }
    }
}
