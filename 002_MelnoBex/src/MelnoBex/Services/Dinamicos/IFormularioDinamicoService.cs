/*
 * Declares the dynamic-form calls: loading a form definition for a menu id, sending data to a path
 * and action, storing field values locally, and adding the form's parameters to a list of dynamic
 * data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoBex.Models.Dinamicos;
using MelnoBex.Models.Operaciones;

namespace MelnoBex.Services.Dinamicos
{
    public interface IFormularioDinamicoService
    {
        Task<RespuestaProcesoEventoLogistico> EnviarPeticionAsync(string path, string action, object data);
        Task<AppFormularioDinamico> ObtenerAppFormularioDinamicoAsync(int idMenu);
        Task GuardarCamposEnLocalAsync(AppFormularioDinamico formularioDinamico, List<DatoDinamico> datos);
        Task<List<DatoDinamico>> AgregarParametrosEnDatosDinamicosAsync(AppFormularioDinamico formularioDinamico, List<DatoDinamico> datos);
    }
}
