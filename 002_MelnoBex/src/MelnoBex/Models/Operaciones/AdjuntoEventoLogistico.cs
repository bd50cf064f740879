/*
 * File attached to a logistic event. Its content travels inline as a Base64 string with the file
 * name, extension, manifest and NumeroRemesa.
 */
namespace MelnoBex.Models.Operaciones
{
    public class AdjuntoEventoLogistico
    {
        public long NumeroManifiesto { get; set; }
        public string NombreArchivo { get; set; }
        public string NumeroRemesa { get; set; }
        public string Extension { get; set; }
        public string Base64String { get; set; }
    }
}
