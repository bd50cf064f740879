/*
 * Holds customer name, customer document and vehicle plate, all as strings.
 */
namespace MelnoBex.Models.Operaciones
{
    public class RemesasPorNumeroEntrega
    {
        public string NombreCliente { get; set; }
        public string DocumentoCliente { get; set; }
        public string PlacaVehiculo { get; set; }
    }
}
