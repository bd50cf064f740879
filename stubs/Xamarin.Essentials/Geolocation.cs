// Stand-in for Xamarin.Essentials Geolocation, Geocoding and Launcher: the position comes from MELNOBEX_GPS
// ("lat,lon"), and what the launcher opens is listed for the host's screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location() { }
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
    }

    public class Placemark
    {
        public string SubThoroughfare { get; set; }
        public string Thoroughfare { get; set; }
        public string Locality { get; set; }
        public string AdminArea { get; set; }
        public string CountryCode { get; set; }
    }

    public enum GeolocationAccuracy { Medium, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest() { }
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { DesiredAccuracy = accuracy; Timeout = timeout; }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        // The phone's position: env MELNOBEX_GPS "lat,lon"; null when unset (no fix).
        static Location Current()
        {
            var parts = Environment.GetEnvironmentVariable("MELNOBEX_GPS")?.Split(',');
            if (parts == null || parts.Length < 2) return null;
            return new Location(double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture), double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The request's accuracy and timeout are ignored, and both calls read the same variable,
        /// so the last known and current positions never differ.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request = null) => Task.FromResult(Current());

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Current());
    }

    public static class Geocoding
    {
        // No address book here: the placemark names the position by its coordinates.
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            var text = string.Format(CultureInfo.InvariantCulture, "{0:0.#####},{1:0.#####}", location.Latitude, location.Longitude);
            return Task.FromResult<IEnumerable<Placemark>>(new[] { new Placemark { Thoroughfare = text } });
        }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        // What was opened (file paths), read by the host's screen.
        public static List<string> Opened { get; } = new List<string>();

        public static Task OpenAsync(OpenFileRequest request)
        {
            // Nothing is opened; the path is only recorded, whereas Xamarin.Essentials hands the
            // file to another app.
            lock (Opened) Opened.Add(request.File.FullPath);
            return Task.CompletedTask;
        }
    }
}
