/*
 * SQLite row naming one parameter of the form whose IdFormulario it carries.
 */
using SQLite;

namespace MelnoBex.Models.Dinamicos
{
    public class AppFormularioParametro
    {
        [PrimaryKey]
        public int IdParametro { get; set; }
        public int IdFormulario { get; set; }
        public string Nombre { get; set; }
    }
}
