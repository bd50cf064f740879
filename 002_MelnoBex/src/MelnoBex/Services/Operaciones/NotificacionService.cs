/*
 * Reads the current user's app notifications and sends app permission data to the API. Each call
 * goes straight through IApiService, with no local caching or error handling.
 */
using MelnoBex.Models.Dinamicos;
using MelnoBex.Models.Notificaciones;
using MelnoBex.Models.Operaciones;
using MelnoBex.Services.Common;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelnoBex.Services.Operaciones
{
    public class NotificacionService : INotificacionService
    {
        private readonly IApiService _apiService;

        public NotificacionService()
        {
            _apiService = DependencyService.Get<IApiService>();
        }

        public async Task<List<NotificacionAplicacionMovil>> ObtenerNotificacionesUsuarioActual()
        {
            return await _apiService.GetAsync<List<NotificacionAplicacionMovil>>("NotificacionApp/ObtenerNotificacionesPorUsuario");
        }

        public async Task<RespuestaProcesoEventoLogistico> GuardarPermisosApp(PermisosApp testPermisos)
        {
            // Posts the permissions object as is. The reply reuses the logistic event response
            // type.
            return await _apiService.PostAsync<RespuestaProcesoEventoLogistico>("AppV3/GuardarPermisosApp", testPermisos);
        }
    }
}
