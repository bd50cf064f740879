// Stand-in for Mono.Android's Android.Content (Context, Intent, BroadcastReceiver) and Android.Content.PM.ConfigChanges:
// the phone's system. Starting an activity creates it and runs OnCreate; starting a service creates (or reuses) it and
// runs OnCreate/OnStartCommand.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Locations;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string NotificationService = "notification";

        static readonly Dictionary<Type, Service> running = new Dictionary<Type, Service>();
        static int lastStartId;

        public void StartActivity(Intent intent) => Activity.Launch(intent.Component);

        public void StartService(Intent intent)
        {
            Service service;
            bool created = false;
            lock (running)
            {
                if (!running.TryGetValue(intent.Component, out service))
                {
                    service = (Service)Activator.CreateInstance(intent.Component);
                    running[intent.Component] = service;
                    created = true;
                }
                service.LastStartId = ++lastStartId;
            }
            if (created) service.OnCreate();
            service.OnStartCommand(intent, 0, service.LastStartId);
        }

        internal static bool Stop(Service service, int startId)
        {
            lock (running)
            {
                if (startId != service.LastStartId || !running.TryGetValue(service.GetType(), out var s) || s != service) return false;
                running.Remove(service.GetType());
                return true;
            }
        }

        internal static void StopAll()
        {
            lock (running) running.Clear();
        }

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            LocationService => LocationManager.Instance,
            NotificationService => NotificationManager.Instance,
            _ => null,
        };
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(Context packageContext, Type type) { Component = type; }

        public Type Component { get; }

        public string Action { get; private set; }

        public Bundle Extras { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (Extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public string GetStringExtra(string name) => Extras?.GetString(name);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        ScreenSize = 1024,
    }
}
