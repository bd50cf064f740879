using System.Threading.Tasks;

namespace MelnoBex.Services.Dinamicos
{
    /// <summary>
    /// Operations to fetch, version-check and update the state of the dynamic app.
    /// </summary>
    public interface IAppDinamicaService
    {
        Task<bool> ObtenerAppDinamicaAsync();
        Task VerificarVersionAppDinamica();
        Task ActualizarEstadoAppAsync();
    }
}
