/*
 * SQLite log row for an event with start time, vehicle, user and source. FechaHoraFin is nullable,
 * so a row can be stored before an end time exists.
 */
using System;
using SQLite;

namespace MelnoBex.Models.Dinamicos
{
    public class FSMEventosTransicionesLog
    {
        [PrimaryKey]
        public int IdEventoTransaccion { get; set; }
        public int IdEvento { get; set; }
        public DateTime FechaHoraInicio { get; set; }
        public DateTime? FechaHoraFin { get; set; }
        public string IdVehiculo { get; set; }
        public string IdUsuario { get; set; }
        public string FuenteEvento { get; set; }
    }
}
