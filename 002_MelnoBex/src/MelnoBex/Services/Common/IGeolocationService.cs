/*
 * Contract that GeolocationService implements: current and last-known location, reverse geocoding
 * and the automatic location report.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MelnoBex.Services.Common
{
    public interface IGeolocationService
    {
        Task<Location> GetCurrentLocation();
        Task<Location> GetLastKnownLocationAsync();
        Task<Placemark> GetAddressAsync(Location location);
        Task ReportarUbicacionAutomaticaAsync();
    }
}
