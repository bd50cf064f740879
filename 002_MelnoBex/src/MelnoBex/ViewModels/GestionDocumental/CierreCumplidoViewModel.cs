/*
 * Drives a screen for closing out a manifest's delivery paperwork. The user picks a manifest, a
 * document type and, for deliveries, a specific delivery, then captures or picks images as
 * evidence. `ValidarBotones` gates every action on the current picker and evidence state. An
 * upload turns each evidence path into a Base64 attachment and wraps them in a logistic event with
 * location data. The event is posted when the network checks pass and written as a JSON file
 * otherwise. After a successful post, the manifest's distinct uploaded document types are counted,
 * and the close-out is finalized automatically once the count required for its operation type is
 * reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MelnoBex.ViewModels.Base;
using MelnoBex.Services.Common;
using MelnoBex.Views.GestionDocumental;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using Xamarin.CommunityToolkit.ObjectModel;
using Rg.Plugins.Popup.Services;
using MelnoBex.Views.Popups.NotificacionesApp;
using Acr.UserDialogs;
using Newtonsoft.Json;
using MelnoBex.Models.Operaciones;
using System.IO;
using MelnoBex.Services.Network;
using MelnoBex.Services.Dinamicos;
using MelnoBex.Views.Popups;
using Xamarin.Essentials;
using MelnoBex.Models.Dinamicos;

namespace MelnoBex.ViewModels.GestionDocumental
{
    public class CierreCumplidoViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for carousel visibility. It is kept in step with the evidence count each
        /// time a path is added or removed, and reset to false after an upload.
        /// </summary>
        private bool _isVisibleEvidenciasCarrusel;

        /// <summary>
        /// Local file paths of the evidence images, in the order they were added. Each path becomes
        /// one attachment on upload, and the list is cleared after a successful post or an offline
        /// save.
        /// </summary>
        public ObservableCollection<string> EvidenciasPahtsList { get; set; }
        public bool IsVisibleEvidenciasCarrusel
        {
            get => _isVisibleEvidenciasCarrusel;
            set
            {
                _isVisibleEvidenciasCarrusel = value;
                OnPropertyChanged(nameof(IsVisibleEvidenciasCarrusel));
            }
        }

        private readonly ICamaraService _camaraService;
        private readonly IApiService _apiService;
        private readonly ISecureStorageService _secureStorageService;
        private readonly IGeolocationService _geolocationService;
        readonly MelnoBex.Services.Common.INavigationService _navigationService;
        /// <summary>
        /// Documents folder where the serialized event is saved when the network checks fail. It is
        /// static, so it is resolved once for all instances.
        /// </summary>
        private static string DEFAULTPATH = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
        private readonly INetworkHelper _networkHelper;

        /// <summary>
        /// Selected manifest. Its `Valor` is parsed as a 64-bit number for the event and used in
        /// API routes. Its `TipoOperacion` decides how many distinct document types must be
        /// uploaded before finalizing.
        /// </summary>
        private AppListaItem _pickerManifiestoFinalizado;
        public AppListaItem PickerManifiestoFinalizado
        {
            get => _pickerManifiestoFinalizado;
            set
            {
                _pickerManifiestoFinalizado = value;
                OnPropertyChanged(nameof(PickerManifiestoFinalizado));
            }
        }   
        /// <summary>
        /// Set to -1 after an upload or offline save, which clears the picker's selection.
        /// </summary>
        private int _pickerIndexManifiestoFinalizado;
        public int PickerIndexManifiestoFinalizado
        {
            get => _pickerIndexManifiestoFinalizado;
            set
            {
                _pickerIndexManifiestoFinalizado = value;
                OnPropertyChanged(nameof(PickerIndexManifiestoFinalizado));
            }
        }

        /// <summary>
        /// The values "Entrega" and "Manifiesto" are compared case-sensitively in validation. The
        /// value is also sent in the event as `campo2`, and it is reset to an empty string after an
        /// upload.
        /// </summary>
        private string _pickerTipoDocumento;
        public string PickerTipoDocumento
        {
            get => _pickerTipoDocumento;
            set
            {
                _pickerTipoDocumento = value;
                OnPropertyChanged(nameof(PickerTipoDocumento));
            }
        }
        /// <summary>
        /// Optional delivery selection. When present, its `Valor` fills both `NumeroRemesa` on each
        /// attachment and `campo1` on the event.
        /// </summary>
        private AppListaItem _pickerEntregaManifiestoFinalizado;
        public AppListaItem PickerEntregaMF
        {
            get => _pickerEntregaManifiestoFinalizado;
            set
            {
                _pickerEntregaManifiestoFinalizado = value;
                OnPropertyChanged(nameof(PickerEntregaMF));
            }
        }

        public IAsyncCommand TomarFotoCommand { get; private set; }
        public IAsyncCommand SeleccionarEvidenciaCommand { get; private set; }
        public ICommand EliminarEvidenciaCommand { get; set; }
        public ICommand GenerarFirmaCommand { get; set; }
        public IAsyncCommand GuardarAdjuntos { get; private set; }
        public IAsyncCommand CosultarDetalleAdjuntosCommand { get; private set; }
        public IAsyncCommand FinalizarCierreCumplidoCommand { get; private set; }


        /// <summary>
        /// Resolves services through the dependency service and waits for camera initialization
        /// before wiring the commands. Any exception is reported to App Center with the user name
        /// and shown in a warning popup.
        /// </summary>
        public CierreCumplidoViewModel()
        {
            try
            {
                _apiService = DependencyService.Get<IApiService>();
                _camaraService = DependencyService.Get<ICamaraService>();
                _secureStorageService = DependencyService.Get<ISecureStorageService>();
                _geolocationService = DependencyService.Get<IGeolocationService>();
                _networkHelper = DependencyService.Get<INetworkHelper>();
                _navigationService = App.NavigationService;

                // `Wait` blocks the constructor until `Iniciar` finishes, so the camera service is
                // initialized before any command can use it.
                Task.Run(async () =>
               {
                   await _camaraService.Iniciar();
               }).Wait();

                // The save command validates the selections and the evidence before it uploads
                // anything.
                GuardarAdjuntos = new AsyncCommand(ValidarSelect);

                GenerarFirmaCommand = new Command(() =>
                {
                    Firma();
                });

                FinalizarCierreCumplidoCommand = new AsyncCommand(FinalizarCierreCumplido);

                TomarFotoCommand = new AsyncCommand(TomarFoto);
                CosultarDetalleAdjuntosCommand = new AsyncCommand(CosultarDetalleAdjuntos);
                SeleccionarEvidenciaCommand = new AsyncCommand(SeleccionarEvidencia);

                // Receives the path bound to the tapped evidence item.
                EliminarEvidenciaCommand = new Command<string>((path) =>
                {
                    EliminarEvidencia(path);
                });

                EvidenciasPahtsList = new ObservableCollection<string>();

            }
            catch (Exception exc)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "Usuario", GlobalSettings.UserName }
                };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc, attributes);
                Task.Run(async () =>
               {
                   await PopupNavigation.Instance.PushAsync(new WarningPopup("Ocurrio un error :" + exc.Message));
               }).Wait();

            }
        }

        /// <summary>
        /// Opens the signature page only when validation passes. It uses the default flag, so a
        /// single Manifiesto file is allowed here.
        /// </summary>
        private async void Firma()
        {
            if (await ValidarBotones())
            {
                await Application.Current.MainPage.Navigation.PushAsync(new FirmaView());
            }
        }
        /// <summary>
        /// `Remove` drops only the first matching path. When the last path is removed, the carousel
        /// is hidden.
        /// </summary>
        private void EliminarEvidencia(string path)
        {
            EvidenciasPahtsList.Remove(path);

            if (EvidenciasPahtsList.Count > 0)
                IsVisibleEvidenciasCarrusel = true;
            else
                IsVisibleEvidenciasCarrusel = false;
        }
        /// <summary>
        /// Validation runs with the image flag set, so a Manifiesto that already has one file is
        /// refused before the picker opens. A null result, as when picking is cancelled, adds
        /// nothing.
        /// </summary>
        private async Task SeleccionarEvidencia()
        {
            if (await ValidarBotones(true))
            {
                var imageFile = await _camaraService.SeleccionarFotoAsync();
                if (imageFile != null)
                {
                    EvidenciasPahtsList.Add(imageFile.Path);

                    if (EvidenciasPahtsList.Count > 0)
                        IsVisibleEvidenciasCarrusel = true;
                    else
                        IsVisibleEvidenciasCarrusel = false;
                }
            }
           
        }
        /// <summary>
        /// Same flow as `SeleccionarEvidencia`, but the image comes from the camera instead of the
        /// gallery.
        /// </summary>
        private async Task TomarFoto()
        {
            if (await ValidarBotones(true))
            {
                var imageFile = await _camaraService.CapturarFotoAsync();
                if (imageFile != null)
                {
                    EvidenciasPahtsList.Add(imageFile.Path);
                    if (EvidenciasPahtsList.Count > 0)
                        IsVisibleEvidenciasCarrusel = true;
                    else
                        IsVisibleEvidenciasCarrusel = false;
                }
            }
          
        }

        /// <summary>
        /// Checks run in order, and the first failure shows its own popup and returns false. For
        /// Manifiesto, the image flag tightens the limit. With one file, an image action (1 &gt;=
        /// 1) is refused while a save (1 &gt; 1 is false) passes. With two files, both are refused.
        /// </summary>
        public async Task<bool> ValidarBotones(bool aplicaBotonImagen = false)
        {
            // When both are missing, a single combined message replaces the two separate ones.
            if(PickerManifiestoFinalizado == null && PickerTipoDocumento == null)
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar los campos requeridos"));
                return false;
            }
            else if (PickerManifiestoFinalizado == null)
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un manifiesto"));
                return false;
            }
            else if (PickerTipoDocumento == null)
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un tipo documento"));
                return false;
            }
            else if (PickerTipoDocumento.Equals("Entrega") && PickerEntregaMF == null)
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar una entrega"));
                return false;
            }
            else if (PickerTipoDocumento.Equals("Manifiesto"))
            {
               if((EvidenciasPahtsList.Count >= 1 && aplicaBotonImagen) || (EvidenciasPahtsList.Count > 1 && !aplicaBotonImagen))
                {
                    await PopupNavigation.Instance.PushAsync(new WarningPopup("Solo se permite adjuntar un solo archivo para manifiesto"));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Requires at least one evidence file. The loading indicator shown here is hidden in the
        /// `finally` block of `ReportarAdjuntosGDAsync`.
        /// </summary>
        private async Task ValidarSelect()
        {
            if (await ValidarBotones())
            {
                if (EvidenciasPahtsList.Count == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un comprobante"));
                }
                else
                {
                    UserDialogs.Instance.ShowLoading("Consultando");
                    await ReportarAdjuntosGDAsync();
                }
            }
        }
        /// <summary>
        /// Returns the server response after a post, a failed response built from the exception on
        /// error, and null when the event is saved offline. Any exception in building or sending
        /// shows an error popup and pops the current page.
        /// </summary>
        public async Task<RespuestaProcesoEventoLogistico> ReportarAdjuntosGDAsync()
        {
            RespuestaProcesoEventoLogistico eventoLogisticoProcesado = null;
            try
            {
                try
                {
                    var adjuntoGestionDocumental = new List<AdjuntoEventoLogistico>();
                    // Every attachment carries the same manifest number and delivery value. Only
                    // the extension and content differ per file.
                    foreach (var adjuntoPath in EvidenciasPahtsList)
                    {
                        // `GetExtension` returns the extension with its dot, and `Remove(0, 1)`
                        // strips it, so "foto.jpg" gives "jpg". A non-numeric manifest `Valor`
                        // makes `ToInt64` throw, which lands in the catch below.
                        adjuntoGestionDocumental.Add(new AdjuntoEventoLogistico()
                        {
                            NumeroManifiesto = Convert.ToInt64(PickerManifiestoFinalizado.Valor),
                            NumeroRemesa = PickerEntregaMF != null ? PickerEntregaMF.Valor : null,
                            Extension = Path.GetExtension(adjuntoPath).Remove(0, 1),
                            Base64String = "data:image/jpeg;base64," + await _camaraService.ImagenToBase64Async(adjuntoPath)
                        });
                    }

                    // Medium accuracy with a 10-second limit. The location can be null, so
                    // latitude and longitude then become null through the `?.` casts.
                    var location = await Geolocation.GetLocationAsync(new GeolocationRequest { DesiredAccuracy = GeolocationAccuracy.Medium, Timeout = TimeSpan.FromSeconds(10) });
                    // Never null, because the helper falls back to an empty `Placemark`.
                    var placemark = await ObtenerDescripcionPosicionPorUbicacionAsync(location);

                    // With an empty placemark, the null parts concatenate as empty strings, so
                    // `DescripcionPosicion` becomes four spaces.
                    var eventoAdjunto = new EventoLogistico()
                    {
                        IdTipoEvento = 76,
                        NumeroManifiesto = Convert.ToInt64(PickerManifiestoFinalizado.Valor),
                        NumeroDocumentoConductor = await _secureStorageService.GetAsync("userName"),
                        FechaEvento = DateTime.Now,
                        NombreTipoEvento = "AdjuntosCierreCumplidoGD",
                        Latitud = (float?)location?.Latitude,
                        Longitud = (float?)location?.Longitude,
                        DescripcionPosicion = placemark.SubThoroughfare + " " + placemark.Thoroughfare + " " + placemark.Locality + " " + placemark.AdminArea + " " + placemark.CountryCode,
                        Adjuntos = adjuntoGestionDocumental,
                        campo1 = PickerEntregaMF != null ? PickerEntregaMF.Valor : null,
                        campo2 = PickerTipoDocumento
                    };


                    // Serialized once. The same JSON is either posted or written to disk.
                    var json = JsonConvert.SerializeObject(eventoAdjunto);

                    // The second check, which requires `ValidarRed` to exceed 60, only runs when
                    // the first check reports a connection. Failing either check sends the event
                    // to the offline branch.
                    var conectado = _networkHelper.ValidarEstadoConexion();
                    if (conectado)
                        conectado = (await _networkHelper.ValidarRed() > 60);


                    if (conectado)
                    {
                        eventoLogisticoProcesado = await _apiService.PostAsync<RespuestaProcesoEventoLogistico>("AppV3/GuardarAdjuntosGDFormularioJson", json);

                        // On a refused post, the server's message is shown and the evidence list
                        // and pickers are kept, so the user can retry.
                        if (eventoLogisticoProcesado.ProcesadoCorrectamente)
                        {
                            // The manifest value is captured here because the pickers are reset
                            // below, after the automatic finalization runs.
                            string ManifiestoPorFinalizar = PickerManifiestoFinalizado.Valor;

                            await PopupNavigation.Instance.PushAsync(new SuccessPopup(null));
                            // `GroupBy` plus `First` keeps one row per document type. For example,
                            // rows of types A, A, B, C, D and E give a count of 5.
                            var TiposDocumentosCargados = (await _apiService.GetAsync<List<AppCierreCumplido>>($"AppV3/SeleccionarCierreCumplidoAdjuntosGDPorNumeroManifiesto/{ManifiestoPorFinalizar}")).GroupBy(p => p.TipoDocumento).Select(g => g.First()).ToList();

                            // NAC needs 5 distinct types, URB 2 and VAC 1, all matched exactly.
                            // Any other operation type never finalizes automatically.
                            if ((TiposDocumentosCargados.Count == 5 && PickerManifiestoFinalizado.TipoOperacion == "NAC")
                                || (TiposDocumentosCargados.Count == 2 && PickerManifiestoFinalizado.TipoOperacion == "URB")
                                || (TiposDocumentosCargados.Count == 1 && PickerManifiestoFinalizado.TipoOperacion == "VAC"))
                            {
                                await FinalizarCierreCumplidoAutomatico(ManifiestoPorFinalizar);
                            }

                            // Clears the form so the next document type can be uploaded for the
                            // same or another manifest.
                            EvidenciasPahtsList.Clear();
                            IsVisibleEvidenciasCarrusel = false;
                            PickerTipoDocumento = "";
                            PickerIndexManifiestoFinalizado = -1;
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new WarningPopup(eventoLogisticoProcesado.Respuesta));
                        }
                    }
                    else
                    {
                        // The file name is the event type id, an underscore and the local time
                        // down to the second, plus ".json".
                        string nombreArchivo = eventoAdjunto.IdTipoEvento + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".json";
                        File.WriteAllText(Path.Combine(DEFAULTPATH, nombreArchivo), json);
                        EvidenciasPahtsList.Clear();
                        IsVisibleEvidenciasCarrusel = false;
                        PickerTipoDocumento = "";
                        PickerIndexManifiestoFinalizado = -1;
                        await PopupNavigation.Instance.PushAsync(new SuccessPopup("En este momento no cuenta con una conexión a internet estable, Se guardaran los datos localmente"));
                    }
                }
                catch (Exception exc)
                {
                    // Builds a failed response so callers still get a non-null result with the
                    // exception message.
                    eventoLogisticoProcesado = new RespuestaProcesoEventoLogistico { ProcesadoCorrectamente = false, Respuesta = "Solicitud fallida por favor intenta más tarde. Mensaje: " + exc.Message };
                    await PopupNavigation.Instance.PushAsync(new ErrorPopup(eventoLogisticoProcesado.Respuesta));
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            finally
            {
                // Hides the indicator shown by `ValidarSelect` on every path, including the
                // offline save and the error case.
                UserDialogs.Instance.HideLoading();
            }
            return eventoLogisticoProcesado;

        }
        /// <summary>
        /// Needs a selected manifest. Only the basic connection state is checked here, without the
        /// network quality test used for uploads, and when offline the page is also popped.
        /// </summary>
        private async Task CosultarDetalleAdjuntos()
        {

            if(PickerManifiestoFinalizado != null)
            {
                if (_networkHelper.ValidarEstadoConexion())
                {
                    await PopupNavigation.Instance.PushAsync(new DetalleCierreCumplidoGDPopup(PickerManifiestoFinalizado.Valor));
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new WarningPopup("En este momento no cuenta con una conexión a internet estable, por favor intente más tarde"));
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un manifiesto"));
            }

        }
        /// <summary>
        /// Manual counterpart of the automatic close-out. It counts distinct uploaded types through
        /// `FormularioDinamicoService` instead of the API call used after an upload, then applies
        /// the same per-operation thresholds.
        /// </summary>
        private async Task FinalizarCierreCumplido()
        {
            if (PickerManifiestoFinalizado != null)
            {
                if (_networkHelper.ValidarEstadoConexion())
                {
                    UserDialogs.Instance.ShowLoading("Finalizando cumplido");
                    try
                    {
                        FormularioDinamicoService formularioService = new FormularioDinamicoService();
                        var TiposDocumentosCargados = (await formularioService.SeleccionarCierreCumplidoAdjuntosGDPorNumeroManifiesto(PickerManifiestoFinalizado.Valor)).GroupBy(p => p.TipoDocumento).Select(g => g.First()).ToList();

                        // When the count falls short, a warning is shown and the page stays open
                        // so the remaining documents can be sent.
                        if ((TiposDocumentosCargados.Count == 5 && PickerManifiestoFinalizado.TipoOperacion == "NAC")
                                || (TiposDocumentosCargados.Count == 2 && PickerManifiestoFinalizado.TipoOperacion == "URB")
                                || (TiposDocumentosCargados.Count == 1 && PickerManifiestoFinalizado.TipoOperacion == "VAC"))
                        {
                            var respuestaFinalizarCumplido = await _apiService.GetAsync<string>($"AppV3/FinalizarCierreCumplido/{PickerManifiestoFinalizado.Valor}");
                            // Success is detected by this substring in the server's text. Both
                            // outcomes show the message and leave the page.
                            if (respuestaFinalizarCumplido.Contains("Procesado con exito"))
                            {
                                await PopupNavigation.Instance.PushAsync(new SuccessPopup(respuestaFinalizarCumplido));
                                await Application.Current.MainPage.Navigation.PopAsync();
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new WarningPopup(respuestaFinalizarCumplido));
                                await Application.Current.MainPage.Navigation.PopAsync();
                            }
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new WarningPopup("Tiene documentos pendientes por gestionar, por favor envíe los restantes"));
                        }
                    }
                    catch (Exception exc)
                    {
                        var attributes = new Dictionary<string, string>
                        {
                            { "Usuario", GlobalSettings.UserName }

                        };
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(exc, attributes);
                        await PopupNavigation.Instance.PushAsync(new ErrorPopup("Detalle de error: " + exc.Message));
                    }
                    finally
                    {
                        UserDialogs.Instance.HideLoading();
                    }

                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new WarningPopup("En este momento no cuenta con una conexión a internet estable, por favor intente más tarde"));
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un manifiesto"));
            }
        }

        /// <summary>
        /// Reverse geocodes the location. Any exception is swallowed and a blank `Placemark` is
        /// returned, so callers can read its properties without null checks.
        /// </summary>
        private async Task<Placemark> ObtenerDescripcionPosicionPorUbicacionAsync(Location location)
        {
            Placemark placemark = null;
            try
            {
                placemark = await _geolocationService.GetAddressAsync(location);
            }
            catch (Exception) { }

            return placemark ?? (new Placemark());
        }

        /// <summary>
        /// Called only after a successful upload meets the type threshold. It receives the manifest
        /// value captured before the pickers were reset, so it does not depend on the current
        /// picker state.
        /// </summary>
        private async Task FinalizarCierreCumplidoAutomatico(string ManifiestoPorFinalizar)
        {

            if (_networkHelper.ValidarEstadoConexion())
            {
                UserDialogs.Instance.ShowLoading("Finalizando cumplido");
                try
                {
                    // Guards against a manifest whose `Valor` is null, which would otherwise
                    // produce a route with an empty segment.
                    if (ManifiestoPorFinalizar != null)
                    {
                        var respuestaFinalizarCumplido = await _apiService.GetAsync<string>($"AppV3/FinalizarCierreCumplido/{ManifiestoPorFinalizar}");
                        // Same success test as the manual finalization. Either result closes the
                        // current page after showing the server's message.
                        if (respuestaFinalizarCumplido.Contains("Procesado con exito"))
                        {
                            await PopupNavigation.Instance.PushAsync(new SuccessPopup(respuestaFinalizarCumplido));
                            await Application.Current.MainPage.Navigation.PopAsync();
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new WarningPopup(respuestaFinalizarCumplido));
                            await Application.Current.MainPage.Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new WarningPopup("Numero manifiesto no valido"));
                    }
                }
                catch (Exception exc)
                {
                    // The error is tracked with the user name, like the constructor and the manual
                    // finalization.
                    var attributes = new Dictionary<string, string>
                        {
                            { "Usuario", GlobalSettings.UserName }
                        };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(exc, attributes);
                    await PopupNavigation.Instance.PushAsync(new ErrorPopup("Detalle de error: " + exc.Message));
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                }

            }
            else
            {
                // Without a connection, a warning is shown and the page is closed, even though the
                // attachments were already posted.
                await PopupNavigation.Instance.PushAsync(new WarningPopup("En este momento no cuenta con una conexión a internet estable, por favor intente más tarde"));
                await Application.Current.MainPage.Navigation.PopAsync();
            }

        }
    }
}
