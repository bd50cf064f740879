/*
 * Manifest rating with a manual and an automatic decimal score, each with its own observation
 * text, plus the rating date.
 */
using System;

namespace MelnoBex.Models.Operaciones
{
    public class CalificacionEventoLogisticoManifiesto
    {
        public long NumeroManifiesto { get; set; }
        public DateTime FechaCalificacion { get; set; }
        public decimal CalificacionManual { get; set; }
        public decimal CalificacionAutomatica { get; set; }
        public string ObservacionCalificacionManual { get; set; }
        public string ObservacionCalificacionAutomatica { get; set; }
    }
}
