// Stand-in for Mono.Android's Android.Locations: the location manager reports the phone's position, the GPS setting
// MELNOBEX_GPS="lat,lon", to each listener at once and then every minTimeMs, on the requester's SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Android.OS;

namespace Android.Locations
{
    public enum Accuracy
    {
        Medium = 2,
    }

    public enum Power
    {
        Medium = 2,
    }

    public enum Availability
    {
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public class Location : Java.Lang.Object { }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class LocationManager : Java.Lang.Object
    {
        internal static readonly LocationManager Instance = new LocationManager();

        readonly Dictionary<ILocationListener, Timer> updates = new Dictionary<ILocationListener, Timer>();

        /// <summary>
        /// Always answers "gps" here, ignoring the criteria and enabledOnly; the real manager picks
        /// by criteria and can return null.
        /// </summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly) => "gps";

        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistance, ILocationListener listener)
        {
            var context = SynchronizationContext.Current;
            void Report(object state)
            {
                var location = Read();
                if (location == null) return;
                if (context != null) context.Post(_ => listener.OnLocationChanged(location), null);
                else listener.OnLocationChanged(location);
            }
            lock (updates)
            {
                if (updates.Remove(listener, out var old)) old.Dispose();
                updates[listener] = new Timer(Report, null, 0, Math.Max(minTimeMs, 1000));
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (updates)
                if (updates.Remove(listener, out var timer)) timer.Dispose();
        }

        internal void Reset()
        {
            lock (updates)
            {
                foreach (var timer in updates.Values) timer.Dispose();
                updates.Clear();
            }
        }

        static Location Read()
        {
            var parts = (System.Environment.GetEnvironmentVariable("MELNOBEX_GPS") ?? "").Split(',');
            if (parts.Length != 2
                || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                return null;
            // The parsed coordinates are discarded and an empty Location is returned, unlike the
            // real one, which carries latitude and longitude.
            return new Location();
        }
    }
}
