/*
 * Registration data accepted by IAutenticacionService.Registrar. Every field is a string except
 * NumeroIdentificacion, which is an int.
 */
namespace MelnoBex.Models.Autenticacion
{
    public class UsuarioRegistrarse
    {
        public string CorreoUsuario { get; set; }
        public string NombreUsuario { get; set; }
        public int NumeroIdentificacion { get; set; }
        public string ContraseñaUsuario { get; set; }
        public string TelefonoCelular { get; set; }
        public string Sexo { get; set; }
    }
}
