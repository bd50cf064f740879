/*
 * Bundle of every dynamic-configuration list: roles, menus, forms and their parameters, fields,
 * buttons, lists with their parameters and items, plus event transitions and their log. Each
 * element type is one of the tables MelnoBexDatabase creates, so each list maps onto one table.
 * Nothing here allocates the lists, so any list left unset is null.
 */
using System.Collections.Generic;
using MelnoBex.Models.Dinamicos;

namespace MelnoBex.Models.Security
{
    public class AppDinamica
    {
        public List<AppRoles> AppRolesMenus { get; set; }
        public List<AppMenu> AppMenus { get; set; }
        public List<AppFormularioDinamico> AppFormularios { get; set; }
        public List<AppFormularioParametro> AppFormularioParametros { get; set; }
        public List<AppCamposFormulario> AppCamposFormularios { get; set; }
        public List<AppBotonesFormulario> AppBotonesFormularios { get; set; }
        public List<AppLista> AppListas { get; set; }
        public List<AppListaDinamicaParametro> AppListaDinamicaParametros { get; set; }
        public List<AppListaItem> AppListaItems { get; set; }
        public List<FSMEventosTransiciones> AppEventosTransiciones { get; set; }
        public List<FSMEventosTransicionesLog> AppEventosTransicionesLog { get; set; }
    }
}
