/*
 * Contract for API calls by relative path, such as "Evento/GuardarEventoLogistico", with the reply
 * deserialised to T. Request bodies are optional.
 */
using System.Threading.Tasks;

namespace MelnoBex.Services.Common
{
    public interface IApiService
    {
        Task<T> GetAsync<T>(string path);
        Task<T> PostAsync<T>(string path, object data = null);
        Task<T> PutAsync<T>(string path, object data = null);
        Task<T> DeleteAsync<T>(string path);
    }
}
