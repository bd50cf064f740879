/*
 * Wraps the queue (Enturnamiento) endpoints of the API. Each method issues one GET, POST or DELETE
 * through the shared IApiService and returns the deserialized result as is. No state is kept
 * between calls besides the services resolved in the constructor, and none of the methods catch
 * exceptions, so errors from the API service reach the caller.
 */
using MelnoBex.Models.Turnos;
using MelnoBex.Services.Common;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using MelnoBex.Views.Popups.NotificacionesApp;
using MelnoBex.Models.Operaciones;
using System;

namespace MelnoBex.Services.Operaciones
{
    public class EnturnamientoService : IEnturnamientoService
    {
        private readonly IApiService _apiService;
        private readonly ISecureStorageService _secureStorageService;

        public EnturnamientoService()
        {
            _apiService = DependencyService.Get<IApiService>();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
        }

        public async Task<List<Vehiculo>> ObtenerCabezotesTurnosPorUsuarioActual()
        {
            return await _apiService.GetAsync<List<Vehiculo>>("Enturnamiento/ObtenerCabezotesTurnosPorUsuario");
        }

        public async Task<List<Enturnamiento>> ObtenerTurnosPorUsuario()
        {
            return await _apiService.GetAsync<List<Enturnamiento>>("Enturnamiento/ObtenerTurnosPorUsuario");
        }

        public async Task<List<Proveedor>> ObtenerConductoresPorNombre(string nombre)
        {
            // nombre is appended to the path as given, with no encoding; e.g. "ANA" requests
            // Enturnamiento/ObtenerConductoresPorNombre/ANA.
            return await _apiService.GetAsync<List<Proveedor>>("Enturnamiento/ObtenerConductoresPorNombre/" + nombre);
        }

        public async Task<List<Enturnamiento>> ObtenerTurnosPorPlaca(string placa)
        {
            // placa is appended to the path unencoded, the same way as in ObtenerVehiculo.
            return await _apiService.GetAsync<List<Enturnamiento>>("Enturnamiento/ObtenerTurnosPorPlaca/" + placa);
        }

        public async Task<List<Agencia>> ObtenerAgenciasEnturnamiento()
        {
            return await _apiService.GetAsync<List<Agencia>>("Enturnamiento/ObtenerAgenciasEnturnamiento");
        }

        public async Task<Vehiculo> ObtenerVehiculo(string placa)
        {
            return await _apiService.GetAsync<Vehiculo>("Enturnamiento/ObtenerVehiculo/" + placa);
        }

        public async Task<List<RespuestaServicio>> GuardarTurnos(List<Enturnamiento> registrosTurnos)
        {
            // Sends the whole list in one POST and returns the server's list of RespuestaServicio
            // without checking it.
            return await _apiService.PostAsync<List<RespuestaServicio>>("Enturnamiento/GuardarTurnos", registrosTurnos);
        }

        public async Task<List<RespuestaServicio>> EliminarTurno(long idTurno)
        {
            // Uses DELETE with the id in the path; e.g. idTurno 15 calls
            // Enturnamiento/BorrarTurnoSAP/15.
            return await _apiService.DeleteAsync<List<RespuestaServicio>>($"Enturnamiento/BorrarTurnoSAP/{idTurno}");
        }

        public async Task<List<Proveedor>> ObtenerConductoresTurnosPorUsuario()
        {
            return await _apiService.GetAsync<List<Proveedor>>("Enturnamiento/ObtenerConductoresTurnosPorUsuario");
        }
    }
}
