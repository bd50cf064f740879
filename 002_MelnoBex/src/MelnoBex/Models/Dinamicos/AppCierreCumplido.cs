/*
 * Closing record for a delivery and manifest. Finalizado is a bool of the kind
 * ColorCampoFinalizadoCierreCumplidoConverter turns green or orange.
 */
using System;

namespace MelnoBex.Models.Dinamicos
{
    public class AppCierreCumplido
    {
        public string TipoDocumento { get; set; }
        public string NumeroEntrega { get; set; }
        public long NumeroManifiesto { get; set; }
        public bool Finalizado { get; set; }
        public DateTime FechaCreacionRegistro { get; set; }
    }
}
