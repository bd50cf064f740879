/*
 * User status: current state code, active-workday and active-trip flags as strings, and the active
 * trip number.
 */
namespace MelnoBex.Models.Usuario
{
    public class AppEstadoUsuario
    {
        public int EstadoActual { get; set; }
        public string JornadaActiva { get; set; }
        public string ViajeActivo { get; set; }
        public long NumViajeActivo { get; set; }
    }
}
