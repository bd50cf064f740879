/*
 * Collects a travel expense entry for a manifest (expense type, toll or stranding reason, amount,
 * description) plus photo evidence, and sends it as a logistic event. Photos are taken or picked
 * through the camera service only after the form passes ValidarBotones, and their paths accumulate
 * in EvidenciasPahtsList. Saving goes through ValidarSelect, which checks the form and that at
 * least one photo exists, shows a loading dialog, then calls ReportarAdjuntosGastosGDAsync. That
 * method encodes each photo, adds location and user data, and posts the JSON when the network
 * check passes. Otherwise it writes the JSON to a local file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using MelnoBex.Models.Operaciones;
using MelnoBex.Services.Common;
using MelnoBex.Services.Network;
using MelnoBex.ViewModels.Base;
using MelnoBex.Views.Popups;
using MelnoBex.Views.Popups.NotificacionesApp;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelnoBex.ViewModels.GestionDocumental
{
    public class GastosViajeViewModel : BaseViewModel
    {
        /// <summary>
        /// Documents folder where the event JSON is written when there is no usable connection.
        /// </summary>
        private static readonly string DEFAULTPATH = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        private readonly IApiService _apiService;
        private readonly ICamaraService _camaraService;
        private readonly ISecureStorageService _secureStorageService;
        private readonly IGeolocationService _geolocationService;
        private readonly INavigationService _navigationService;
        private readonly INetworkHelper _networkHelper;

        #region variables
        private bool _isVisibleEvidenciasCarrusel;
        private string _entryNumeroManifiesto;
        private string _entryValorAnticipo;
        private string _pickerTipoGastos;
        private string _entryValorTipoGasto;
        private PeajesManifiesto _pickerPeajes;
        private string _pickerMotivoVarada;
        private string _entryDescripcion;
        #endregion

        #region propiedades
        public string EntryNumeroManifiesto { get => _entryNumeroManifiesto; set { _entryNumeroManifiesto = value; OnPropertyChanged("EntryNumeroManifiesto"); } }
        public string EntryValorAnticipo { get => _entryValorAnticipo; set { _entryValorAnticipo = value; OnPropertyChanged("EntryValorAnticipo"); } }
        public string PickerTipoGastos { get => _pickerTipoGastos; set { _pickerTipoGastos = value; OnPropertyChanged("PickerTipoGastos"); } }
        public string EntryValorTipoGasto { get => _entryValorTipoGasto; set { _entryValorTipoGasto = value; OnPropertyChanged("EntryValorTipoGasto"); } }
        public PeajesManifiesto PickerPeajes { get => _pickerPeajes; set { _pickerPeajes = value; OnPropertyChanged("PickerPeajes"); } }
        public string PickerMotivoVarada { get => _pickerMotivoVarada; set { _pickerMotivoVarada = value; OnPropertyChanged("PickerMotivoVarada"); } }
        public string EntryDescripcion { get => _entryDescripcion; set { _entryDescripcion = value; OnPropertyChanged("EntryDescripcion"); } }
        /// <summary>
        /// Holds the local file paths of the chosen evidence photos, in the order they were added.
        /// It is the source both for the carousel and for the attachments sent on save.
        /// </summary>
        public ObservableCollection<string> EvidenciasPahtsList { get; set; }
        /// <summary>
        /// Kept equal to EvidenciasPahtsList.Count &gt; 0 after every add, remove or clear in this
        /// class.
        /// </summary>
        public bool IsVisibleEvidenciasCarrusel { get => _isVisibleEvidenciasCarrusel; set { _isVisibleEvidenciasCarrusel = value; OnPropertyChanged("IsVisibleEvidenciasCarrusel"); } }
        #endregion
        #region Comandos

        public IAsyncCommand TomarFotoCommand { get; private set; }
        public IAsyncCommand SeleccionarEvidenciaCommand { get; private set; }
        /// <summary>
        /// Takes the photo path from the view as its parameter, so the carousel item can remove
        /// itself.
        /// </summary>
        public ICommand EliminarEvidenciaCommand { get; set; }
        public IAsyncCommand GuardarAdjuntos { get; private set; }
        public IAsyncCommand CosultarDetalleAdjuntosGastosViajeCommand { get; private set; }
        #endregion

        public GastosViajeViewModel()
        {
            _apiService = DependencyService.Get<IApiService>();
            _camaraService = DependencyService.Get<ICamaraService>();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
            _geolocationService = DependencyService.Get<IGeolocationService>();
            _networkHelper = DependencyService.Get<INetworkHelper>();

            _navigationService = App.NavigationService;
            // Blocks the constructor until the camera service has finished Iniciar, so the photo
            // commands never run against an uninitialized service.
            Task.Run(async () =>
            {
                await _camaraService.Iniciar();
            }).Wait();

            // Each async command refuses a new run while the previous one is still running, which
            // keeps a second tap from sending the same expense twice.
            GuardarAdjuntos = new AsyncCommand(ValidarSelect, allowsMultipleExecutions: false);
            CosultarDetalleAdjuntosGastosViajeCommand = new AsyncCommand(CosultarDetalleAdjuntosGastosViaje, allowsMultipleExecutions: false);
            TomarFotoCommand = new AsyncCommand(TomarFoto, allowsMultipleExecutions: false);
            SeleccionarEvidenciaCommand = new AsyncCommand(SeleccionarFoto, allowsMultipleExecutions: false);
            EliminarEvidenciaCommand = new Command<string>((path) => { EliminarEvidencia(path); });
            EvidenciasPahtsList = new ObservableCollection<string>();
        }

        private void EliminarEvidencia(string path)
        {
            // Remove deletes only the first matching path, so a photo added twice needs two
            // removals.
            EvidenciasPahtsList.Remove(path);
            IsVisibleEvidenciasCarrusel = EvidenciasPahtsList.Count > 0;
        }

        private async Task SeleccionarFoto()
        {
            if (await ValidarBotones())
            {
                // A cancelled pick returns null and leaves the list untouched.
                MediaFile fotoCapturada = await _camaraService.SeleccionarFotoAsync();
                if (fotoCapturada != null)
                {
                    EvidenciasPahtsList.Add(fotoCapturada.Path);
                    IsVisibleEvidenciasCarrusel = EvidenciasPahtsList.Count > 0;
                }
            }
        }

        private async Task TomarFoto()
        {
            if (await ValidarBotones())
            { 
                // Same flow as SeleccionarFoto, but the image comes from the camera instead of the
                // gallery.
                MediaFile fotoCapturada = await _camaraService.CapturarFotoAsync();
                if (fotoCapturada != null)
                {
                    EvidenciasPahtsList.Add(fotoCapturada.Path);
                    IsVisibleEvidenciasCarrusel = EvidenciasPahtsList.Count > 0;
                }
            }
        }

        /// <summary>
        /// Gate for adding evidence. Checks run in order and stop at the first failure, showing one
        /// warning and returning false. Example: type "Peaje" with a toll chosen, a value entered
        /// and one photo already attached fails the last check, so a toll accepts a single photo.
        /// </summary>
        public async Task<bool> ValidarBotones()
        {
            if(PickerTipoGastos == null)
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un tipo gasto"));
                return false;
            }
            else if(PickerTipoGastos == "Peaje" && PickerPeajes == null)
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un peaje"));
                return false;
            }
            else if(PickerTipoGastos == "Varada" && PickerMotivoVarada == null)
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un motivo varada"));
                return false;
            }
            else if (string.IsNullOrEmpty(EntryValorTipoGasto))
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe digitar un valor"));
                return false;
            }
            else if(PickerTipoGastos == "Peaje" && EvidenciasPahtsList.Count == 1)
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Solo se permite adjuntar un solo archivo para peaje"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same checks as ValidarBotones except the single-photo limit for tolls, so a toll entry
        /// that already has its one photo can still be saved.
        /// </summary>
        public async Task<bool> ValidarBotonesTemporal()
        {
            if (PickerTipoGastos == null)
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un tipo gasto"));
                return false;
            }
            else if (PickerTipoGastos == "Peaje" && PickerPeajes == null)
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un peaje"));
                return false;
            }
            else if (PickerTipoGastos == "Varada" && PickerMotivoVarada == null)
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un motivo varada"));
                return false;
            }
            else if (string.IsNullOrEmpty(EntryValorTipoGasto))
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe digitar un valor"));
                return false;
            }
            return true;
        }

        private async Task ValidarSelect()
        {
            if (await ValidarBotonesTemporal())
            {
                // Saving needs at least one photo, whatever the expense type.
                if (EvidenciasPahtsList.Count == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un comprobante"));
                }
                else
                {
                    // The loading dialog opened here is closed in the finally block of
                    // ReportarAdjuntosGastosGDAsync.
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Consultando");
                    await ReportarAdjuntosGastosGDAsync();
                }
            }
        }

        /// <summary>
        /// Returns the server response when posted, a failure response built from the exception
        /// when anything throws, and null when the event was stored offline.
        /// </summary>
        public async Task<RespuestaProcesoEventoLogistico> ReportarAdjuntosGastosGDAsync()
        {
            RespuestaProcesoEventoLogistico respuesta = null;
            try
            {
                // Only the first space-separated token is used as the manifest number. Example:
                // "12345 Bogota" gives "12345", which converts to 12345. A null entry or a
                // non-numeric token throws, and the catch block handles it.
                string[] subcadenaPickerManifiesto = EntryNumeroManifiesto.Split(' ');
                List<AdjuntoEventoLogistico> adjuntoGastosGestionDocumental = new List<AdjuntoEventoLogistico>();

                foreach (string evidenciaPath in EvidenciasPahtsList)
                {
                    // One attachment per photo path. Path.GetExtension("/x/foto.jpg") gives
                    // ".jpg", and Remove(0, 1) strips the dot to "jpg". A path with no extension
                    // gives "", and Remove then throws. The data URI prefix always says
                    // image/jpeg, whatever the extension.
                    adjuntoGastosGestionDocumental.Add(new AdjuntoEventoLogistico()
                    {
                        NumeroManifiesto = Convert.ToInt64(subcadenaPickerManifiesto[0]),
                        Extension = Path.GetExtension(evidenciaPath).Remove(0, 1),
                        Base64String = "data:image/jpeg;base64," +  await _camaraService.ImagenToBase64Async(evidenciaPath)
                    });
                }

                // Waits up to 10 seconds for a best-accuracy fix. The location may be null, so
                // latitude and longitude below use ?. and become null.
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10)));
                // Never null: the helper returns an empty Placemark on failure, so the
                // interpolated address below degrades to blanks instead of throwing.
                Placemark Ubicacion = await ObtenerDescripcionPosicionPorUbicacionAsync(location);

                // Event type 77 with the fixed name "AdjuntosGastosViajesGD". The expense details
                // travel in the generic campo1, campo2 and campo10 to campo12 fields, and the
                // driver document is read from secure storage under "userName".
                EventoLogistico eventoAdjunto = new EventoLogistico()
                {
                    IdTipoEvento = 77,
                    NumeroManifiesto = Convert.ToInt64(subcadenaPickerManifiesto[0]),
                    NumeroDocumentoConductor = await _secureStorageService.GetAsync("userName"),
                    FechaEvento = DateTime.Now,
                    NombreTipoEvento = "AdjuntosGastosViajesGD",
                    Latitud = (float?)location?.Latitude,
                    Longitud = (float?)location?.Longitude,
                    DescripcionPosicion = $"{Ubicacion.SubThoroughfare} {Ubicacion.Thoroughfare} {Ubicacion.Locality} {Ubicacion.AdminArea} {Ubicacion.CountryCode}",
                    Adjuntos = adjuntoGastosGestionDocumental,
                    campo1 = PickerPeajes != null ? PickerPeajes.NombrePeaje : null,
                    campo2 = PickerMotivoVarada,
                    campo10 = EntryValorAnticipo,
                    campo11 = PickerTipoGastos,
                    campo12 = EntryValorTipoGasto,
                    Observaciones = EntryDescripcion
                };

                // Serialized once and used both as the POST body and as the offline file content,
                // so both paths carry the same payload.
                string dataJsonSincronizacion = JsonConvert.SerializeObject(eventoAdjunto);

                // Two-stage check: connection state first, then ValidarRed must return more than
                // 60. Failing either stage takes the offline branch.
                bool tieneConexion = _networkHelper.ValidarEstadoConexion();

                if (tieneConexion)
                {
                    tieneConexion = (await _networkHelper.ValidarRed()) > 60;
                }

                if (tieneConexion)
                {
                    respuesta = await _apiService.PostAsync<RespuestaProcesoEventoLogistico>("AppV3/GuardarAdjuntosGDFormularioJson", dataJsonSincronizacion);
                    // Only a successful response clears the photos and the expense type. Amount,
                    // toll, reason and description are kept. A rejection shows the server message
                    // and leaves the form as it was.
                    if (respuesta.ProcesadoCorrectamente)
                    {
                        EvidenciasPahtsList.Clear();
                        IsVisibleEvidenciasCarrusel = false;
                        PickerTipoGastos = "";
                        await PopupNavigation.Instance.PushAsync(new SuccessPopup());
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new WarningPopup(respuesta.Respuesta));
                    }
                }
                else
                {
                    // File name is "77_" plus the local time as yyyyMMddHHmmss. Two saves in the
                    // same second get the same name, and WriteAllText overwrites the earlier file.
                    string nombreArchivo = $@"{eventoAdjunto.IdTipoEvento}_{DateTime.Now.ToString("yyyyMMddHHmmss")}.json";
                    File.WriteAllText(Path.Combine(DEFAULTPATH, nombreArchivo), dataJsonSincronizacion);
                    // Offline saving resets the same fields as a successful post, then tells the
                    // user the data was stored locally.
                    EvidenciasPahtsList.Clear();
                    IsVisibleEvidenciasCarrusel = false;
                    PickerTipoGastos = "";
                    await PopupNavigation.Instance.PushAsync(new SuccessPopup("En este momento no cuenta con una conexión a internet estable, Se guardaran los datos localmente"));
                }
            }
            catch (Exception ex)
            {
                // Any failure (bad manifest number, encoding, storage, network or server) is
                // reported to App Center tagged with the current user, shown in an error popup,
                // and then the current page is popped.
                var properties = new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } };
                Crashes.TrackError(ex, properties);
                respuesta = new RespuestaProcesoEventoLogistico()
                {
                    ProcesadoCorrectamente = false,
                    Respuesta = $"Solicitud fallida por favor intenta más tarde. Mensaje: {ex.Message}"
                };
                await PopupNavigation.Instance.PushAsync(new ErrorPopup(respuesta.Respuesta));
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            finally
            {
                // Runs on every path, so the loading dialog from ValidarSelect is always
                // dismissed.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }

            return respuesta;
        }

        private async Task CosultarDetalleAdjuntosGastosViaje()
        {
            // Checks only the connection state, not the ValidarRed threshold used when saving.
            if (_networkHelper.ValidarEstadoConexion())
            {
                // Same first-token rule as saving, but the number is passed to the detail popup as
                // text without conversion.
                string[] subcadenaPickerManifiesto = EntryNumeroManifiesto.Split(' ');
                await PopupNavigation.Instance.PushAsync(new DetalleGastosViajeGDPopup(subcadenaPickerManifiesto[0]));
            }
            else
            {
                // Without a connection the user is warned and the page is closed instead of
                // showing the detail.
                await PopupNavigation.Instance.PushAsync(new WarningPopup("En este momento no cuenta con una conexión a internet estable, por favor intente más tarde"));
                await Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Turns a location into an address. Any exception from the geolocation service, including
        /// one caused by a null location, is swallowed.
        /// </summary>
        private async Task<Placemark> ObtenerDescripcionPosicionPorUbicacionAsync(Location location)
        {
            Placemark direccion = null;
            try
            {
                direccion = await _geolocationService.GetAddressAsync(location);
            }
            catch
            {
            }

            // Returning an empty Placemark instead of null lets callers read its properties
            // without a null check.
            return direccion ?? new Placemark { };
        }
    }
}
