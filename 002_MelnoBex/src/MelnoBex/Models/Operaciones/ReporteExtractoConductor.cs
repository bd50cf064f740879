/*
 * One driver statement row per transport. It has a string Anulado, plate and route, then decimal
 * amounts for advance, re-advance, L1 discount, total to legalise and total legalised. Diferencia
 * is the value ColorDiferenciaExtractoConverter shows green only when it is zero.
 */
using System;

namespace MelnoBex.Models.Operaciones
{
    public class ReporteExtractoConductor
    {
        public long NumeroTransporte { get; set; }
        public DateTime FechaCreacion { get; set; }
        public string Anulado { get; set; }
        public string Placa { get; set; }
        public string Ruta { get; set; }
        public decimal Anticipo { get; set; }
        public decimal ReAnticipo { get; set; }
        public decimal L1Descontado { get; set; }
        public decimal TotalporLegalizar { get; set; }
        public decimal TotalLegalizado { get; set; }
        public decimal Diferencia { get; set; }
    }
}
