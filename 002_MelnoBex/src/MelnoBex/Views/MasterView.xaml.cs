/*
 * Acts as the app's master-detail shell. The constructor registers the page as App.Master, shows
 * HomeView inside a NavigationPage as the detail and starts loading the side menu. A tapped item
 * closes the side panel and opens a submenu page, a dynamic form or a page named by its
 * TipoTerminacion. Errors go to App Center Crashes tagged with the user name, and logging out
 * replaces the whole main page with a login page.
 */
using System;
using System.Collections.Generic;
using MelnoBex.Models.Dinamicos;
using MelnoBex.Services.Autenticacion;
using MelnoBex.Services.Dinamicos;
using MelnoBex.Views.Autenticacion;
using MelnoBex.Views.Dinamicos;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterView : MasterDetailPage
    {
        public MasterView()
        {
            InitializeComponent();
            App.Master = this;
            Detail = new NavigationPage(new HomeView());
            // CargarMenu is async void, so the constructor returns before the menu arrives and
            // ItemsSource is filled later.
            CargarMenu();
        }

        private async void CargarMenu()
        {
            try
            {
                lvMenu.ItemsSource = await DependencyService.Get<IMenuDinamicoService>().ObtenerAppMenuAsync();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } });
            }
        }

        private async void lvMenu_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var menu = e.Item as AppMenu;
            IsPresented = false;
            try
            {
                // These are exact, case-sensitive matches. Any other TipoTerminacion is taken as a
                // page class name, which CrearPagina must find or it throws into the catch below.
                if (menu.TipoTerminacion == "Submenu")
                    await Application.Current.MainPage.Navigation.PushAsync(new MenuDinamicoView(menu.IdMenu, menu.Nombre));
                else if (menu.TipoTerminacion == "Formulario")
                    await Application.Current.MainPage.Navigation.PushAsync(new FormularioDinamicoView(menu.IdMenu, menu.IdEstadoTransicionActual, menu.RegistraOffline));
                else
                    await App.NavigationService.NavigateAsync(menu.TipoTerminacion, true);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } });
            }
        }

        private void btnCerrarSesion_Clicked(object sender, EventArgs e)
        {
            DependencyService.Get<IAutenticacionService>().Logout();
            Application.Current.MainPage = new NavigationPage(new LoginView());
        }
    }
}
