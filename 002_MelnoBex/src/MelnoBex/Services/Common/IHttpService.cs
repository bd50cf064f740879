/*
 * Unlike IApiService, every call here takes a URL and a token string explicitly; the result is
 * deserialised to T.
 */
using System.Threading.Tasks;

namespace MelnoBex.Services.Common
{
    public interface IHttpService
    {
        Task<T> GetAsync<T>(string url, string token);
        Task<T> PostAsync<T>(string url, object data, string token);
        Task<T> PutAsync<T>(string url, object data, string token);
        Task<T> DeleteAsync<T>(string url, string token);
    }
}
