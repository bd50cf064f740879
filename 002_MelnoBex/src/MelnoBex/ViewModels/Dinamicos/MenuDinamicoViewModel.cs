/*
 * Drives one page of a menu built from server data. The constructor loads the entries for the
 * given menu id synchronously and then checks the stored trip data. If a certain menu id is
 * present, the trip keys are cleared; otherwise the trip number and route are read into
 * NumeroViaje and Ruta. The getters of those two properties add a label and show fallback text
 * when no value is set. NavegarCommand takes a five-value tuple and routes on its first value:
 * "Submenu" opens another MenuDinamicoView, "Formulario" opens a FormularioDinamicoView, and any
 * other value is passed as a route name to the navigation service. Each tap is logged to App
 * Center Analytics.
 */
using MelnoBex.Models.Dinamicos;
using MelnoBex.Services.Common;
using MelnoBex.Services.Dinamicos;
using MelnoBex.Views.Dinamicos;
using MelnoBex.Views.Popups;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using MelnoBex.ViewModels.Base;


namespace MelnoBex.ViewModels.Dinamicos
{
    public class MenuDinamicoViewModel : BaseViewModel
    {
        private string _numeroViaje;
        private string _ruta;
        private List<AppMenu> _appMenu;
        private readonly IMenuDinamicoService _dynamicMenuService;
        private readonly ISecureStorageService _secureStorageService;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// The setter stores the raw value, and the getter adds the label. For example, "123" is
        /// read back as "Transporte: 123", while null or empty gives the no-trip text.
        /// </summary>
        public string NumeroViaje
        {
            get
            {
                if (!string.IsNullOrEmpty(_numeroViaje))
                {
                    return "Transporte: " + _numeroViaje;
                }
                else
                {
                    return "Transporte: No tienes viaje activo.";
                }
            }
            set
            {
                _numeroViaje = value;
                OnPropertyChanged(nameof(NumeroViaje));
            }
        }
        /// <summary>
        /// Same pattern as NumeroViaje: a stored value gets the "Ruta: " prefix, and null or empty
        /// gives the fallback text.
        /// </summary>
        public string Ruta
        {
            get
            {
                if (!string.IsNullOrEmpty(_ruta))
                {
                    return "Ruta: " + _ruta;
                }
                else
                {
                    return "Ruta: No tienes un viaje activo.";
                }
            }
            set
            {
                _ruta = value;
                OnPropertyChanged(nameof(Ruta));
            }
        }
        public List<AppMenu> AppMenus
        {
            get
            {
                return _appMenu;
            }
            set
            {
                _appMenu = value;
                OnPropertyChanged(nameof(AppMenus));
            }
        }
        /// <summary>
        /// The tuple order is terminacion, menu id, menu title, current transition state id and the
        /// offline-registration flag, in the same order OnNavegar takes them.
        /// </summary>
        public IAsyncCommand<(string, int, string, int, string)> NavegarCommand { get; private set; }
        public MenuDinamicoViewModel(int idMenu)
        {
            // Any exception here is only reported to Crashes and construction still completes, so
            // the menu list, and the command if it was not yet created, can remain null.
            try
            {
                _dynamicMenuService = DependencyService.Get<IMenuDinamicoService>();
                _secureStorageService = DependencyService.Get<ISecureStorageService>();
                _navigationService = App.NavigationService;
                NavegarCommand = new AsyncCommand<(string terminacion, int idMenu, string tituloMenu, int idEstadoTransicionActual, string registraOffline)>(
                    async (parametros) => await OnNavegar(parametros.terminacion, parametros.idMenu, parametros.tituloMenu, parametros.idEstadoTransicionActual, parametros.registraOffline));
                // Blocks until the menu is loaded and copies it into a List. A service failure
                // surfaces as an AggregateException and goes to the catch below.
                _appMenu = Task.Run(async () => await _dynamicMenuService.ObtenerMenuPorIdAsync(idMenu)).Result.ToList();
                // Must run after _appMenu is assigned, because ObtenerViaje iterates over it.
                ObtenerViaje();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } });
            }
        }

        private async Task OnNavegar(string terminacion, int idMenu, string tituloMenu, int idEstadoTransicionActual, string registraOffline)
        {
            // The event name is the menu title plus " clicked"; for example, a title "Menu X" is
            // logged as "Menu X clicked".
            Analytics.TrackEvent(tituloMenu + " clicked", new Dictionary<string, string> {
                { "IdMenu", idMenu.ToString() },
                { "idEstadoTransicionActual", idEstadoTransicionActual.ToString() },
                { "terminacion", terminacion }
            });
            try
            {
                // The comparisons are exact and case-sensitive, so "submenu" falls through to the
                // navigation service as a route name.
                if (terminacion == "Submenu")
                    await Application.Current.MainPage.Navigation.PushAsync(new MenuDinamicoView(idMenu, tituloMenu));
                else if (terminacion == "Formulario")
                    await Application.Current.MainPage.Navigation.PushAsync(new FormularioDinamicoView(idMenu, idEstadoTransicionActual,registraOffline));
                else
                    await _navigationService.NavigateAsync(terminacion, true);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } });
            }
        }

        /// <summary>
        /// Declared async void and called from the constructor without being awaited. The storage
        /// reads finish after construction, and the labels update through change notification.
        /// </summary>
        private async void ObtenerViaje()
        {
            var eliminarDespachos = false;
            foreach (var appMenu in _appMenu)
            {
                // The loop stops at the first entry whose id is 1 or 58.
                if (appMenu.IdMenu == 1 || appMenu.IdMenu == 58)
                {
                    eliminarDespachos = true;
                    break;
                }
            }
            if (eliminarDespachos)
            {
                // After removal, NumeroViaje and Ruta are never set, so their getters keep
                // returning the no-trip text.
                _secureStorageService.Remove("manifiesto");
                _secureStorageService.Remove("codigoRuta");
            }
            else
            {
                // Reads the keys "manifiesto" and "ruta"; a missing key leaves the matching label
                // on its fallback text.
                NumeroViaje = await _secureStorageService.GetAsync("manifiesto");
                Ruta = await _secureStorageService.GetAsync("ruta");

            }
        }
    }
}
