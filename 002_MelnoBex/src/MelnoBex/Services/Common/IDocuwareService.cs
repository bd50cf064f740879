/*
 * DocuWare contract that queries documents by manifest number, saves one document and checks
 * whether a file name exists under a path. It also opens a downloaded file by name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DocuWare.Platform.ServerClient;

namespace MelnoBex.Services.Common
{
    public interface IDocuwareService
    {
        Task<List<Document>> ConsultarDocumentosDocuware(string numeroManifiesto);
        void GuardarDocumentoDocuware(Document documento);
        bool BuscarDocumentoDescargado(string ruta, string nombreArchivo);
        Task AbrirDocumentoDocuware(string nombreArchivoSeleccionado);
    }
}
