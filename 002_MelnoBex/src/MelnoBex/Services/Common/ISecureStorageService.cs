/*
 * Declares a string store keyed by name, with removal by key or of everything, plus typed object
 * reads and writes.
 */
using System.Threading.Tasks;

namespace MelnoBex.Services.Common
{
    public interface ISecureStorageService
    {
        Task<string> GetAsync(string key);
        Task SetAsync(string key, string value);
        void Remove(string key);
        void RemoveAll();
        Task SetObjectAsync(string key, object value);
        Task<T> GetObjectAsync<T>(string key);
    }
}
