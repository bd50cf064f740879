/*
 * Declares one call returning the logistics events already reported, which HistorialEventosView
 * lists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoBex.Models.Operaciones;

namespace MelnoBex.Services.Operaciones
{
    public interface IEventosLogisticosService
    {
        Task<List<EventoLogistico>> SeleccionarEventosLogisticosReportados();
    }
}
