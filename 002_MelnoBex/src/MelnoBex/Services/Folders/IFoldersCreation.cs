/*
 * Declares folder creation at three levels, the lower two keyed by module and event, plus a JSON
 * request with an optional source.
 */
using System.Threading.Tasks;

namespace MelnoBex.Services.Folders
{
    public interface IFoldersCreation
    {
        void CrearFolderAbuelo();
        void CrearFolderPadre(string modulo);
        void CrearFolderHijo(string modulo, string evento);
        Task EnviarPeticionJson(string fuente = null);
    }
}
