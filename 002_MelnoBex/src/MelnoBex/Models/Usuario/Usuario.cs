/*
 * User profile with position, address, name, email and user code, all as strings.
 */
namespace MelnoBex.Models.Usuario
{
    public class Usuario
    {
        public string Cargo { get; set; }
        public string Direccion { get; set; }
        public string NombreUsuario { get; set; }
        public string CorreoUsuario { get; set; }
        public string CodigoUsuario { get; set; }
    }
}
