/*
 * Wraps a single decimal ValorReanticipo for a manifest.
 */
namespace MelnoBex.Models.General
{
    public class ValorReanticipoManifiesto
    {
        public decimal ValorReanticipo { get; set; }
    }
}
