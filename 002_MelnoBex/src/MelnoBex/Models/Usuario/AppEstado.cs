/*
 * Holds the current state's name as a single string.
 */
namespace MelnoBex.Models.Usuario
{
    public class AppEstado
    {
        public string NombreEstadoActual { get; set; }
    }
}
