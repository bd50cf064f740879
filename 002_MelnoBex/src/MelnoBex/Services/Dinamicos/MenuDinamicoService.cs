/*
 * Builds the menu entries shown to the signed-in user from the local AppMenu and AppRoles tables.
 * Top-level menus are filtered by the user's Cargo, and child menus are loaded with their roles
 * attached. ObtenerMenuPorIdAsync chooses which children of a parent to show from three inputs:
 * the user's workday and trip flags (from the backend when online, from secure storage when
 * offline), fixed menu ids, and the transitions the local state-machine log allows. It then keeps
 * only entries whose roles include the user's Cargo. Every read goes through IDatabaseLocalService
 * with SQL text built here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelnoBex.Models.Dinamicos;
using MelnoBex.Models.Operaciones;
using MelnoBex.Models.Usuario;
using MelnoBex.Services.Common;
using MelnoBex.Services.Usuarios;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelnoBex.Services.Dinamicos
{
    public class MenuDinamicoService: IMenuDinamicoService
    {
        private readonly ISecureStorageService _secureStorageService;
        private readonly IDatabaseLocalService _databaseLocalService;
        private readonly IUsuarioService _usuarioService;
        private readonly IHomeDinamicoService _homeDinamicoService;

        public MenuDinamicoService()
        {
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
            _databaseLocalService = DependencyService.Get<IDatabaseLocalService>();
            _usuarioService = DependencyService.Get<IUsuarioService>();
            _homeDinamicoService = DependencyService.Get<IHomeDinamicoService>();
        }

        public Task<int> GuardarAppMenuLocalAsync(AppMenu appMenu)
        {
            return _databaseLocalService.GuardarGenericoAsync<AppMenu>(appMenu);
        }

        /// <summary>
        /// The default query returns every row with IdMenuPadre = 0. A Cargo of conductor or
        /// terceros replaces it with active level-1 menus flagged AplicaPropios or AplicaTerceros.
        /// Cargo is lower-cased first, so "Conductor" also matches.
        /// </summary>
        public async Task<List<AppMenu>> ObtenerAppMenuAsync()
        {
            var user = await _usuarioService.ObtenerUsuarioLocal();

            string sql = "select * from AppMenu where IdMenuPadre = 0";

            if (user.Cargo.ToLower() == "conductor")
            {
                sql = "SELECT IdMenu, Nombre, Descripcion, Icono, TipoTerminacion, Nivel, Estado, UrlNextPage FROM AppMenu WHERE Estado = 1 and Nivel = 1 and AplicaPropios = 1";
            }

            if (user.Cargo.ToLower() == "terceros")
            {
                sql = "SELECT IdMenu, Nombre, Descripcion, Icono, TipoTerminacion, Nivel, Estado, UrlNextPage FROM AppMenu WHERE Estado = 1 and Nivel = 1 and AplicaTerceros = 1";
            }

            return await _databaseLocalService.EjecutarLecturaSQL<AppMenu>(sql);
        }

        public Task<List<AppMenu>> ObtenerAppMenuLocalAsync()
        {
            return _databaseLocalService.ObtenerListaGenericaAsync<AppMenu>();
        }

        /// <summary>
        /// Loads the active children of idMenu and attaches roles in two passes. The first runs a
        /// per-menu AppRoles query. The second reads the whole AppRoles table for each menu and
        /// filters it by IdMenu in memory. The second assignment overwrites the first, so the
        /// returned RolesMenu comes from the in-memory filter.
        /// </summary>
        public async Task<List<AppMenu>> ObtenerAppMenuPorIdPadreLocalAsync(int idMenu)
        {
            var appMenus = new List<AppMenu>();
            var appRoles = new List<AppRoles>();
            var user = await _usuarioService.ObtenerUsuarioLocal();

            // idMenu is an int, so interpolating it places a plain number in the SQL text.
            var sql = $"SELECT IdMenu,IdMenuPadre, Nombre, Descripcion, Icono, TipoTerminacion, Estado, Nivel, UrlNextPage, RegistraOffline FROM AppMenu WHERE IdMenuPadre = {idMenu} AND Estado = 1";
            var menus = await _databaseLocalService.EjecutarLecturaSQL<AppMenu>(sql);

            foreach(var menu in menus)
            {
                sql = $"select * from AppRoles where IdMenu = {menu.IdMenu}";
                appRoles = await _databaseLocalService.EjecutarLecturaSQL<AppRoles>(sql);
                menu.RolesMenu = appRoles;
                appMenus.Add(menu);
            }

            for (var i = 0; i < appMenus.Count; i++)
            {
                var roles = await _databaseLocalService.ObtenerListaGenericaAsync<AppRoles>();
                appMenus[i].RolesMenu = roles.FindAll(rol => rol.IdMenu == appMenus[i].IdMenu);
            }

            return appMenus;
        }

        public async Task<List<AppMenu>> ObtenerMenuPorIdAsync(int CodigoIdMenu)
        {
            
            var appMenus = new List<AppMenu>();
            var user = await _usuarioService.ObtenerUsuarioLocal();
            // Doubles single quotes so the user code can sit inside the quoted SQL literals below;
            // for example, ab'c becomes ab''c. A null CodigoUsuario stays null and is concatenated
            // as an empty string.
            var codigoUsuarioSql = user.CodigoUsuario?.Replace("'", "''");

            // Finds the next events allowed from each event in the user's transition log whose
            // FechaHoraFin is null or below 2000.
            var transicionesDisponibles = await _databaseLocalService.EjecutarLecturaSQL<FSMEventosTransiciones>("SELECT FSMEventosTransiciones.IdTransicionEvento, FSMEventosTransiciones.IdEventoActual, FSMEventosTransiciones.IdEventoProximoDisponible FROM FSMEventosTransiciones inner join FSMEventosTransicionesLog on FSMEventosTransicionesLog.IdEvento = FSMEventosTransiciones.IdEventoActual where FSMEventosTransicionesLog.IdUsuario = '" + codigoUsuarioSql + "' and (FSMEventosTransicionesLog.FechaHoraFin < 2000 or FSMEventosTransicionesLog.FechaHoraFin IS NULL)");
            AppEstadoUsuario estadoUsuario = new AppEstadoUsuario();

            // Online, the status comes from the backend. Offline, it comes from the
            // estadoUsuarioJson entry in secure storage.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                estadoUsuario = await _homeDinamicoService.ObtenerAppEstadoUsuario();
            }
            else
            {
                estadoUsuario = await _secureStorageService.GetObjectAsync<AppEstadoUsuario>("estadoUsuarioJson");
            }

            // EstadoActual is stamped as IdEstadoTransicionActual on every menu added by the flag
            // and transition rules below.
            var idEventoActual = estadoUsuario.EstadoActual;

            // For parent 55, every active child is shown when either the workday flag or the trip
            // flag is "1".
            if (CodigoIdMenu == 55)
            {
                if (estadoUsuario.JornadaActiva == "1" || estadoUsuario.ViajeActivo == "1")
                {
                    var menus = await ObtenerAppMenuPorIdPadreLocalAsync(55);

                    foreach (var menu in menus)
                    {
                        menu.IdEstadoTransicionActual = idEventoActual;
                        appMenus.Add(menu);
                    }
                }
            }

            // Parent 56 shows only child 20 while JornadaActiva is "1", and only child 19 while it
            // is "0". Any other value shows neither child from these two blocks.
            if (CodigoIdMenu == 56)
            {
                if (estadoUsuario.JornadaActiva == "1")
                {
                    var menus = await ObtenerAppMenuPorIdPadreLocalAsync(56);

                    foreach (var menu in menus)
                    {
                        if (menu.IdMenu == 20)
                        {
                            menu.IdEstadoTransicionActual = idEventoActual;
                            appMenus.Add(menu);
                        }
                    }
                }
            }

            if (CodigoIdMenu == 56)
            {
                if (estadoUsuario.JornadaActiva == "0")
                {
                    var menus = await ObtenerAppMenuPorIdPadreLocalAsync(56);

                    foreach (var menu in menus)
                    {
                        if (menu.IdMenu == 19)
                        {
                            menu.IdEstadoTransicionActual = idEventoActual;
                            appMenus.Add(menu);
                        }
                    }
                }
            }

            // Parent 53 shows all its active children, but only during an active workday.
            if (CodigoIdMenu == 53) 
            {
                if (estadoUsuario.JornadaActiva == "1")
                {
                    var menus = await ObtenerAppMenuPorIdPadreLocalAsync(53);

                    foreach (var menu in menus)
                    {
                        menu.IdEstadoTransicionActual = idEventoActual;
                        appMenus.Add(menu);
                    }
                }
            }

            // Parent 47 with an active trip shows only children 18 and 28 out of its active
            // children.
            if (CodigoIdMenu == 47)
            {
                if (estadoUsuario.ViajeActivo == "1")
                {
                    var listadoManifiestos = await _databaseLocalService.EjecutarLecturaSQL<EventoLogistico>("select NumeroManifiesto from EventoLogistico where NumeroDocumentoConductor = '" + codigoUsuarioSql + "' and NumeroManifiesto > 0 and NumeroManifiesto is not null and Estado = 'S' order by ID desc");
                    var menus = await ObtenerAppMenuPorIdPadreLocalAsync(47);

                    foreach (var menu in menus)
                    {
                        if (menu.IdMenu == 18)
                        {
                            menu.IdEstadoTransicionActual = idEventoActual;
                            appMenus.Add(menu);
                        }
                        if (menu.IdMenu == 28)
                        {
                            menu.IdEstadoTransicionActual = idEventoActual;
                            appMenus.Add(menu);
                        }
                    }
                }       
            }

            // The requested parent's children are loaded again for the steps below. For parents
            // 48, 70, 49, 75, 78, 52 and 54, every active child is added without conditions and
            // without stamping the current event.
            var menusHijos = await ObtenerAppMenuPorIdPadreLocalAsync(CodigoIdMenu);

            if (CodigoIdMenu == 48)
            {
                foreach (var menuHijo in menusHijos)
                {
                    appMenus.Add(menuHijo);
                }
            }
            if (CodigoIdMenu == 70)
            {
                foreach (var menuHijo in menusHijos)
                {
                    appMenus.Add(menuHijo);
                }
            }
            if (CodigoIdMenu == 49)
            {
                foreach (var menuHijo in menusHijos)
                {
                    appMenus.Add(menuHijo);
                }
            }
            if (CodigoIdMenu == 75)
            {
                foreach (var menuHijo in menusHijos)
                {
                    appMenus.Add(menuHijo);
                }
            }
            if (CodigoIdMenu == 78)
            {
                foreach (var menuHijo in menusHijos)
                {
                    appMenus.Add(menuHijo);
                }
            }
            if (CodigoIdMenu == 52)
            {
                foreach (var menuHijo in menusHijos)
                {
                    appMenus.Add(menuHijo);
                }
            }
            if (CodigoIdMenu == 54)
            {
                foreach (var menuHijo in menusHijos)
                {
                    appMenus.Add(menuHijo);
                }
            }

            // For every open transition, a child whose IdMenu equals IdEventoProximoDisponible is
            // added. For example, a transition to 18 adds child 18 of parent 47 whether or not the
            // trip flag is set. Children of 55 and 56 are skipped here, so those two parents
            // depend only on the flag rules above.
            if (transicionesDisponibles.Count > 0)
            {
                foreach (var transicion in transicionesDisponibles)
                {
                    foreach (var menuHijo in menusHijos)
                    {
                        if (transicion.IdEventoProximoDisponible == menuHijo.IdMenu)
                        {
                            if (menuHijo.IdMenuPadre != 56 && menuHijo.IdMenuPadre != 55)
                            {
                                menuHijo.IdEstadoTransicionActual = idEventoActual;
                                appMenus.Add(menuHijo);
                            }
                        }
                    }
                }
            }

            // Each entry in appMenus is added at most once, however many of its roles match. A
            // role matches when its Nombre equals the user's Cargo, ignoring case.
            var appMenusFilter = new List<AppMenu>();

            foreach (var menu in appMenus)
            {
                var agregado = false;

                foreach (var rol in menu.RolesMenu)
                {
                    if (!agregado && rol.Nombre.ToLower() == user.Cargo.ToLower())
                    {
                        appMenusFilter.Add(menu);
                        agregado = true;
                    }
                }
            }

            // If no entry has a matching role, the unfiltered list is returned, so a user whose
            // Cargo appears in no role still sees the menus chosen above. An empty list stays
            // empty.
            if (appMenusFilter.Count > 0)
            {
                return appMenusFilter;
            }

            return appMenus;
        }
    }
}
