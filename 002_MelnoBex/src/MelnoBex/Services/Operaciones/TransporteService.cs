/*
 * Finds the driver's active transport and keeps secure storage in step with it, and also wraps
 * event, rating and statement queries. ObtenerTransporteActivoAsync prefers the server and falls
 * back to the last cached transport and user state when the request fails. It writes the chosen
 * transport's fields to separate storage keys that other services read. It also tells the server
 * the manifest is inactive when no suitable transport is found. The other methods build query
 * strings from their arguments or the stored userName and return the API result unchanged.
 */
using MelnoBex.Models.Operaciones;
using MelnoBex.Models.Usuario;
using MelnoBex.Services.Common;
using MelnoBex.Services.Dinamicos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelnoBex.Services.Operaciones
{
    public class TransporteService : ITransporteService
    {
        private readonly IApiService _apiService;
        private readonly ISecureStorageService _secureStorageService;
        private readonly IHomeDinamicoService _homeDinamicoService;

        public TransporteService()
        {
            _apiService = DependencyService.Get<IApiService>();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
            _homeDinamicoService = DependencyService.Get<IHomeDinamicoService>();
        }

        /// <summary>
        /// tercero adds ?tercero=true to the query and switches selection from the first transport
        /// to the one matching the user's active trip.
        /// </summary>
        public async Task<Transporte> ObtenerTransporteActivoAsync(bool tercero = false)
        {
            Transporte transporteActivo = new Transporte();
            List<Transporte> transportes = new List<Transporte>();
            AppEstadoUsuario appEstadoUsuario = null ;

            string endPoint = "Evento/SeleccionarTransportesHabilitadosRegistroEventos";

            if (tercero)
            {
                endPoint += "?tercero=true";
            }

            try
            {
                transportes = await _apiService.GetAsync<List<Transporte>>(endPoint);
                // The user state is cached so that the offline path below can still match
                // transports against NumViajeActivo.
                appEstadoUsuario = await _homeDinamicoService.ObtenerAppEstadoUsuario();
                if (appEstadoUsuario != null)
                {
                    await _secureStorageService.SetObjectAsync("estadoUsuarioJson", appEstadoUsuario);
                }
            }
            catch (Exception)
            {
                // Offline fallback: the only candidate is the transport saved by the last
                // successful run, so it can be out of date.
                Transporte transporteSecureStorage = await _secureStorageService.GetObjectAsync<Transporte>("transporteActivoListJson");
                if (transporteSecureStorage != null)
                {
                    transportes.Add(transporteSecureStorage);
                }
                appEstadoUsuario = await _secureStorageService.GetObjectAsync<AppEstadoUsuario>("estadoUsuarioJson");
            }

            // A null list from the API takes the else branch the same way an empty one does.
            if (transportes != null && transportes.Count > 0)
            {
                if (tercero && appEstadoUsuario != null)
                {
                    bool transporteEncontrado = false;
                    foreach (var transporte in transportes)
                    {
                        // e.g. NumViajeActivo 5 with transports 3 and 5 selects transport 5.
                        if(transporte.NumeroTransporte == appEstadoUsuario.NumViajeActivo)
                        {
                            transporteActivo = transporte;
                            transporteEncontrado = true;
                            break;
                        }
                    }

                    // When nothing matches and EstadoActual is not 10, the server is told the
                    // manifest is inactive. With state 10, nothing is sent.
                    if(!transporteEncontrado && appEstadoUsuario.EstadoActual != 10)
                    {
                        string usuario = await _secureStorageService.GetAsync("userName");
                        await AsignarEstadoManifiestoInactivoAppAsync(usuario, appEstadoUsuario.EstadoActual);
                    }

                    // Returns the empty Transporte created above without touching the stored keys,
                    // so values from an earlier transport stay in storage.
                    if (!transporteEncontrado)
                        return transporteActivo;
                }
                else
                {
                    // Without tercero, or with no known user state, the first transport in the
                    // server's order is chosen.
                    transporteActivo = transportes[0];
                }

                // The keys are written concurrently and awaited together. UsuarioService reads
                // manifiesto, placa, codigoRuta and configuracionVehicular, and
                // transporteActivoListJson feeds the offline fallback above.
                var tareasGuardarTransporte = new List<Task>
                {
                    _secureStorageService.SetAsync("manifiesto", transporteActivo.NumeroTransporte.ToString()),
                    _secureStorageService.SetAsync("placa", transporteActivo.Placa),
                    _secureStorageService.SetAsync("placaTrailer", transporteActivo.PlacaTrailer),
                    _secureStorageService.SetAsync("ruta", transporteActivo.NombreRuta),
                    _secureStorageService.SetAsync("conductor", transporteActivo.NombreConductor),
                    _secureStorageService.SetAsync("numDocConductor", transporteActivo.NumeroDocConductor.ToString()),
                    _secureStorageService.SetAsync("fechaProgramacion", transporteActivo.FechaProgramacion.ToString()),
                    _secureStorageService.SetAsync("codigoRuta", transporteActivo.CodigoRuta.ToString()),
                    _secureStorageService.SetAsync("configuracionVehicular", transporteActivo.ConfiguracionVehicular.ToString()),
                    _secureStorageService.SetAsync("valorGirado", transporteActivo.ValorGirado.ToString()),
                    _secureStorageService.SetObjectAsync("transporteActivoListJson", transporteActivo)
                };
                await Task.WhenAll(tareasGuardarTransporte);
            }
            else
            {
                // No transport: the per-field keys and the cached toll list are cleared.
                // transporteActivoListJson is kept, so a later offline call can still fall back to
                // it.
                _secureStorageService.Remove("manifiesto");
                _secureStorageService.Remove("placa");
                _secureStorageService.Remove("placaTrailer");
                _secureStorageService.Remove("ruta");
                _secureStorageService.Remove("conductor");
                _secureStorageService.Remove("numDocConductor");
                _secureStorageService.Remove("fechaProgramacion");
                _secureStorageService.Remove("codigoRuta");
                _secureStorageService.Remove("configuracionVehicular");
                _secureStorageService.Remove("valorGirado");
                _secureStorageService.Remove("peajesListJson");
            }

            // Also marks the manifest inactive whenever no transport came back, using the state
            // from the server or from the cache.
            if((transportes == null || transportes.Count == 0) && appEstadoUsuario != null)
            {
                string usuario = await _secureStorageService.GetAsync("userName");
                await AsignarEstadoManifiestoInactivoAppAsync(usuario, appEstadoUsuario.EstadoActual);
            }

            return transporteActivo;
        }

        public async Task<List<CalificacionEventoLogisticoManifiesto>> ObtenerCalificacionesEventosLogisticos(string fechaInicial, string fechaFinal)
        {
            // The stored userName is sent as the driver document number, and the dates go into the
            // query exactly as passed.
            string usuario = await _secureStorageService.GetAsync("userName");
            return await _apiService.GetAsync<List<CalificacionEventoLogisticoManifiesto>>($"Evento/ObtenerCalificacionesEventosLogisticos?fechaInicial={fechaInicial}&fechaFinal={fechaFinal}&numeroDocConductor={usuario}");
        }

        public async Task<List<ReporteExtractoConductor>> ObtenerExtractosPorFecha(string fechaInicial, string fechaFinal)
        {
            // Same query shape as the ratings call, with the stored userName as
            // numeroDocConductor.
            string usuario = await _secureStorageService.GetAsync("userName");
            return await _apiService.GetAsync<List<ReporteExtractoConductor>>($"Conductor/ObtenerExtractosPorConductoryFecha?FechaInicial={fechaInicial}&FechaFinal={fechaFinal}&numeroDocConductor={usuario}");
        }

        public async Task<List<EventoLogistico>> SeleccionarEventosLogisticosporConductor()
        {
            return await _apiService.GetAsync<List<EventoLogistico>>("Evento/SeleccionarEventosLogisticosporConductor");
        }

        public async Task<RespuestaProcesoEventoLogistico> AsignarEstadoManifiestoInactivoAppAsync(string usuario, int estadoActual)
        {
            return await _apiService.GetAsync<RespuestaProcesoEventoLogistico>($"AppV3/AsignarEstadoManifiestoInactivoApp/{usuario}/{estadoActual}");
        }

        /// <summary>
        /// With a null id the query string is left out; e.g. 42 gives
        /// Evento/SeleccionarEventosLogisticoporID?IDEvento=42.
        /// </summary>
        public async Task<EventoLogistico> SeleccionarEventosLogisticoporID(long? idEvento)
        {
            string url = "Evento/SeleccionarEventosLogisticoporID";

            if (idEvento.HasValue)
            {
                url = url + "?IDEvento=" + idEvento.Value;
            }

            return await _apiService.GetAsync<EventoLogistico>(url);
        }

        public async Task<List<CampoEventoLogistico>> SeleccionarCamposPorEvento(int? codigoEvento)
        {
            string url = "Evento/SeleccionarCamposporEvento";
            // A null code requests the fields without the TipoEvento filter.
            if(codigoEvento != null)
            {
                url = url + "?TipoEvento=" + codigoEvento;
            }
            return await _apiService.GetAsync<List<CampoEventoLogistico>>(url);
        }

        public async Task<List<TipoEventoLogistico>> SeleccionarTiposEventoLogistico(bool? aplicaTerceros = null)
        {
            // Only true adds the filter. A bool? concatenates as "True", so the request ends in
            // ?aplicaTerceros=True, while false and null both make the unfiltered call.
            if(aplicaTerceros != null && aplicaTerceros == true)
            {
                return await _apiService.GetAsync<List<TipoEventoLogistico>>("Evento/SeleccionarTiposEventosLogisticos?aplicaTerceros="+aplicaTerceros);
            }
            else
            {
                return await _apiService.GetAsync<List<TipoEventoLogistico>>("Evento/SeleccionarTiposEventosLogisticos");
            }
        }
    }
}
