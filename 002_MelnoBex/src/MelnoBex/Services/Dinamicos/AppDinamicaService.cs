/*
 * Keeps the app's locally stored dynamic menus, forms, fields, buttons, lists, roles and
 * state-transition logs in step with the server, checks the store for a newer app build, and syncs
 * state-transition logs. VerificarVersionAppDinamica does most of the work. It runs only with
 * internet access, and only while the app's first-open flag is set does it read the store page,
 * compare the published version with the installed one and offer the update. Whenever the network
 * check passes, it asks the API for the current definition version. If that version is not in
 * local history, it empties every related table, stores the version record and refills the tables
 * through the private Guardar* helpers, which run concurrently. ActualizarEstadoAppAsync
 * separately pulls transition log entries and closes any open local entries before inserting new
 * ones.
 */
using MelnoBex.Models.Dinamicos;
using MelnoBex.Models.Security;
using MelnoBex.Services.Common;
using Microsoft.AppCenter.Crashes;
using Plugin.StoreInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelnoBex.Services.Dinamicos
{
    public class AppDinamicaService : IAppDinamicaService
    {
        private readonly IApiService _apiService;
        private readonly ISecureStorageService _secureStorageService;
        private readonly IDatabaseLocalService _databaseLocalService;
        /// <summary>
        /// Counts consecutive failures of the store check. It lives on the instance, so retries
        /// made by the recursive call add to the same count, and it is set back to 0 after the
        /// third failure or when the user accepts the update.
        /// </summary>
        private int intentos;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Dependencies come from the Xamarin.Forms DependencyService and the static
        /// App.NavigationService, so the instance can be built before any of them is registered,
        /// but later calls need them registered.
        /// </summary>
        public AppDinamicaService()
        {
            _apiService = DependencyService.Get<IApiService>();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
            _databaseLocalService = DependencyService.Get<IDatabaseLocalService>();
            _navigationService = App.NavigationService;
        }
        public async Task<bool> ObtenerAppDinamicaAsync()
        {
            await _apiService.GetAsync<List<AppDinamica>>("AppV3/AppDinamica/ObtenerAppDinamica");

            return true;
        }
        /// <summary>
        /// Upserts each incoming menu by IdMenu. A null or empty list is skipped before any local
        /// read.
        /// </summary>
        private async Task GuardarMenus(List<AppMenu> appMenu)
        {
            if (appMenu != null && appMenu.Count > 0)
            {
                // The local list is read once before the loop, so an IdMenu repeated within the
                // incoming list is not seen as existing and goes to the insert call both times.
                List<AppMenu> menusLocales = await _databaseLocalService.ObtenerListaGenericaAsync<AppMenu>();

                foreach (AppMenu menu in appMenu)
                {
                    // Matching is by IdMenu alone. A match takes the update path; otherwise the
                    // menu is inserted.
                    if (menusLocales.Any(item => item.IdMenu == menu.IdMenu))
                    {
                        await _databaseLocalService.ActualizarGenericoAsync<AppMenu>(menu);
                    }
                    else
                    {
                        await _databaseLocalService.GuardarGenericoAsync<AppMenu>(menu);
                    }
                }
            }
        }
        /// <summary>
        /// Same upsert pattern as GuardarMenus, keyed by IdFormulario, and also skipping null or
        /// empty input.
        /// </summary>
        private async Task GuardarFormularios(List<AppFormularioDinamico> appFormulariosDinamicos)
        {
            if (appFormulariosDinamicos != null && appFormulariosDinamicos.Count > 0)
            {
                List<AppFormularioDinamico> formulariosLocales = await _databaseLocalService.ObtenerListaGenericaAsync<AppFormularioDinamico>();

                foreach (AppFormularioDinamico item in appFormulariosDinamicos)
                {
                    if (formulariosLocales.Any(form => form.IdFormulario == item.IdFormulario))
                    {
                        await _databaseLocalService.ActualizarGenericoAsync<AppFormularioDinamico>(item);
                    }
                    else
                    {
                        await _databaseLocalService.GuardarGenericoAsync<AppFormularioDinamico>(item);
                    }
                }
            }
        }
        /// <summary>
        /// Same upsert pattern keyed by IdCampo. Null or empty input writes nothing.
        /// </summary>
        private async Task GuardarCamposFormulario(List<AppCamposFormulario> appCamposFormulario)
        {
            if (appCamposFormulario != null && appCamposFormulario.Count > 0)
            {
                List<AppCamposFormulario> camposLocales = await _databaseLocalService.ObtenerListaGenericaAsync<AppCamposFormulario>();

                foreach (AppCamposFormulario campo in appCamposFormulario)
                {
                    if (camposLocales.Any(camp => camp.IdCampo == campo.IdCampo))
                    {
                        await _databaseLocalService.ActualizarGenericoAsync<AppCamposFormulario>(campo);
                    }
                    else
                    {
                        await _databaseLocalService.GuardarGenericoAsync<AppCamposFormulario>(campo);
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the three helpers above, only null is skipped, so an empty list still triggers
        /// one local read and then writes nothing.
        /// </summary>
        private async Task GuardarParametrosFormulario(List<AppFormularioParametro> appFormularioParametro)
        {
            if (appFormularioParametro != null)
            {
                List<AppFormularioParametro> parametrosLocales = await _databaseLocalService.ObtenerListaGenericaAsync<AppFormularioParametro>();

                foreach (AppFormularioParametro item in appFormularioParametro)
                {
                    if (parametrosLocales.Any(param => param.IdParametro == item.IdParametro))
                    {
                        await _databaseLocalService.ActualizarGenericoAsync<AppFormularioParametro>(item);
                    }
                    else
                    {
                        await _databaseLocalService.GuardarGenericoAsync<AppFormularioParametro>(item);
                    }
                }
            }

        }
        /// <summary>
        /// Upserts buttons keyed by IdBoton. Only null input is skipped.
        /// </summary>
        private async Task GuardarBotonesFormulario(List<AppBotonesFormulario> appBotonesFormulario)
        {
            if (appBotonesFormulario != null)
            {
                List<AppBotonesFormulario> botonesLocales = await _databaseLocalService.ObtenerListaGenericaAsync<AppBotonesFormulario>();

                foreach (AppBotonesFormulario item in appBotonesFormulario)
                {
                    if (botonesLocales.Any(boton => boton.IdBoton == item.IdBoton))
                    {
                        await _databaseLocalService.ActualizarGenericoAsync<AppBotonesFormulario>(item);
                    }
                    else
                    {
                        await _databaseLocalService.GuardarGenericoAsync<AppBotonesFormulario>(item);
                    }
                }
            }

        }
        /// <summary>
        /// Upserts lists keyed by IdLista. Only null input is skipped.
        /// </summary>
        private async Task GuardarCampoLista(List<AppLista> appListas)
        {
            if (appListas != null)
            {
                List<AppLista> listasLocales = await _databaseLocalService.ObtenerListaGenericaAsync<AppLista>();

                foreach (AppLista item in appListas)
                {
                    if (listasLocales.Any(lista => lista.IdLista == item.IdLista))
                    {
                        await _databaseLocalService.ActualizarGenericoAsync<AppLista>(item);
                    }
                    else
                    {
                        await _databaseLocalService.GuardarGenericoAsync<AppLista>(item);
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing without internet access. The store check and the definition sync run in
        /// sequence, and an exception from the store check is caught, so it does not stop the
        /// definition sync that follows.
        /// </summary>
        public async Task VerificarVersionAppDinamica()
        {
            AppDinamica appDinamica;

            if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    // The store check runs only while FirstOpenFlag is true. The flag is cleared
                    // after a completed check, whether or not an update was found, so later calls
                    // go straight to the definition sync.
                    if (((App)Application.Current).FirstOpenFlag)
                    {
                        string currentVersionNumber = CrossStoreInfo.Current.InstalledVersionNumber;
                        // The store URL comes from the store plugin, and the raw HTML of that page
                        // is downloaded and parsed with HtmlAgilityPack.
                        var appInfo = await CrossStoreInfo.Current.GetAppInfo();
                        using HttpClient myClient = new HttpClient();
                        var htmlTienda = await myClient.GetStringAsync(new Uri(appInfo.StoreUrl));
                        var document = new HtmlAgilityPack.HtmlDocument();
                        document.LoadHtml(htmlTienda);
                        // Takes the first script node whose text contains the AF_initDataCallback
                        // call for key ds:5. If no node matches, First throws and the catch block
                        // below handles the retry.
                        var scriptDatos = document.DocumentNode.Descendants().Where(n => n.Name == "script" && n.InnerText.Contains("AF_initDataCallback({key: 'ds:5'")).ToArray().First().InnerText;
                        var motorJs = new Jurassic.ScriptEngine();
                        // Only the bracketed array after "data:" is handed to the Jurassic engine,
                        // as a string global, so the JavaScript JSON.parse can index into it.
                        motorJs.SetGlobalValue("datos", ExtraerArregloDatos(scriptDatos));
                        // The version text sits at a fixed nested position in the parsed array.
                        // Any change in that page layout makes this throw or yield a value that
                        // Version.Parse rejects, and both cases go to the catch block.
                        var newVersion = motorJs.Evaluate("JSON.parse(datos)[1][2][140][0][0][0]");
                        var versionStore = string.Format("{0}", newVersion);
                        // Version.Parse compares component by component and numerically, so a
                        // store value of 1.2.10 counts as newer than an installed 1.2.9, even
                        // though a string comparison would order them the other way.
                        if (Version.Parse(versionStore) > Version.Parse(currentVersionNumber))
                        {
                            // DisplayAlert returns true only when the "Actualizar" button is
                            // pressed. Choosing "Ver más tarde" just falls through to clearing the
                            // flag.
                            if (await App.Current.MainPage.DisplayAlert("Información", "Hay una nueva version disponible de la aplicación", "Actualizar", "Ver más tarde"))
                            {
                                intentos = 0;
                                ((App)Xamarin.Forms.Application.Current).FirstOpenFlag = false;
                                await CrossStoreInfo.Current.OpenAppInStore();
                            }
                        }
                        ((App)Xamarin.Forms.Application.Current).FirstOpenFlag = false;
                    }
                }
                catch (Exception ex)
                {
                    // The failure is reported to App Center Crashes along with the current user
                    // name as a custom property.
                    Dictionary<string, string> properties = new Dictionary<string, string>
                    {
                                { "Usuario", GlobalSettings.UserName }
                    };
                    Crashes.TrackError(ex, properties);
                    // Worked trace: the first failure sets the count to 1 and the second to 2, and
                    // each of those waits one second and calls this method again. The third
                    // failure sets it to 3, clears FirstOpenFlag so the store is not checked
                    // again, and resets the count to 0.
                    intentos++;
                    if (intentos < 3)


                    {
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        // The retry re-enters the whole method, including the definition sync
                        // below. When it returns, the outer call continues to its own sync as
                        // well.
                        await VerificarVersionAppDinamica();
                    }
                    else if (intentos == 3)
                    {
                        ((App)Xamarin.Forms.Application.Current).FirstOpenFlag = false;
                        intentos = 0;
                    }
                }
                // Only one version record is requested. A full reload happens when its IdVersion
                // is missing from the local history table.
                AppHistorialVersion versionAppDinamica = await _apiService.GetAsync<AppHistorialVersion>("AppV3/AppDinamica/ObtenerVersionesAppDinamica");
                List<AppHistorialVersion> appHistorialVersion = await _databaseLocalService.ObtenerListaGenericaAsync<AppHistorialVersion>();

                if (versionAppDinamica != null && !appHistorialVersion.Any(version => version.IdVersion == versionAppDinamica.IdVersion))
                {
                    string userName = await _secureStorageService.GetAsync("userName");

                    // The definition is requested for the user name held in secure storage, so it
                    // is specific to that user.
                    appDinamica = await _apiService.GetAsync<AppDinamica>($"AppV3/AppDinamica/ObtenerAppDinamica?idUsuario={userName}");


                    if (appDinamica != null)
                    {
                        // All twelve tables, including the version history, are truncated
                        // concurrently. Because this happens only after a non-null definition has
                        // arrived, a failed download leaves the existing data in place.
                        var truncateTables = new List<Task>
                    {
                        _databaseLocalService.TruncarTablaAsync<AppRoles>(),
                        _databaseLocalService.TruncarTablaAsync<AppMenu>(),
                        _databaseLocalService.TruncarTablaAsync<AppFormularioDinamico>(),
                        _databaseLocalService.TruncarTablaAsync<AppFormularioParametro>(),
                        _databaseLocalService.TruncarTablaAsync<AppCamposFormulario>(),
                        _databaseLocalService.TruncarTablaAsync<AppBotonesFormulario>(),
                        _databaseLocalService.TruncarTablaAsync<AppLista>(),
                        _databaseLocalService.TruncarTablaAsync<AppListaDinamicaParametro>(),
                        _databaseLocalService.TruncarTablaAsync<AppListaItem>(),
                        _databaseLocalService.TruncarTablaAsync<FSMEventosTransiciones>(),
                        _databaseLocalService.TruncarTablaAsync<FSMEventosTransicionesLog>(),
                        _databaseLocalService.TruncarTablaAsync<AppHistorialVersion>()
                    };

                        await Task.WhenAll(truncateTables);

                        // Writing the new version record right after truncation is what stops the
                        // next call from reloading the same version.
                        await _databaseLocalService.GuardarGenericoAsync<AppHistorialVersion>(versionAppDinamica);

                        // Because the tables were just emptied, each helper's local read returns
                        // nothing, so every incoming record goes through the insert path. The
                        // helpers run concurrently against the local database service.
                        var tareas = new List<Task>
                    {
                        GuardarRolesMenus(appDinamica.AppRolesMenus),
                        GuardarMenus(appDinamica.AppMenus),
                        GuardarFormularios(appDinamica.AppFormularios),
                        GuardarParametrosFormulario(appDinamica.AppFormularioParametros),
                        GuardarCamposFormulario(appDinamica.AppCamposFormularios),
                        GuardarBotonesFormulario(appDinamica.AppBotonesFormularios),
                        GuardarCampoLista(appDinamica.AppListas),
                        GuardarParametrosListas(appDinamica.AppListaDinamicaParametros),
                        GuardarItemsLista(appDinamica.AppListaItems),
                        GuardarEventosTransiciones(appDinamica.AppEventosTransiciones),
                        GuardarEventosTransicionesLog(appDinamica.AppEventosTransicionesLog),
                    };

                        // Once every table is refilled, the main page is replaced with the
                        // MasterView root. This needs _navigationService to be the concrete
                        // NavigationService, because of the cast.
                        await Task.WhenAll(tareas);
                        ((App)Application.Current).MainPage = ((NavigationService)_navigationService).SetRootPage("MasterView");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first balanced bracket block after "data:". For example, from
        /// data:[1,"a]",[2]], sideChannel the depth goes 1, stays 1 across the quoted "a]", rises
        /// to 2 at [2], then falls back to 0 at the final bracket, giving [1,"a]",[2]].
        /// </summary>
        private static string ExtraerArregloDatos(string script)
        {
            int inicio = script.IndexOf("data:", StringComparison.Ordinal);
            // IndexOf throws for a negative start index, so a missing "data:" is carried through
            // as -1 instead of being passed as the start position.
            inicio = inicio < 0 ? -1 : script.IndexOf('[', inicio);
            if (inicio < 0)
            {
                throw new FormatException("No se encontraron datos de la tienda.");
            }
            int profundidad = 0;
            bool enCadena = false;
            char comilla = '\0';
            for (int i = inicio; i < script.Length; i++)
            {
                char c = script[i];
                if (enCadena)
                {
                    // A backslash inside a string skips the next character, so an escaped quote
                    // does not end the string and an escaped bracket is not counted.
                    if (c == '\\') i++;
                    else if (c == comilla) enCadena = false;
                }
                else if (c == '"' || c == '\'')
                {
                    // Either quote character opens a string, but only the same character closes
                    // it, so a ' inside a "-quoted string is ignored.
                    enCadena = true;
                    comilla = c;
                }
                else if (c == '[') profundidad++;
                else if (c == ']' && --profundidad == 0) return script.Substring(inicio, i - inicio + 1);
            }
            // Reached when the brackets never return to depth 0 before the text ends.
            throw new FormatException("Datos de la tienda incompletos.");
        }

        /// <summary>
        /// Upserts log entries keyed by IdEventoTransaccion. Only null input is skipped.
        /// </summary>
        private async Task GuardarEventosTransicionesLog(List<FSMEventosTransicionesLog> appEventosTransicionesLog)
        {
            if (appEventosTransicionesLog != null)
            {
                List<FSMEventosTransicionesLog> eventosTransicionesLocales = await _databaseLocalService.ObtenerListaGenericaAsync<FSMEventosTransicionesLog>();

                foreach (FSMEventosTransicionesLog item in appEventosTransicionesLog)
                {
                    if (eventosTransicionesLocales.Any(evento => evento.IdEventoTransaccion == item.IdEventoTransaccion))
                    {
                        await _databaseLocalService.ActualizarGenericoAsync<FSMEventosTransicionesLog>(item);
                    }
                    else
                    {
                        await _databaseLocalService.GuardarGenericoAsync<FSMEventosTransicionesLog>(item);
                    }
                }
            }
        }

        /// <summary>
        /// Upserts transitions keyed by IdTransicionEvento. Only null input is skipped.
        /// </summary>
        private async Task GuardarEventosTransiciones(List<FSMEventosTransiciones> appEventosTransiciones)
        {
            if (appEventosTransiciones != null)
            {
                List<FSMEventosTransiciones> eventosTransicionesLocales = await _databaseLocalService.ObtenerListaGenericaAsync<FSMEventosTransiciones>();

                foreach (FSMEventosTransiciones item in appEventosTransiciones)
                {
                    if (eventosTransicionesLocales.Any(evento => evento.IdTransicionEvento == item.IdTransicionEvento))
                    {
                        await _databaseLocalService.ActualizarGenericoAsync<FSMEventosTransiciones>(item);
                    }
                    else
                    {
                        await _databaseLocalService.GuardarGenericoAsync<FSMEventosTransiciones>(item);
                    }
                }
            }
        }

        /// <summary>
        /// Upserts list items keyed by IdItem. Only null input is skipped.
        /// </summary>
        private async Task GuardarItemsLista(List<AppListaItem> appListaItems)
        {
            if (appListaItems != null)
            {
                List<AppListaItem> itemsListasLocales = await _databaseLocalService.ObtenerListaGenericaAsync<AppListaItem>();

                foreach (AppListaItem item in appListaItems)
                {
                    if (itemsListasLocales.Any(param => param.IdItem == item.IdItem))
                    {
                        await _databaseLocalService.ActualizarGenericoAsync<AppListaItem>(item);
                    }
                    else
                    {
                        await _databaseLocalService.GuardarGenericoAsync<AppListaItem>(item);
                    }
                }
            }
        }

        /// <summary>
        /// Upserts list parameters keyed by IdParametro. Only null input is skipped.
        /// </summary>
        private async Task GuardarParametrosListas(List<AppListaDinamicaParametro> appListaDinamicaParametros)
        {
            if (appListaDinamicaParametros != null)
            {
                List<AppListaDinamicaParametro> parametrosLocales = await _databaseLocalService.ObtenerListaGenericaAsync<AppListaDinamicaParametro>();

                foreach (AppListaDinamicaParametro item in appListaDinamicaParametros)
                {
                    if (parametrosLocales.Any(param => param.IdParametro == item.IdParametro))
                    {
                        await _databaseLocalService.ActualizarGenericoAsync<AppListaDinamicaParametro>(item);
                    }
                    else
                    {
                        await _databaseLocalService.GuardarGenericoAsync<AppListaDinamicaParametro>(item);
                    }
                }
            }
        }

        /// <summary>
        /// Upserts roles keyed by Id. Only null input is skipped.
        /// </summary>
        private async Task GuardarRolesMenus(List<AppRoles> appRolesMenus)
        {
            if (appRolesMenus != null)
            {
                List<AppRoles> rolesLocales = await _databaseLocalService.ObtenerListaGenericaAsync<AppRoles>();

                foreach (AppRoles item in appRolesMenus)
                {
                    if (rolesLocales.Any(rol => rol.Id == item.Id))
                    {
                        await _databaseLocalService.ActualizarGenericoAsync<AppRoles>(item);
                    }
                    else
                    {
                        await _databaseLocalService.GuardarGenericoAsync<AppRoles>(item);
                    }
                }
            }
        }


        /// <summary>
        /// Pulls the user's transition log entries from the API when online. Entries already known
        /// locally are updated. Any new entry first closes every open local entry and is then
        /// inserted.
        /// </summary>
        public async Task ActualizarEstadoAppAsync()
        {
            string userName;

            if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                userName = await _secureStorageService.GetAsync("userName");
                List<FSMEventosTransicionesLog> nuevaTransicion = await _apiService.GetAsync<List<FSMEventosTransicionesLog>>($"AppV3/AppDinamica/ObtenerEventoTransicion?idUsuario={userName}");

                if (nuevaTransicion != null)
                {
                    List<FSMEventosTransicionesLog> eventosTransicionesLocales = await _databaseLocalService.ObtenerListaGenericaAsync<FSMEventosTransicionesLog>();

                    foreach (FSMEventosTransicionesLog item in nuevaTransicion)

                    {
                        // The local list is read once, before the loop, so entries inserted
                        // earlier in this same batch are not in it.
                        FSMEventosTransicionesLog estadoActual = eventosTransicionesLocales.FirstOrDefault(evento => evento.IdEventoTransaccion == item.IdEventoTransaccion);

                        // A known entry with a non-negative IdEventoTransaccion is updated in
                        // place. An unknown entry, or one whose local id is negative, is treated
                        // as a new transition.
                        if (estadoActual != null && estadoActual.IdEventoTransaccion >= 0)
                        {
                            await _databaseLocalService.ActualizarGenericoAsync<FSMEventosTransicionesLog>(item);
                        }
                        else
                        {
                            // Every local entry without an end time is stamped with the current
                            // UTC time. Because this changes the in-memory objects, a second new
                            // entry in the same batch finds none of them still open and closes
                            // nothing more.
                            foreach (FSMEventosTransicionesLog log in eventosTransicionesLocales.Where(transicion => transicion.FechaHoraFin == null))
                            {
                                log.FechaHoraFin = DateTime.UtcNow;
                                await _databaseLocalService.ActualizarGenericoAsync<FSMEventosTransicionesLog>(log);
                            }

                            // The new entry is inserted as received, so whether it stays open
                            // depends on the FechaHoraFin value the server sent.
                            await _databaseLocalService.GuardarGenericoAsync<FSMEventosTransicionesLog>(item);
                        }
                    }//foreach

                }
            }//if(connectivity)
        }
    }
}
