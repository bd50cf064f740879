/*
 * Declares a contract with an awaitable float result, a synchronous boolean check, and an
 * awaitable call taking two strings.
 */
using System.Threading.Tasks;

namespace MelnoBex.Services.Network
{
    public interface INetworkHelper
    {
        Task<float> ValidarRed();
        bool ValidarEstadoConexion();
        Task GuardarEventosLocalesJson(string idTipoEvento, string json);
    }
}
