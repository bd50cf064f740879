/*
 * Trip expense entry: a type, two free string fields, a decimal amount and the creation time.
 */
using System;

namespace MelnoBex.Models.General
{
    public class AppGastosViaje
    {
        public string TipoGasto { get; set; }
        public string Campo1 { get; set; }
        public string Campo2 { get; set; }
        public decimal ValorTipoGasto { get; set; }
        public DateTime FechaCreacionRegistro { get; set; }
    }
}
