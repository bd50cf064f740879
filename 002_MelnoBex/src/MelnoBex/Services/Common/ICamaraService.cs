/*
 * Media contract over Plugin.Media: an Iniciar step, capture or pick of photos and videos as
 * MediaFile, and reading an image path into Base64 text.
 */
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace MelnoBex.Services.Common
{
    public interface ICamaraService
    {
        Task Iniciar();
        Task<MediaFile> CapturarFotoAsync();
        Task<MediaFile> SeleccionarFotoAsync();
        Task<MediaFile> CapturarVideoAsync();
        Task<MediaFile> SeleccionarVideoAsync();
        Task<string> ImagenToBase64Async(string path);
    }
}
