/*
 * SQLite row for a list, keyed by IdLista, with IdCampo naming its field. The lower-case items and
 * parametros are [Ignore], so entries and parameters are stored only in their own tables.
 */
using System.Collections.Generic;
using SQLite;

namespace MelnoBex.Models.Dinamicos
{
    public class AppLista
    {
        [PrimaryKey]
        public int IdLista { get; set; }
        public int IdCampo { get; set; }
        public string Tipo { get; set; }
        public string UrlPeticion { get; set; }
        [Ignore]
        public List<AppListaItem> items { get; set; }
        [Ignore]
        public List<AppListaDinamicaParametro> parametros { get; set; }
    }
}
