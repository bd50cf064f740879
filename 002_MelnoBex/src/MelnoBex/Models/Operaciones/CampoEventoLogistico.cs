/*
 * Pairs a logistic event field's display title with its name.
 */
namespace MelnoBex.Models.Operaciones
{
    public class CampoEventoLogistico
    {
        public string TituloCampoEventoLogistico { get; set; }
        public string NombreCampoEventoLogistico { get; set; }
    }
}
