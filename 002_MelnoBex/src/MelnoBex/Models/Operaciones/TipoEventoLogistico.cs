/*
 * Event type code with its display name.
 */
namespace MelnoBex.Models.Operaciones
{
    public class TipoEventoLogistico
    {
        public int CodigoEvento { get; set; }
        public string NombreEvento { get; set; }
    }
}
