/*
 * SQLite row for one menu entry, keyed by IdMenu. It stores the parent id, level, order, icon
 * name, next-page URL and flag columns as plain values, and IdMenuPadre is non-nullable.
 */
using System.Collections.Generic;
using SQLite;

namespace MelnoBex.Models.Dinamicos
{
    public class AppMenu
    {
        [PrimaryKey]
        public int IdMenu { get; set; }
        public int IdMenuPadre { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string Icono { get; set; }
        public string TipoTerminacion { get; set; }
        public int Nivel { get; set; }
        public int Estado { get; set; }
        public string UrlNextPage { get; set; }
        public int AplicaPropios { get; set; }
        public int AplicaTerceros { get; set; }
        public string RegistraOffline { get; set; }
        public int Orden { get; set; }
        /// <summary>
        /// IdEstadoTransicionActual and RolesMenu are [Ignore] and live only in memory, so a menu
        /// read back from SQLite has 0 and null here.
        /// </summary>
        [Ignore]
        public int IdEstadoTransicionActual { get; set; }
        [Ignore]
        public List<AppRoles> RolesMenu { get; set; }
    }
}
