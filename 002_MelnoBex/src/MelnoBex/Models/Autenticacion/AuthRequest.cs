/*
 * Login payload: user name, password, plus ParametrosAdicionales and ClaimResourceName strings, as
 * taken by IAutenticacionService.Login.
 */
namespace MelnoBex.Models.Autenticacion
{
    public class AuthRequest
    {
        public string NombreUsuario { get; set; }
        public string Password { get; set; }
        public string ParametrosAdicionales { get; set; }
        public string ClaimResourceName { get; set; }
    }
}
