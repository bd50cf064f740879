using System.Threading.Tasks;

namespace MelnoBex.Services.Dinamicos
{
    public interface IAppDinamicaService
    {
        Task<bool> ObtenerAppDinamicaAsync();
        Task VerifacarVersionAppDinamica();
        Task ActualizarEstadoAppAsync();
    }
}
