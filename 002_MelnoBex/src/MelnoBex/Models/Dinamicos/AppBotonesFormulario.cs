/*
 * SQLite row for a form button, keyed by IdBoton alone. AppDinamica carries these in a list, and
 * AppFormularioDinamico.BotonesFormulario holds them in memory.
 */
using SQLite;

namespace MelnoBex.Models.Dinamicos
{
    public class AppBotonesFormulario
    {
        [PrimaryKey]
        public int IdBoton { get; set; }
        public int CodigoFormulario { get; set; }
        public int Estado { get; set; }
        public int Orden { get; set; }
        public string TipoAccion { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string Icono { get; set; }
        public string WsUrl { get; set; }
        public string WsVerbo { get; set; }
    }
}
