using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoBex.Database;
using SQLite;
using Xamarin.Forms;

namespace MelnoBex.Services.Common
{
    public class DatabaseLocalService: IDatabaseLocalService
    {
        public async Task<int> EliminarGenericoAsync<TTable>(TTable generico)
            where TTable : class, new()
        {
            MelnoBexDatabase _database = await MelnoBexDatabase.Instance;

            return await _database.EliminarGenericoAsync<TTable>(generico);
        }

        public async Task<int> GuardarGenericoAsync<TTable>(TTable generico)
       where TTable : class, new()
        {
            MelnoBexDatabase _database = await MelnoBexDatabase.Instance;

            return await _database.GuardarGenericoAsync<TTable>(generico);
        }

        public async Task<int> GuardarListaGenericaAsync<TTable>(List<TTable> tables)
        where TTable : class, new()
        {
            MelnoBexDatabase _database = await MelnoBexDatabase.Instance;
            int value = 0;
            foreach (var item in tables)
            {
                value += await _database.GuardarGenericoAsync<TTable>(item);
            }
            return value;
        }

        public async Task<List<TTable>> ObtenerListaGenericaAsync<TTable>()
       where TTable : class, new()
        {
            MelnoBexDatabase _database = await MelnoBexDatabase.Instance;

            return await _database.ObtenerListaGenericaAsync<TTable>();
        }

        public async Task<int> EjecutarEscrituraSQL(string sql)
        {
            MelnoBexDatabase _database = await MelnoBexDatabase.Instance;

            return await _database.EjecutarEscrituraSQL(sql);
        }

        public async Task<List<TTable>> EjecutarLecturaSQL<TTable>(string sql)
          where TTable : class, new()
        {
            MelnoBexDatabase _database = await MelnoBexDatabase.Instance;

            return await _database.EjecutarLecturaSQL<TTable>(sql);
        }

        public async Task<int> ActualizarGenericoAsync<TTable>(TTable tabla)
        where TTable : class, new()
        {
            MelnoBexDatabase _database = await MelnoBexDatabase.Instance;

            return await _database.ActualizarGenericoAsync<TTable>(tabla);
        }

        public async Task<int> TruncarTablaAsync<TTable>()
        where TTable : class, new()
        {
            MelnoBexDatabase _database = await MelnoBexDatabase.Instance;

            return await _database.TruncarTablaAsync<TTable>();
        }
    }
}
