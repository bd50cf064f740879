/*
 * One entry of Transporte.Entregas: a long delivery number and the customer name.
 */
namespace MelnoBex.Models.Comercial
{
    public class Entrega
    {
        public long NumeroEntrega { get; set; }
        public string NombreCliente { get; set; }
    }
}
