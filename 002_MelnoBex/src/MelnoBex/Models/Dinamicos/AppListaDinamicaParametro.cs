/*
 * SQLite row naming one parameter of the list whose IdLista it carries.
 */
using SQLite;

namespace MelnoBex.Models.Dinamicos
{
    public class AppListaDinamicaParametro
    {
        [PrimaryKey]
        public int IdParametro { get; set; }
        public int IdLista { get; set; }
        public string NombreParametro { get; set; }
    }
}
