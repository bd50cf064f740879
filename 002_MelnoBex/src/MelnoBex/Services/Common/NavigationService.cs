/*
 * Turns a page name into a Xamarin.Forms page by reflection. It then either wraps the page in a
 * new NavigationPage to serve as a root, or pushes it onto the main page's navigation stack.
 * CrearPagina looks in the assembly that holds App for a Page subclass under a namespace beginning
 * with MelnoBex.Views. If the page has a constructor taking one view model, it passes that
 * constructor a freshly created view model.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelnoBex.Services.Common
{
    public class NavigationService : INavigationService
    {
        public Page SetRootPage(string pageName)
        {
            return new NavigationPage(CrearPagina(pageName));
        }

        public async Task NavigateAsync(string pageName, bool animated)
        {
            await Application.Current.MainPage.Navigation.PushAsync(CrearPagina(pageName), animated);
        }

        // Busca la página por su nombre de clase en MelnoBex.Views.*; si la página recibe su view model, se lo crea.
        private static Page CrearPagina(string pageName)
        {
            // The short class name must match exactly, so "RegistrarseView" finds
            // MelnoBex.Views.Autenticacion.RegistrarseView; with two same-named pages, whichever
            // GetTypes lists first wins.
            var tipo = typeof(App).Assembly.GetTypes().FirstOrDefault(t => t.Name == pageName
                && t.Namespace != null && t.Namespace.StartsWith("MelnoBex.Views") && typeof(Page).IsAssignableFrom(t));
            // A name with no matching page ends here, such as a menu TipoTerminacion that
            // MasterView passes on; MasterView catches and logs the exception.
            if (tipo == null)
                throw new ArgumentException($"No existe la página {pageName}");

            // Only a constructor with exactly one parameter whose type name ends in ViewModel
            // qualifies; otherwise the parameterless constructor below is used.
            var constructor = tipo.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 1
                && c.GetParameters()[0].ParameterType.Name.EndsWith("ViewModel"));
            // The view model is built by Activator.CreateInstance, so it needs a public
            // parameterless constructor or this call throws.
            if (constructor != null)
                return (Page)constructor.Invoke(new[] { Activator.CreateInstance(constructor.GetParameters()[0].ParameterType) });
            return (Page)Activator.CreateInstance(tipo);
        }
    }
}
