/*
 * Declares two calls that start and stop automatic location reporting.
 */
namespace MelnoBex.Services.Common
{
    public interface IUbicacionSegundoPlanoService
    {
        void IniciarReporteUbicacionAutomatica();
        void DetenerReporteUbicacionAutomatica();
    }
}
