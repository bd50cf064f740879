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
            var solicitudTurnos = await _apiService.GetAsync<List<Vehiculo>>("Enturnamiento/ObtenerCabezotesTurnosPorUsuario");
            return solicitudTurnos;
        }

        public async Task<List<Enturnamiento>> ObtenerTurnosPorUsuario()
        {
            var solicitudTurnos = await _apiService.GetAsync<List<Enturnamiento>>("Enturnamiento/ObtenerTurnosPorUsuario");
            return solicitudTurnos;
        }

        public async Task<List<Proveedor>> ObtenerConductoresPorNombre(string nombre)
        {
            var solicitud = await _apiService.GetAsync<List<Proveedor>>("Enturnamiento/ObtenerConductoresPorNombre/" + nombre);
            return solicitud;
        }

        public async Task<List<Enturnamiento>> ObtenerTurnosPorPlaca(string placa)
        {
            var solicitud = await _apiService.GetAsync<List<Enturnamiento>>("Enturnamiento/ObtenerTurnosPorPlaca/" + placa);
            return solicitud;
        }

        public async Task<List<Agencia>> ObtenerAgenciasEnturnamiento()
        {
            var solicitud = await _apiService.GetAsync<List<Agencia>>("Enturnamiento/ObtenerAgenciasEnturnamiento");
            return solicitud;
        }

        public async Task<Vehiculo> ObtenerVehiculo(string placa)
        {
            var solicitud = await _apiService.GetAsync<Vehiculo>("Enturnamiento/ObtenerVehiculo/" + placa);
            return solicitud;
        }

        public async Task<List<RespuestaServicio>> GuardarTurnos(List<Enturnamiento> registrosTurnos)
        {
            var solicitud = await _apiService.PostAsync<List<RespuestaServicio>>("Enturnamiento/GuardarTurnos", registrosTurnos);
            return solicitud;
        }

        public async Task<List<RespuestaServicio>> EliminarTurno(long idTurno)
        {
            var solicitud = await _apiService.DeleteAsync<List<RespuestaServicio>>($"Enturnamiento/BorrarTurnoSAP/{idTurno}");
            return solicitud;
        }

        public async Task<List<Proveedor>> ObtenerConductoresTurnosPorUsuario()
        {
            var solicitud = await _apiService.GetAsync<List<Proveedor>>("Enturnamiento/ObtenerConductoresTurnosPorUsuario");
            return solicitud;
        }
    }
}
