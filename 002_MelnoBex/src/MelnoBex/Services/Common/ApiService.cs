/*
 * Wraps the HTTP service so callers pass only a relative path. Each of the four verbs reads the
 * "token" entry from secure storage, joins the path to the base address with a slash, and hands
 * the full URL, any body and the token to the injected HTTP service. Both collaborators come from
 * the Xamarin.Forms DependencyService at construction, so they must be registered before the first
 * instance is built.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelnoBex.Services.Common
{
    public class ApiService: IApiService
    {
        private readonly IHttpService _httpService;
        private readonly ISecureStorageService _secureStorageService;
        /// <summary>
        /// The base address comes from the MELNOBEX_API_URL environment variable, with a built-in
        /// fallback when it is unset. A trailing slash here would give a doubled slash in every
        /// URL.
        /// </summary>
        private readonly string apiUri = System.Environment.GetEnvironmentVariable("MELNOBEX_API_URL") ?? "https://www.empresa-transporte.example/api";

        public ApiService()
        {
            _httpService = DependencyService.Get<IHttpService>();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
        }

        #region Metodos get, post, put, delete
        public async Task<T> DeleteAsync<T>(string path)
        {
            // The token is read again on every call, so a token replaced in storage applies to the
            // next request.
            var token = await _secureStorageService.GetAsync("token");
            return await _httpService.DeleteAsync<T>($"{apiUri}/{path}", token);
        }

        public async Task<T> GetAsync<T>(string path)
        {
            var token = await _secureStorageService.GetAsync("token");
            return await _httpService.GetAsync<T>($"{apiUri}/{path}", token);
        }

        public async Task<T> PostAsync<T>(string path, object data = null)
        {
            var token = await _secureStorageService.GetAsync("token");
            return await _httpService.PostAsync<T>($"{apiUri}/{path}", data, token);
        }

        public async Task<T> PutAsync<T>(string path, object data = null)
        {
            var token = await _secureStorageService.GetAsync("token");
            return await _httpService.PutAsync<T>($"{apiUri}/{path}", data, token);
        }
        #endregion
    }
}
