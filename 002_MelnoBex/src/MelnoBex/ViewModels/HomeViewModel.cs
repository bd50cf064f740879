using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using MelnoBex.Models.Usuario;
using MelnoBex.Services.Common;
using MelnoBex.Services.Dinamicos;
using MelnoBex.Services.Folders;
using MelnoBex.Services.Operaciones;
using MelnoBex.Services.Usuarios;
using MelnoBex.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace MelnoBex.ViewModels
{
    /// <summary>
    /// Backs the home screen. It loads the user, app state, active trip and workday data once,
    /// during construction, so every bound property already has a value when the view first reads
    /// it.
    /// </summary>
    public class HomeViewModel : BaseViewModel
    {
        private readonly IHomeDinamicoService _homeDinamicoService;
        private readonly IUsuarioService _usuarioService;
        private readonly ITransporteService _transporteService;
        private readonly ISecureStorageService _secureStorageService;
        private readonly IFoldersCreation _foldersCreation;

        private Usuario _usuario;
        private AppEstado _estado;
        private DateTime _inicioJornada;
        private string _textoJornadaBtn;
        private Color _colorJornadaBtn;
        private bool _isTercero;
        private bool _isViajeActivo;
        private long _numeroViaje;
        private string _nombreRuta;
        private string _destino;
        private string _placaVehiculo;
        private string _placaTrailer;
        private DateTime _fechaProgramacion;

        public Usuario Usuario { get => _usuario; set { _usuario = value; OnPropertyChanged(nameof(Usuario)); } }
        public AppEstado Estado { get => _estado; set { _estado = value; OnPropertyChanged(nameof(Estado)); } }
        public DateTime InicioJornada { get => _inicioJornada; set { _inicioJornada = value; OnPropertyChanged(nameof(InicioJornada)); } }
        public string TextoJornadaBtn { get => _textoJornadaBtn; set { _textoJornadaBtn = value; OnPropertyChanged(nameof(TextoJornadaBtn)); } }
        public Color ColorJornadaBtn { get => _colorJornadaBtn; set { _colorJornadaBtn = value; OnPropertyChanged(nameof(ColorJornadaBtn)); } }
        public bool IsTercero { get => _isTercero; set { _isTercero = value; OnPropertyChanged(nameof(IsTercero)); } }
        public bool IsViajeActivo { get => _isViajeActivo; set { _isViajeActivo = value; OnPropertyChanged(nameof(IsViajeActivo)); } }
        public long NumeroViaje { get => _numeroViaje; set { _numeroViaje = value; OnPropertyChanged(nameof(NumeroViaje)); } }
        public string NombreRuta { get => _nombreRuta; set { _nombreRuta = value; OnPropertyChanged(nameof(NombreRuta)); } }
        public string Destino { get => _destino; set { _destino = value; OnPropertyChanged(nameof(Destino)); } }
        public string PlacaVehiculo { get => _placaVehiculo; set { _placaVehiculo = value; OnPropertyChanged(nameof(PlacaVehiculo)); } }
        public string PlacaTrailer { get => _placaTrailer; set { _placaTrailer = value; OnPropertyChanged(nameof(PlacaTrailer)); } }
        public DateTime FechaProgramacion { get => _fechaProgramacion; set { _fechaProgramacion = value; OnPropertyChanged(nameof(FechaProgramacion)); } }

        public ICommand VerDocumentosCommand { get; }
        public ICommand SincronizarDatosCommand { get; }

        /// <summary>
        /// Services come from DependencyService, so each one must be registered before this view
        /// model is created. The load is run through Task.Run and then waited on, so its awaits
        /// resume on the thread pool rather than on the caller's thread. If any step outside the
        /// try block throws, Wait() rethrows it as an AggregateException from this constructor.
        /// </summary>
        public HomeViewModel()
        {
            _homeDinamicoService = DependencyService.Get<IHomeDinamicoService>();
            _usuarioService = DependencyService.Get<IUsuarioService>();
            _transporteService = DependencyService.Get<ITransporteService>();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
            _foldersCreation = DependencyService.Get<IFoldersCreation>();

            // The second argument passed to NavigateAsync is handled by the navigation service.
            VerDocumentosCommand = new AsyncCommand(() => App.NavigationService.NavigateAsync("DocumentosDocuwareView", true));
            // Sync just forwards to the folders service. The view model keeps no state for it.
            SincronizarDatosCommand = new AsyncCommand(() => _foldersCreation.EnviarPeticionJson());

            // La vista lee el usuario, el estado y la jornada en su constructor
            Task.Run(async () => await CargarHome()).Wait();
        }

        /// <summary>
        /// The order matters: IsTercero depends on Usuario, and the transport query takes IsTercero
        /// as input.
        /// </summary>
        private async Task CargarHome()
        {
            Usuario = await _homeDinamicoService.ObtenerUsuarioAsync();
            // An empty NombreUsuario from the dynamic service triggers a fallback to the locally
            // stored user. If that also returns null, the first result is kept, so Usuario is
            // never replaced with null here.
            if (string.IsNullOrEmpty(Usuario.NombreUsuario))
                Usuario = await _usuarioService.ObtenerUsuarioLocal() ?? Usuario;
            // Estado is never null after this line. A missing state becomes a default AppEstado.
            Estado = await _homeDinamicoService.ObtenerEstadoActualAppAsync() ?? new AppEstado();
            // A null Cargo gives false. The comparison ignores case only through ToUpper. For
            // example, "Terceros" matches, but " TERCEROS" with a leading space does not.
            IsTercero = Usuario.Cargo?.ToUpper() == "TERCEROS";

            try
            {
                // A failure here is logged and does not stop the load. The trip properties then
                // keep their defaults: IsViajeActivo false, NumeroViaje 0, strings null.
                var transporte = await _transporteService.ObtenerTransporteActivoAsync(IsTercero);
                // A transport number of 0 means there is no active trip. Any other value,
                // including a negative one, counts as active.
                IsViajeActivo = transporte.NumeroTransporte != 0;
                NumeroViaje = transporte.NumeroTransporte;
                NombreRuta = transporte.NombreRuta;
                Destino = transporte.Destino;
                PlacaVehiculo = transporte.Placa;
                PlacaTrailer = transporte.PlacaTrailer;
                FechaProgramacion = transporte.FechaProgramacion;
            }
            catch (Exception ex)
            {
                // The report is tagged with the global user name so the crash can be traced to a
                // driver.
                Crashes.TrackError(ex, new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } });
            }

            var jornadas = await _homeDinamicoService.ObtenerHomePorIdAsync();
            var estadoUsuario = await _secureStorageService.GetObjectAsync<AppEstadoUsuario>("estadoUsuarioJson");
            // Only the exact string "1" marks the workday as active. A missing stored object,
            // null, or any other value means inactive.
            var jornadaActiva = estadoUsuario?.JornadaActiva == "1";
            // The workday start is taken from the first record returned. With no records, or a
            // null list, it falls back to the current device time.
            InicioJornada = jornadas?.Count > 0 ? jornadas[0].FechaInicioJornada : DateTime.Now;
            // The button text and color always change together, both driven by the same
            // jornadaActiva flag.
            TextoJornadaBtn = jornadaActiva ? "Finalizar jornada" : "Iniciar jornada";
            ColorJornadaBtn = Color.FromHex(jornadaActiva ? "#e80080" : "#1f2639");
        }
    }
}
