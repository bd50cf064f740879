/*
 * Backs a maintenance failure-report screen. Photo commands collect image paths from the camera
 * service into ImagenesPahtsList and keep the carousel's visibility in step with how many paths
 * there are. On save, the bound notes, mileage and four picker selections are combined with values
 * from secure storage, the device location and its placemark into one event, and the event is
 * serialized to JSON. If the connection check passes, the JSON is posted to the API; otherwise it
 * is written to a local file. Every path shows a popup and then pops the current page, and the
 * loading dialog is hidden in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MelnoBex.Helpers;
using MelnoBex.Models.Dinamicos;
using MelnoBex.Models.Operaciones;
using MelnoBex.Services.Common;
using MelnoBex.Services.Network;
using MelnoBex.ViewModels.Base;
using MelnoBex.Views.Popups.NotificacionesApp;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelnoBex.ViewModels.Mantenimiento
{
    public class ReporteFallaViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for carousel visibility; each change to the photo list sets it to whether
        /// the list has any entries.
        /// </summary>
        private bool _isVisibleAdjuntosCarrusel;

        public bool IsVisibleAdjuntosCarrusel
        {
            get { return _isVisibleAdjuntosCarrusel; }
            set
            {
                _isVisibleAdjuntosCarrusel = value;
                OnPropertyChanged("IsVisibleAdjuntosCarrusel");
            }
        }
        /// <summary>
        /// Paths of attached images in the order they were added; each one becomes one attachment
        /// when saving. Adding does not check for duplicates, and Remove deletes only the first
        /// matching entry.
        /// </summary>
        public ObservableCollection<string> ImagenesPahtsList { get; set; }

        #region servicios

        readonly IApiService _apiService;
        private readonly ISecureStorageService _secureStorageService;
        private readonly INavigationService _navigationService;

        #endregion

        #region atributos

        private string _observaciones;


        private string _kms;

        private AppListaItem _pickersistema;


        private AppListaItem _pickersubsistema;


        private AppListaItem _pickercomponente;


        private AppListaItem _pickerfallo;

        /// <summary>
        /// Documents folder where reports that could not be sent are written as JSON files.
        /// </summary>
        private static string DEFAULTPATH = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        #endregion

        #region propiedades

        public string Observaciones { get => _observaciones; set { _observaciones = value; OnPropertyChanged("Observaciones"); }}

        public string Kms { get => _kms; set { _kms = value; OnPropertyChanged("Kms"); } }
        public AppListaItem PickerSistema { get => _pickersistema; set { _pickersistema = value; OnPropertyChanged("PickerSistema"); } }
       
        public AppListaItem PickerSubsistema { get => _pickersubsistema; set { _pickersubsistema = value; OnPropertyChanged("PickerSubsistema"); } }
       
        public AppListaItem PickerComponente { get => _pickercomponente; set { _pickercomponente = value; OnPropertyChanged("PickerComponente"); } }
       
        public AppListaItem PickerFallo { get => _pickerfallo; set { _pickerfallo = value; OnPropertyChanged("PickerFallo"); } }

        #endregion

        private readonly ICamaraService _camaraService;
        private readonly INetworkHelper  _networkHelper;

        #region comandos

        public ICommand BtnGuardar { get; private set; }
        public ICommand TomarFotoCommand { get; private set; }
        public ICommand SeleccionarFotoCommand { get; private set; }
        public ICommand EliminarAdjuntoCommand { get; private set; }


        #endregion

        /// <summary>
        /// Resolves services from DependencyService and wires up the commands; the photo list is
        /// created last.
        /// </summary>
        public ReporteFallaViewModel()
        {
            _apiService = DependencyService.Get<IApiService>();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
            _navigationService = App.NavigationService;
            BtnGuardar = new Command(async () => { await ReportarEventoMantenimientoAsync(); });
            _camaraService = DependencyService.Get<ICamaraService>();
            _networkHelper = DependencyService.Get<INetworkHelper>();
            // Blocks the constructor until the camera service's Iniciar finishes, so the service
            // is initialized before any photo command can run.
            Task.Run(async () => { await _camaraService.Iniciar(); }).Wait();

            TomarFotoCommand = new Command(async () => { await TomarFoto(); });
            SeleccionarFotoCommand = new Command(async () => { await SeleccionarFoto(); });
            // The path to remove arrives as the command parameter from the view.
            EliminarAdjuntoCommand = new Command<string>((path) => EliminarAdjunto(path));
            ImagenesPahtsList = new ObservableCollection<string>();
        }

        /// <summary>
        /// Removing a path that is not in the list leaves it unchanged; visibility is recomputed
        /// either way.
        /// </summary>
        void EliminarAdjunto(string path)
        {
            ImagenesPahtsList.Remove(path);     
            IsVisibleAdjuntosCarrusel = ImagenesPahtsList.Count > 0;
        }

        /// <summary>
        /// A null result, such as a cancelled pick, adds nothing.
        /// </summary>
        async Task SeleccionarFoto()
        {
            var media = await _camaraService.SeleccionarFotoAsync();
            if (media != null)
            {
                ImagenesPahtsList.Add(media.Path);
                IsVisibleAdjuntosCarrusel = ImagenesPahtsList.Count > 0;
            }
        }
        async Task TomarFoto()
        {
            var media = await _camaraService.CapturarFotoAsync();
            if (media != null)
            {
                ImagenesPahtsList.Add(media.Path);
                IsVisibleAdjuntosCarrusel = ImagenesPahtsList.Count > 0;
            }
        }

        /// <summary>
        /// Método que permite reportar un evento del módulo de mantenimiento
        /// </summary>
        /// <returns></returns>
        public async Task<RespuestaProcesoEventoLogistico> ReportarEventoMantenimientoAsync()
        {
            // Shown before any await; the finally block hides it on success, offline and error
            // paths alike.
            UserDialogs.Instance.ShowLoading("Consultando");
          RespuestaProcesoEventoLogistico respuestaEvento=null; 
            try
            {
                // Builds one attachment per image. The name is "0-" plus the user name plus the
                // short date, so every attachment in a report shares one name. The extension loses
                // its dot (".jpg" becomes "jpg"), so each path needs an extension. The JPEG data
                // URI prefix is added whatever the extension.
                var adjuntoMantenimiento = new List<AdjuntoEventoLogistico>(); 
                foreach (var path in ImagenesPahtsList)
                {
                    adjuntoMantenimiento.Add(new AdjuntoEventoLogistico 
                    {NumeroManifiesto = 0, NombreArchivo ="0-"+ await _secureStorageService.GetAsync("userName") + System.DateTime.Now.ToShortDateString(), NumeroRemesa = "0", Extension = System.IO.Path.GetExtension(path).Remove(0, 1), Base64String ="data:image/jpeg;base64," + await _camaraService.ImagenToBase64Async(path) });

                }
                // Medium accuracy with a 10-second timeout. The placemark fields are joined with
                // spaces, and missing parts become empty, which leaves runs of spaces in
                // DescripcionPosicion.
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10)));
                var placemarks =await Geocoding.GetPlacemarksAsync(location);
                var placemark = placemarks?.FirstOrDefault();
                // The stored manifest string is converted to Int64. Nombre is read from all four
                // pickers, so each must be selected before saving, or the exception goes to the
                // catch block. Date and time go into campo4 and campo5 as separate short strings,
                // and the plate is stored in both Placa and campo9.
                EventoLogistico eventoReporteFallo = new EventoLogistico { IdTipoEvento = 13, NumeroManifiesto = Convert.ToInt64(await _secureStorageService.GetAsync("manifiesto")), Observaciones = Observaciones, NumeroDocumentoConductor = await _secureStorageService.GetAsync("userName"), Placa = await _secureStorageService.GetAsync("placa"), campo9 = await _secureStorageService.GetAsync("placa"),FechaEvento=DateTime.Now,NombreTipoEvento="Reporte de Fallas",GeoLatitud=(float?)location.Latitude, GeoLongitud=(float?)location.Longitude,DescripcionPosicion = placemark?.SubThoroughfare + " " + placemark?.Thoroughfare + " " + placemark?.Locality + " " + placemark?.AdminArea + " " + placemark?.CountryCode,Adjuntos=adjuntoMantenimiento,campo2= PickerSistema.Nombre,campo3= PickerSubsistema.Nombre,campo4=DateTime.Now.ToShortDateString(), campo5 = DateTime.Now.ToShortTimeString(),campo6= PickerComponente.Nombre,campo7= PickerFallo.Nombre,campo8= Kms,campo98="3.2.0.7",campo99="13",campo100="10"};

       




                string informacion = JsonConvert.SerializeObject(eventoReporteFallo);
                // The connection counts as active only when ValidarEstadoConexion is true and
                // ValidarRed then returns more than 60; the second check is skipped when the first
                // fails.
                var conexionActiva = _networkHelper.ValidarEstadoConexion();
                if (conexionActiva)
                {
                    conexionActiva = await _networkHelper.ValidarRed() > 60f;
                }

                if (conexionActiva)
                {
                    // The page is closed only when the response carries a Respuesta message. If
                    // Respuesta is null, the user stays on the page and the response is still
                    // returned.
                    respuestaEvento = await _apiService.PostAsync<RespuestaProcesoEventoLogistico>("AppV3/GuardarEventoLogistico", informacion);
                    if (respuestaEvento.Respuesta != null)
                    {
                        await PopupNavigation.Instance.PushAsync(new SuccessPopup(respuestaEvento.Respuesta));
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                        
                }
                else
                {
                    // The name is the event type, then an underscore, a 14-digit yyyyMMddHHmmss
                    // stamp and ".json". Two offline reports saved in the same second get the same
                    // name, and the second write replaces the first.
                    string nombreArchivo = eventoReporteFallo.IdTipoEvento.ToString() + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".json";

                    File.WriteAllText(Path.Combine(DEFAULTPATH, nombreArchivo), informacion);
                    await PopupNavigation.Instance.PushAsync(new SuccessPopup("En este momento no cuenta con una conexión a internet estable, Se guardaran los datos localmente"));
                    await Application.Current.MainPage.Navigation.PopAsync();
                }

            }
            catch (Exception ex)
            {
                // Tags the tracked error with the global user name. It then builds a failed result
                // carrying the exception message, shows it in an error popup and still pops the
                // page.
                Dictionary<string, string> properties = new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } };
                Crashes.TrackError(ex, properties);
                respuestaEvento = new RespuestaProcesoEventoLogistico() { ProcesadoCorrectamente=false,Respuesta = $"Solicitud fallida por favor intenta más tarde. Mensaje: {ex.Message}" };

                await PopupNavigation.Instance.PushAsync(new ErrorPopup(respuestaEvento.Respuesta));
                await Application.Current.MainPage.Navigation.PopAsync();

            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }

            // In the offline branch respuestaEvento is never assigned, so the caller receives null
            // there.
            return respuestaEvento;
        }

      
    }
}
