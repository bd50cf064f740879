/*
 * API reply to an event submission: a success flag and response text.
 */
namespace MelnoBex.Models.Operaciones
{
    public class RespuestaProcesoEventoLogistico
    {
        public bool ProcesadoCorrectamente { get; set; }
        public string Respuesta { get; set; }
    }
}
