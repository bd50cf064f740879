/*
 * SQLite row pairing a current event id with one next available event id, one row per pair.
 */
using SQLite;

namespace MelnoBex.Models.Dinamicos
{
    public class FSMEventosTransiciones
    {
        [PrimaryKey]
        public int IdTransicionEvento { get; set; }
        public int IdEventoActual { get; set; }
        public int IdEventoProximoDisponible { get; set; }
    }
}
