/*
 * SQLite row for one list entry, keyed by IdItem, with a display Nombre and a Valor;
 * IdItemDependiente is a plain, non-nullable int.
 */
using System.Collections.Generic;
using MelnoBex.Models.Operaciones;
using SQLite;

namespace MelnoBex.Models.Dinamicos
{
    public class AppListaItem
    {
        [PrimaryKey]
        public int IdItem { get; set; }
        public int IdLista { get; set; }
        public string Nombre { get; set; }
        public string Valor { get; set; }
        public int IdItemDependiente { get; set; }
        public string Flag1 { get; set; }
        public string TipoOperacion { get; set; }
        /// <summary>
        /// Ignored by SQLite: the attached RemesasPorNumeroTransporte list is never written and is
        /// null after a load.
        /// </summary>
        [Ignore]
        public List<RemesasPorNumeroTransporte> Entrega { get; set; }
    }
}
