/*
 * Declares calls that fetch the current user's mobile notifications and save the app's permission
 * state, answered with a RespuestaProcesoEventoLogistico.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoBex.Models.Notificaciones;
using MelnoBex.Models.Operaciones;

namespace MelnoBex.Services.Operaciones
{
    public interface INotificacionService
    {
        Task<List<NotificacionAplicacionMovil>> ObtenerNotificacionesUsuarioActual();
        Task<RespuestaProcesoEventoLogistico> GuardarPermisosApp(PermisosApp testPermisos);
    }
}
