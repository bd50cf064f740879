/*
 * Wraps one SQLite async connection to a local MelnoBex.db3 file and exposes generic CRUD and raw
 * SQL over it. The private constructor only opens the connection. Instance builds the single
 * object lazily on a thread-pool task and creates all tables before handing it out, so every
 * awaiter gets an existing schema. The remaining methods forward straight to the connection, which
 * locates rows through the [PrimaryKey] properties of the model types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MelnoBex.Helpers;
using MelnoBex.Models.Dinamicos;
using MelnoBex.Models.Operaciones;
using MelnoBex.Models.Security;
using SQLite;

namespace MelnoBex.Database
{
    public class MelnoBexDatabase
    {
        private readonly SQLiteAsyncConnection _database;

        /// <summary>
        /// Lazy caches the task, not only the result. If table creation fails, every later await on
        /// Instance rethrows that same failure.
        /// </summary>
        public static readonly AsyncLazy<MelnoBexDatabase> Instance = new AsyncLazy<MelnoBexDatabase>(async () =>
        {
            var instancia = new MelnoBexDatabase();
            await instancia.CrearTablasAsync();
            return instancia;
        });

        private MelnoBexDatabase()
        {
            // SpecialFolderOption.Create makes the folder when it is missing, so the database path
            // is valid on first run.
            string carpeta = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            _database = new SQLiteAsyncConnection(Path.Combine(carpeta, "MelnoBex.db3"));
        }

        private async Task CrearTablasAsync()
        {
            // sqlite-net creates missing tables and adds new columns to existing ones. A model
            // type has to be listed here before Table<T> or Insert on it can work.
            await _database.CreateTablesAsync(CreateFlags.None, typeof(AppMenu), typeof(AppRoles), typeof(AppFormularioDinamico),
                typeof(AppFormularioParametro), typeof(AppCamposFormulario), typeof(AppBotonesFormulario), typeof(AppLista),
                typeof(AppListaDinamicaParametro), typeof(AppListaItem), typeof(FSMEventosTransiciones),
                typeof(FSMEventosTransicionesLog), typeof(AppHistorialVersion), typeof(EventoLogistico));
        }

        public Task<int> EliminarGenericoAsync<T>(T item) where T : class, new()
        {
            // Finds the row by primary key and returns the number of rows deleted, 0 when none
            // matches.
            return _database.DeleteAsync(item);
        }

        public Task<int> GuardarGenericoAsync<T>(T item) where T : class, new()
        {
            // A plain insert: a row whose primary key already exists fails with a constraint error
            // instead of replacing the stored row.
            return _database.InsertAsync(item);
        }

        public Task<List<T>> ObtenerListaGenericaAsync<T>() where T : class, new()
        {
            return _database.Table<T>().ToListAsync();
        }

        /// <summary>
        /// Returns the number of rows changed; QueryAsync below maps result columns onto T's
        /// properties by name.
        /// </summary>
        public Task<int> EjecutarEscrituraSQL(string sql)
        {
            return _database.ExecuteAsync(sql);
        }

        public Task<List<T>> EjecutarLecturaSQL<T>(string sql) where T : class, new()
        {
            return _database.QueryAsync<T>(sql);
        }

        public Task<int> ActualizarGenericoAsync<T>(T item) where T : class, new()
        {
            // Updates the row with the same primary key and returns the affected count, 0 when
            // that key is absent.
            return _database.UpdateAsync(item);
        }

        /// <summary>
        /// Empties T's table but keeps the table itself; returns how many rows were deleted.
        /// </summary>
        public Task<int> TruncarTablaAsync<T>() where T : class, new()
        {
            return _database.DeleteAllAsync<T>();
        }
    }
}
