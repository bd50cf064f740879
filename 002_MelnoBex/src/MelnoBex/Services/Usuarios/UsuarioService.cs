/*
 * Handles the signed-in user's data. It loads the user record from the API and caches it, checks
 * whether a user is new, registers the start or end of the working day as a logistic event, and
 * preloads lists into secure storage for offline use. The working-day event and the per-manifest
 * lists read manifiesto, placa, codigoRuta and configuracionVehicular, which TransporteService
 * stores for the active transport, so they rely on a transport having been loaded first. The
 * location lookups and the list preloads log or swallow failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoBex.Models.Dinamicos;
using MelnoBex.Models.Operaciones;
using MelnoBex.Services.Common;
using MelnoBex.Views;
using MelnoBex.Views.Popups.NotificacionesApp;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using MelnoBex.Models.Usuario;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace MelnoBex.Services.Usuarios
{
    public class UsuarioService : IUsuarioService
    {
        private readonly IApiService _apiService;
        private readonly IDatabaseLocalService _databaseLocalService;
        private readonly ISecureStorageService _secureStorageService;
        private readonly IGeolocationService _geolocationService;

        public UsuarioService()
        {
            _apiService = DependencyService.Get<IApiService>();
            _databaseLocalService = DependencyService.Get<IDatabaseLocalService>();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
            _geolocationService = DependencyService.Get<IGeolocationService>();
        }

        public async Task<Models.Usuario.Usuario> ObtenerUsuarioCoreAsync(string usuario)
        {
            var usuarioResponse = await _apiService.GetAsync<Models.Usuario.Usuario>($"AppV3/SeleccionarAppUsuario/{usuario}");
            // A null reply leaves the previous usuarioJson in place and returns null.
            // ObtenerUsuarioLocal reads this cached copy.
            if(usuarioResponse != null)
            {
                await _secureStorageService.SetObjectAsync("usuarioJson", usuarioResponse);
                return usuarioResponse;
            }
            return null;
        }

        public async Task<Models.Usuario.Usuario> ObtenerUsuarioLocal()
        {
            return await _secureStorageService.GetObjectAsync<Models.Usuario.Usuario>("usuarioJson");
        }

        public Task<string> VerificarUsuarioNuevoAsync(string usuario)
        {
            // Returns the API task without awaiting it, so exceptions surface when the caller
            // awaits.
            return _apiService.GetAsync<string>($"AppV3/VerificarUsuarioNuevo/{usuario}");
        }

        public async Task<RespuestaProcesoEventoLogistico> ModificarJornadaLaboral(bool isJornadaLaboral)
        {
            var eventoJornada = new EventoLogistico();
            Xamarin.Essentials.Location location = null;
            Xamarin.Essentials.Placemark placemark = null;

            //Registrar Jornada
            try
            {
                // A location failure is logged to App Center and the event is still sent, only
                // without coordinates.
                location = await _geolocationService.GetCurrentLocation();
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                    {"Usuario", GlobalSettings.UserName}
                };
                Crashes.TrackError(ex, properties);
            }

            try
            {
                // Any error here is ignored and DescripcionPosicion stays unset.
                placemark = await _geolocationService.GetAddressAsync(location);
            }
            catch (Exception)
            {

            }


            string usuario = await _secureStorageService.GetAsync("userName");
            string manifiesto = await _secureStorageService.GetAsync("manifiesto");
            string placa = await _secureStorageService.GetAsync("placa");

            // Convert.ToInt64 gives 0 for a null manifiesto and throws on a non-numeric one, and
            // that exception is not caught in this method.
            eventoJornada.NumeroManifiesto = Convert.ToInt64(manifiesto);
            eventoJornada.NumeroDocumentoConductor = usuario;
            eventoJornada.FechaEvento = DateTime.Now;
            eventoJornada.campo1 = usuario;
            // campo2/campo4 get the date as yyyy MM dd and campo3/campo5 the time as HH:mm:ss,
            // each read from the clock separately.
            eventoJornada.campo2 = DateTime.Now.ToString("yyyy MM dd");
            eventoJornada.campo3 = DateTime.Now.ToString("HH:mm:ss");
            eventoJornada.campo4 = DateTime.Now.ToString("yyyy MM dd");
            eventoJornada.campo5 = DateTime.Now.ToString("HH:mm:ss");
            eventoJornada.Placa = placa;
            eventoJornada.Observaciones = "Acceso directo";
            eventoJornada.campo98 = "3.2.0.7";
            if (location != null)
            {
                // Coordinates are narrowed from double to float.
                eventoJornada.Latitud = (float?)location.Latitude;
                eventoJornada.Longitud = (float?)location.Longitude;
                
            }

            if (placemark != null)
            {
                // Parts are joined with single spaces; a null part adds nothing, but its
                // separating space stays.
                eventoJornada.DescripcionPosicion = placemark.SubThoroughfare + " " + placemark.Thoroughfare + " " + placemark.Locality + " " + placemark.AdminArea + " " + placemark.CountryCode;
            }

            //TipoEvento 19: finalizarJornada (TipoEventoStatus 10: Aprobado)
            //TipoEvento 20: inicioJornada (TipoEventoStatus 10: Aprobado)
            if (isJornadaLaboral)
            {
                eventoJornada.IdTipoEvento = 20;
                eventoJornada.campo99 = "20";
                eventoJornada.campo100 = "10";
            }
            else
            {
                eventoJornada.IdTipoEvento = 19;
                eventoJornada.campo99 = "19";
                eventoJornada.campo100 = "10";
            }

            RespuestaProcesoEventoLogistico retorno;
            try
            {
                // The page is reset to MasterView once the post returns, whatever
                // ProcesadoCorrectamente says. A thrown error instead yields the failure response
                // below and leaves the page as is.
                retorno = await _apiService.PostAsync<RespuestaProcesoEventoLogistico>("Evento/GuardarEventoLogistico", eventoJornada);
                Application.Current.MainPage = new NavigationPage(new MasterView());
            }
            catch (Exception)
            {
                retorno = new RespuestaProcesoEventoLogistico
                {
                    ProcesadoCorrectamente = false,
                    Respuesta = "No se ha logrado procesar el evento, intenta nuevamente"
                };
            }
            
            return retorno;
        }

        /// <summary>
        /// Each list is fetched and cached in order, and two of the cache keys equal their endpoint
        /// paths. The empty catch means a failure silently stops the remaining fetches, while lists
        /// cached before it keep their new values.
        /// </summary>
        public async Task ObtenerListasDinamicasOnlinePorIdUsuario(string idUsuario)
        {
            try
            {
                //Obtenemos las placas de trailer por conductor
                var placasTrailer = await _apiService.GetAsync<List<AppListaItem>>("AppV3/ObtenerPlacaTrailerPorConductor" + "?IdUsuario=" + idUsuario);
                await _secureStorageService.SetObjectAsync("AppV3/ObtenerPlacaTrailerPorConductor", placasTrailer);

                //Se obtienen las placas para los Traslados Internos
                var placasTrasladosInternos = await _apiService.GetAsync<List<AppListaItem>>("AppV3/ObtenerPlacasTrasladosInternos");
                await _secureStorageService.SetObjectAsync("AppV3/ObtenerPlacasTrasladosInternos", placasTrasladosInternos);

                var manifiestosFinalizadosList = await _apiService.GetAsync<List<AppListaItem>>("AppV3/SeleccionarManifiestosFinalizadosPorConductor/" + idUsuario);
                await _secureStorageService.SetObjectAsync("manifiestosPorFinalizarListJson", manifiestosFinalizadosList);
            }
            catch
            {
                
            }
        }

        public async Task ObtenerListasDinamicasOnlinePorManifiesto(int manifiesto)
        {
            // Route and vehicle configuration come from keys written by
            // TransporteService.ObtenerTransporteActivoAsync and go into the toll URL path as
            // read.
            string ruta = await _secureStorageService.GetAsync("codigoRuta");
            string configuracion = await _secureStorageService.GetAsync("configuracionVehicular");

            try
            {
                //Obtener las remesas por manifiesto
                var remesasPorTransporteList = await _apiService.GetAsync<List<AppListaItem>>($"AppV3/SeleccionarRemesasPorNumeroTransporte?NumeroManifiesto={manifiesto}");
                await _secureStorageService.SetObjectAsync("AppV3/SeleccionarRemesasPorNumeroTransporte", remesasPorTransporteList);

                //Obtenemos la informacion de los puestos de control pendientes
                var puestosControl = await _apiService.GetAsync<List<AppListaItem>>($"AppV3/ObtenerPuestosControlPendientesPorManifiesto?NumeroManifiesto={manifiesto}");
                await _secureStorageService.SetObjectAsync("AppV3/ObtenerPuestosControlPendientesPorManifiesto", puestosControl);

                //Obtenemos la informacion de los peajes por ruta y configuracion vehicular
                var peajesList = await _apiService.GetAsync<List<PeajesManifiesto>>($"AppV3/ObtienePeajesPorRutaConfiguracion/{ruta}/{configuracion}/{manifiesto}");
                // TransporteService removes peajesListJson again when no transport is active.
                await _secureStorageService.SetObjectAsync("peajesListJson", peajesList);
            }
            catch(Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                    {"Usuario", GlobalSettings.UserName}
                };
                // Errors are logged with the user name and not rethrown, so callers cannot tell
                // that the lists failed to refresh.
                Crashes.TrackError(ex, properties);
            }
        }
    }
}
