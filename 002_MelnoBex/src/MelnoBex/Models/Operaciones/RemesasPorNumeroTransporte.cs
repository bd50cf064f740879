/*
 * Remittance number with its customer; AppListaItem.Entrega holds lists of these.
 */
namespace MelnoBex.Models.Operaciones
{
    public class RemesasPorNumeroTransporte
    {
        public int NumeroRemesa { get; set; }
        public string NombreCliente { get; set; }
    }
}
