/*
 * Local storage contract with the same generic method names and signatures as MelnoBexDatabase,
 * plus GuardarListaGenericaAsync for saving a whole list. The class, new() constraints match what
 * sqlite-net needs to build row objects. The int results are the counts the underlying calls
 * return.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelnoBex.Services.Common
{
    public interface IDatabaseLocalService
    {
        Task<int> EliminarGenericoAsync<TTable>(TTable generico) where TTable : class, new();
        Task<int> GuardarGenericoAsync<TTable>(TTable generico) where TTable : class, new();
        Task<int> GuardarListaGenericaAsync<TTable>(List<TTable> tables) where TTable : class, new();
        Task<List<TTable>> ObtenerListaGenericaAsync<TTable>() where TTable : class, new();
        Task<int> EjecutarEscrituraSQL(string sql);
        Task<List<TTable>> EjecutarLecturaSQL<TTable>(string sql) where TTable : class, new();
        Task<int> ActualizarGenericoAsync<TTable>(TTable tabla) where TTable : class, new();
        Task<int> TruncarTablaAsync<TTable>() where TTable : class, new();
    }
}
