/*
 * One toll on a manifest: its name and decimal cost.
 */
namespace MelnoBex.Models.Operaciones
{
    public class PeajesManifiesto
    {
        public string NombrePeaje { get; set; }
        public decimal ValorPeaje { get; set; }
    }
}
