/*
 * Declares the user calls: fetching a user from the core service or locally, checking whether a
 * name is new, switching the working day on or off, and loading dynamic lists online by user id or
 * manifest number.
 */
using System.Threading.Tasks;
using MelnoBex.Models.Operaciones;

namespace MelnoBex.Services.Usuarios
{
    public interface IUsuarioService
    {
        Task<Models.Usuario.Usuario> ObtenerUsuarioCoreAsync(string usuario);
        Task<Models.Usuario.Usuario> ObtenerUsuarioLocal();
        Task<string> VerificarUsuarioNuevoAsync(string usuario);
        Task<RespuestaProcesoEventoLogistico> ModificarJornadaLaboral(bool isJornadaLaboral);
        Task ObtenerListasDinamicasOnlinePorIdUsuario(string idUsuario);
        Task ObtenerListasDinamicasOnlinePorManifiesto(int manifiesto);
    }
}
