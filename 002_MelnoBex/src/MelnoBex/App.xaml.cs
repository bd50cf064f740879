/*
 * Application object that loads its XAML resources and creates the shared navigation service. It
 * registers every service interface with its implementation in the Xamarin.Forms
 * DependencyService, then starts on a LoginView. Registration runs in the constructor before
 * MainPage is set, so any page or service that calls DependencyService.Get during startup finds
 * its implementation. Nothing here sets Master.
 */
using MelnoBex.Services.Autenticacion;
using MelnoBex.Services.Common;
using MelnoBex.Services.Dinamicos;
using MelnoBex.Services.Folders;
using MelnoBex.Services.Network;
using MelnoBex.Services.Operaciones;
using MelnoBex.Services.Usuarios;
using MelnoBex.Views;
using MelnoBex.Views.Autenticacion;
using Xamarin.Forms;

namespace MelnoBex
{
    public partial class App : Application
    {
        public static INavigationService NavigationService { get; private set; }
        public static MasterView Master { get; set; }
        public bool FirstOpenFlag { get; set; }

        public App()
        {
            InitializeComponent();
            // Starts true on every launch; nothing in this class resets it.
            FirstOpenFlag = true;
            // Static, so the instance is shared app-wide and is replaced whenever a new App is
            // constructed.
            NavigationService = new NavigationService();

            // DependencyService.Get creates each implementation lazily and by default hands out
            // one shared instance per interface, so a service's fields persist across pages.
            DependencyService.Register<IHttpService, HttpService>();
            DependencyService.Register<IApiService, ApiService>();
            DependencyService.Register<ISecureStorageService, SecureStorageService>();
            DependencyService.Register<IDatabaseLocalService, DatabaseLocalService>();
            DependencyService.Register<ICamaraService, CamaraService>();
            DependencyService.Register<IPermisosService, PermisosService>();
            DependencyService.Register<IDocuwareService, DocuwareService>();
            DependencyService.Register<IGeolocationService, GeolocationService>();
            DependencyService.Register<IAutenticacionService, AutenticacionService>();
            DependencyService.Register<IUsuarioService, UsuarioService>();
            DependencyService.Register<IHomeDinamicoService, HomeDinamicoService>();
            DependencyService.Register<IMenuDinamicoService, MenuDinamicoService>();
            DependencyService.Register<IAppDinamicaService, AppDinamicaService>();
            DependencyService.Register<IFormularioDinamicoService, FormularioDinamicoService>();
            DependencyService.Register<ITransporteService, TransporteService>();
            DependencyService.Register<IEnturnamientoService, EnturnamientoService>();
            DependencyService.Register<IEventosLogisticosService, EventosLogisticosService>();
            DependencyService.Register<INotificacionService, NotificacionService>();
            DependencyService.Register<INetworkHelper, NetworkHelper>();
            DependencyService.Register<IFoldersCreation, FoldersCreation>();

            // Wrapping in a NavigationPage gives LoginView a navigation stack that later pages can
            // be pushed onto.
            MainPage = new NavigationPage(new LoginView());
        }
    }
}
