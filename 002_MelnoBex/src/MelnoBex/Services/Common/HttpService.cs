using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MelnoBex.Services.Common
{
    public class HttpService : IHttpService
    {
        /// <summary>
        /// One client is shared by every request for the app's lifetime instead of one per call,
        /// which avoids running out of sockets.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        public Task<T> GetAsync<T>(string url, string token)
        {
            return EnviarAsync<T>(HttpMethod.Get, url, null, token);
        }

        public Task<T> PostAsync<T>(string url, object data, string token)
        {
            return EnviarAsync<T>(HttpMethod.Post, url, data, token);
        }

        public Task<T> PutAsync<T>(string url, object data, string token)
        {
            return EnviarAsync<T>(HttpMethod.Put, url, data, token);
        }

        public Task<T> DeleteAsync<T>(string url, string token)
        {
            return EnviarAsync<T>(HttpMethod.Delete, url, null, token);
        }

        /// <summary>
        /// Being offline and getting a non-success status both surface as HttpRequestException, so
        /// callers handle network and server errors in one catch.
        /// </summary>
        private async Task<T> EnviarAsync<T>(HttpMethod metodo, string url, object data, string token)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None) // sin red el teléfono no llega al servidor
                throw new HttpRequestException("Network is unreachable");
            var request = new HttpRequestMessage(metodo, url);
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (data != null)
                request.Content = new StringContent(data as string ?? JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

            var response = await _httpClient.SendAsync(request);
            // The raw response is returned without being disposed, so the caller can inspect its
            // status and owns disposing it.
            if (typeof(T) == typeof(HttpResponseMessage))
                return (T)(object)response;

            using (response)
            {
                var contenido = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode) // el servidor explica el rechazo en el "Message" de su respuesta
                    throw new HttpRequestException(MensajeDelServidor(contenido) ?? $"Response status code does not indicate success: {(int)response.StatusCode} ({response.ReasonPhrase}).");
                // A string result skips deserialization, so a plain-text body is returned
                // unparsed.
                if (typeof(T) == typeof(string))
                    return (T)(object)contenido;
                return JsonConvert.DeserializeObject<T>(contenido);
            }
        }

        /// <summary>
        /// Returns null for an empty body, a body that is not a JSON object, or a missing
        /// "Message", and the caller then falls back to the status text.
        /// </summary>
        private static string MensajeDelServidor(string contenido)
        {
            try { return JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(contenido)?.Value<string>("Message"); }
            catch (JsonException) { return null; }
        }
    }
}
