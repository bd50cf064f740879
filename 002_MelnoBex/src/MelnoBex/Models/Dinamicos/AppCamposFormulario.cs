/*
 * SQLite row for one form field, keyed by IdCampo. GuardarEnLocal and Requerido are strings, not
 * bools. IdCampoPadre is nullable, so a field can have no parent id.
 */
using SQLite;

namespace MelnoBex.Models.Dinamicos
{
    public class AppCamposFormulario
    {
        [PrimaryKey]
        public int IdCampo { get; set; }
        public string CodigoRol { get; set; }
        public string Nombre { get; set; }
        public int CodigoFormulario { get; set; }
        public string Label { get; set; }
        public string TipoDato { get; set; }
        public string Descripcion { get; set; }
        public int Orden { get; set; }
        public int Estado { get; set; }
        public string GuardarEnLocal { get; set; }
        public string Requerido { get; set; }
        public int? IdCampoPadre { get; set; }
        /// <summary>
        /// Ignored by SQLite: the list is not stored with the row and stays null after a load until
        /// code fills it.
        /// </summary>
        [Ignore]
        public AppLista Lista { get; set; }
    }
}
