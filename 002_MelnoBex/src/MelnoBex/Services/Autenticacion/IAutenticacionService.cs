/*
 * Authentication contract: asynchronous login, registration, password recovery and session
 * refresh, with a synchronous Logout that returns nothing to await.
 */
using System.Threading.Tasks;
using MelnoBex.Models.Autenticacion;

namespace MelnoBex.Services.Autenticacion
{
    public interface IAutenticacionService
    {
        Task<AuthResponse> Login(AuthRequest authRequest);
        void Logout();
        Task RefrescarSesionUsuario();
        Task<string> Registrar(UsuarioRegistrarse usuario);
        Task<bool> RecuperarClave(string usuario);
    }
}
