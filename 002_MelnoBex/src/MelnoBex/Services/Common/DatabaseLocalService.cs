/*
 * Gives the app asynchronous access to the local SQLite store. Every method awaits the shared
 * MelnoBexDatabase.Instance and forwards its arguments to a method there, returning that result
 * unchanged. All but one call the method of the same name. The generic methods accept any class
 * with a parameterless constructor as the table type. Only GuardarListaGenericaAsync adds logic of
 * its own, by looping over single saves.
 */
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
            // Instance is awaited on every call instead of being held in a field, so each call
            // gets whatever database object the shared instance yields at that moment.
            MelnoBexDatabase database = await MelnoBexDatabase.Instance;

            return await database.EliminarGenericoAsync<TTable>(generico);
        }

        public async Task<int> GuardarGenericoAsync<TTable>(TTable generico)
       where TTable : class, new()
        {
            MelnoBexDatabase database = await MelnoBexDatabase.Instance;

            return await database.GuardarGenericoAsync<TTable>(generico);
        }

        /// <summary>
        /// Saves the items one at a time through GuardarGenericoAsync and adds up the counts those
        /// calls return. For example, three items that each report 1 give 3. An empty list returns
        /// 0 without writing, and a null list throws when the loop starts.
        /// </summary>
        public async Task<int> GuardarListaGenericaAsync<TTable>(List<TTable> tables)
        where TTable : class, new()
        {
            MelnoBexDatabase database = await MelnoBexDatabase.Instance;
            int value = 0;
            foreach (var item in tables)
            {
                value += await database.GuardarGenericoAsync<TTable>(item);
            }
            return value;
        }

        public async Task<List<TTable>> ObtenerListaGenericaAsync<TTable>()
       where TTable : class, new()
        {
            MelnoBexDatabase database = await MelnoBexDatabase.Instance;

            return await database.ObtenerListaGenericaAsync<TTable>();
        }

        /// <summary>
        /// Runs the SQL text exactly as given, so the caller is responsible for building it,
        /// including any quoting of values.
        /// </summary>
        public async Task<int> EjecutarEscrituraSQL(string sql)
        {
            MelnoBexDatabase database = await MelnoBexDatabase.Instance;

            return await database.EjecutarEscrituraSQL(sql);
        }

        public async Task<List<TTable>> EjecutarLecturaSQL<TTable>(string sql)
          where TTable : class, new()
        {
            MelnoBexDatabase database = await MelnoBexDatabase.Instance;

            return await database.EjecutarLecturaSQL<TTable>(sql);
        }

        public async Task<int> ActualizarGenericoAsync<TTable>(TTable tabla)
        where TTable : class, new()
        {
            MelnoBexDatabase database = await MelnoBexDatabase.Instance;

            return await database.ActualizarGenericoAsync<TTable>(tabla);
        }

        /// <summary>
        /// Takes no row argument; the table is chosen only by the TTable type parameter.
        /// </summary>
        public async Task<int> TruncarTablaAsync<TTable>()
        where TTable : class, new()
        {
            MelnoBexDatabase database = await MelnoBexDatabase.Instance;

            return await database.TruncarTablaAsync<TTable>();
        }
    }
}
