/*
 * Declares the dynamic home-screen calls: obtaining and sending its AppHome entries, and reading
 * the current user, the app's state and the user's app state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoBex.Models.Dinamicos;
using MelnoBex.Models.Usuario;

namespace MelnoBex.Services.Dinamicos
{
    public interface IHomeDinamicoService
    {
        Task<List<AppHome>> ObtenerHomePorIdAsync();
        Task<List<AppHome>> EnviarHomePorIdAsync();
        Task<Usuario> ObtenerUsuarioAsync();
        Task<AppEstado> ObtenerEstadoActualAppAsync();
        Task<AppEstadoUsuario> ObtenerAppEstadoUsuario();
    }
}
