/*
 * Wraps Xamarin.Essentials geolocation and reverse geocoding, and builds an automatic location
 * report. ReportarUbicacionAutomaticaAsync chains the other members. It takes a fresh fix and
 * reads user, manifest and plate from secure storage. Then it looks up an address, fills an
 * EventoLogistico of type 1 and posts it through IApiService.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelnoBex.Models.Operaciones;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelnoBex.Services.Common
{
    public class GeolocationService : IGeolocationService
    {
        public Task<Location> GetCurrentLocation()
        {
            // Asks for best accuracy and waits at most 10 seconds; Essentials returns null when no
            // fix is obtained.
            return Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10)));
        }

        public Task<Location> GetLastKnownLocationAsync()
        {
            return Geolocation.GetLastKnownLocationAsync();
        }

        public async Task<Placemark> GetAddressAsync(Location location)
        {
            // A null location short-circuits to null instead of calling the geocoder.
            if (location == null)
                return null;
            var placemarks = await Geocoding.GetPlacemarksAsync(location);
            // Only the first placemark is used; a null or empty result gives null.
            return placemarks?.FirstOrDefault();
        }

        public async Task ReportarUbicacionAutomaticaAsync()
        {
            // Without a fix the report is skipped entirely: storage and the API are never touched.
            var location = await GetCurrentLocation();
            if (location == null)
                return;

            // Resolved from the DependencyService on every call, so it uses whatever
            // implementation App registered.
            var secureStorageService = DependencyService.Get<ISecureStorageService>();
            string usuario = await secureStorageService.GetAsync("userName");
            string manifiesto = await secureStorageService.GetAsync("manifiesto");
            string placa = await secureStorageService.GetAsync("placa");
            var placemark = await GetAddressAsync(location);

            // Convert.ToInt64 turns a null manifest into 0 but throws on non-numeric text, before
            // anything is posted. campo2 holds the local date as "yyyy MM dd", campo3 the 24-hour
            // time, and the double coordinates are narrowed to float.
            var evento = new EventoLogistico
            {
                IdTipoEvento = 1,
                NumeroManifiesto = Convert.ToInt64(manifiesto),
                NumeroDocumentoConductor = usuario,
                FechaEvento = DateTime.Now,
                campo1 = usuario,
                campo2 = DateTime.Now.ToString("yyyy MM dd"),
                campo3 = DateTime.Now.ToString("HH:mm:ss"),
                Placa = placa,
                Observaciones = "Reporte automático de ubicación",
                campo98 = "3.2.0.7",
                Latitud = (float?)location.Latitude,
                Longitud = (float?)location.Longitude
            };
            // Address parts are joined with single spaces, so a missing part leaves its space in
            // place and spaces can double up.
            if (placemark != null)
                evento.DescripcionPosicion = placemark.SubThoroughfare + " " + placemark.Thoroughfare + " " + placemark.Locality + " " + placemark.AdminArea + " " + placemark.CountryCode;

            // The reply is awaited but discarded; an exception from the call still propagates to
            // the caller.
            await DependencyService.Get<IApiService>().PostAsync<RespuestaProcesoEventoLogistico>("Evento/GuardarEventoLogistico", evento);
        }
    }
}
