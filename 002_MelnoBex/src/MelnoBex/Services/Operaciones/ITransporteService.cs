using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoBex.Models.Operaciones;

namespace MelnoBex.Services.Operaciones
{
    public interface ITransporteService
    {
        /// <summary>
        /// tercero selects the third-party variant; TransporteService returns an empty Transporte,
        /// not null, when none applies.
        /// </summary>
        Task<Transporte> ObtenerTransporteActivoAsync(bool tercero = false);
        Task<List<CalificacionEventoLogisticoManifiesto>> ObtenerCalificacionesEventosLogisticos(string fechaInicial, string fechaFinal);
        Task<List<ReporteExtractoConductor>> ObtenerExtractosPorFecha(string fechaInicial, string fechaFinal);
        Task<List<EventoLogistico>> SeleccionarEventosLogisticosporConductor();
        Task<RespuestaProcesoEventoLogistico> AsignarEstadoManifiestoInactivoAppAsync(string usuario, int estadoActual);
        Task<EventoLogistico> SeleccionarEventosLogisticoporID(long? idEvento);
        Task<List<CampoEventoLogistico>> SeleccionarCamposPorEvento(int? codigoEvento);
        /// <summary>
        /// TransporteService treats null and false alike; only true filters.
        /// </summary>
        Task<List<TipoEventoLogistico>> SeleccionarTiposEventoLogistico(bool? aplicaTerceros = null);
    }
}
