/*
 * Backs a form screen whose fields come from a definition loaded per menu. It collects photo
 * attachments, lists the deliveries of the stored active transport, checks the submitted key/value
 * fields and then sends them. ValidarCampos, reached through EnviarPeticionCommand, calls
 * EnviarPeticionAsync only when no required value is missing. EnviarPeticionAsync adds metadata,
 * builds a flat JSON object with an optional Adjuntos array, and then either posts it or saves it
 * as a local JSON file with a new offline transition record. ImagenesPahtsList links the photo
 * commands, AdjuntosToJson and the send step.
 */
using Acr.UserDialogs;
using MelnoBex.Models.Comercial;
using MelnoBex.Models.Dinamicos;
using MelnoBex.Models.Operaciones;
using MelnoBex.Models.Usuario;
using MelnoBex.Services.Common;
using MelnoBex.Services.Dinamicos;
using MelnoBex.Services.Folders;
using MelnoBex.Services.Network;
using MelnoBex.Services.Operaciones;
using MelnoBex.Services.Usuarios;
using MelnoBex.Views.Dinamicos;
using MelnoBex.Views.Popups.NotificacionesApp;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace MelnoBex.ViewModels.Dinamicos
{
    class FormularioDinamicoViewModel : Base.BaseViewModel
    {
        /// <summary>
        /// Backing field for carousel visibility; every change to the attachment list recomputes it
        /// as "at least one path listed".
        /// </summary>
        private bool _isVisibleAdjuntosCarrusel;
        private AppFormularioDinamico _formularioDinamico;

        private readonly IFormularioDinamicoService _formularioDinamicoService;
        private readonly ISecureStorageService _secureStorageService;
        private readonly ICamaraService _camaraService;
        private readonly INavigationService _navigationService;
        private readonly IApiService _apiService;
        private readonly IDatabaseLocalService _databaseLocalService;
        private readonly ITransporteService _transporteService;
        private readonly INetworkHelper _networkHelper;
        private readonly IFoldersCreation _foldersCreation;
        private readonly IUsuarioService _usuarioService;

        public bool IsVisibleAdjuntosCarrusel
        {
            get => _isVisibleAdjuntosCarrusel;
            set
            {
                _isVisibleAdjuntosCarrusel = value;
                OnPropertyChanged(nameof(IsVisibleAdjuntosCarrusel));
            }
        }

        /// <summary>
        /// File paths of picked or captured photos; each is read and base64-encoded only at send
        /// time, and EliminarAdjunto removes by exact path string.
        /// </summary>
        public ObservableCollection<string> ImagenesPahtsList { get; set; }

        /// <summary>
        /// Filled once by CargarEntregas with labels of the form "number - client" while keeping
        /// NumeroEntrega as the raw number.
        /// </summary>
        public ObservableCollection<Entrega> EntregasCollection { get; set; }

        public AppFormularioDinamico AppFormularioDinamico
        {
            get => _formularioDinamico;
            set
            {
                _formularioDinamico = value;
                OnPropertyChanged(nameof(AppFormularioDinamico));
            }
        }

        /// <summary>
        /// ValidarCampos treats menus 10 and 20 differently: the first field's value goes to
        /// EnviarPeticionJson, the loop stops there, and since no flag is set the request is still
        /// sent.
        /// </summary>
        public int IdMenu { get; set; }

        public IAsyncCommand<PeticionDinamica> EnviarPeticionCommand { get; private set; }
        public IAsyncCommand TomarFotoCommand { get; private set; }
        public IAsyncCommand SeleccionarFotoCommand { get; private set; }
        public ICommand EliminarAdjuntoCommand { get; private set; }
     
        /// <summary>
        /// Offline requests are written here as *.json files, and their count decides whether
        /// stored requests are flushed before each online send.
        /// </summary>
        private static string DEFAULTPATH = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);






        /// <summary>
        /// Services are resolved through DependencyService, except navigation, which comes from the
        /// App instance; the commands exist before the form definition and deliveries are loaded.
        /// </summary>
        public FormularioDinamicoViewModel(int idMenu)
        {
            _formularioDinamicoService = DependencyService.Get<IFormularioDinamicoService>();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
            _camaraService = DependencyService.Get<ICamaraService>();
            _apiService = DependencyService.Get<IApiService>();
            _databaseLocalService = DependencyService.Get<IDatabaseLocalService>();
            _transporteService = DependencyService.Get<ITransporteService>();
            _networkHelper = DependencyService.Get<INetworkHelper>();
            _foldersCreation = DependencyService.Get<IFoldersCreation>();
            _usuarioService = DependencyService.Get<IUsuarioService>();

            _navigationService = App.NavigationService;

            // Camera initialization runs on the thread pool and is not awaited, so the constructor
            // continues while it runs.
            Task.Run(async () => await _camaraService.Iniciar());

            // The command splits the PeticionDinamica into ValidarCampos' arguments, so every send
            // from the view passes validation first.
            EnviarPeticionCommand = new AsyncCommand<PeticionDinamica>(async (PeticionDinamica request) =>
            {
                await ValidarCampos(request.Path, request.HttpAction, request.Data);
            });

            TomarFotoCommand = new AsyncCommand(TomarFoto);
            SeleccionarFotoCommand = new AsyncCommand(SeleccionarFoto);
            EliminarAdjuntoCommand = new Command<string>(EliminarAdjunto);

            ImagenesPahtsList = new ObservableCollection<string>();
            EntregasCollection = new ObservableCollection<Entrega>();

            IdMenu = idMenu;

            // Waiting on Result blocks the constructor until the definition arrives, so
            // AppFormularioDinamico is set before the view binds; EnviarPeticionAsync later reads
            // it through _formularioDinamico.
            AppFormularioDinamico = Task.Run(async () => await _formularioDinamicoService.ObtenerAppFormularioDinamicoAsync(idMenu)).Result;

            // CargarEntregas is async void and not awaited, so EntregasCollection may still be
            // filling after construction.
            CargarEntregas();
        }

        /// <summary>
        /// Reads the serialized transport from secure storage and adds one display item per
        /// delivery, e.g. number 1234 and client "Cliente A" give "1234 - Cliente A"; IsBusy
        /// brackets the load.
        /// </summary>
        private async void CargarEntregas()
        {
            IsBusy = true;

            var transporte = await _secureStorageService.GetObjectAsync<Transporte>("transporteActivoListJson");

            // With no stored transport the collection stays empty and IsBusy still returns to
            // false.
            if (transporte != null)
            {
                foreach (var item in transporte.Entregas)
                {
                    EntregasCollection.Add(new Entrega() { NombreCliente = item.NumeroEntrega.ToString() + " - " + item.NombreCliente, NumeroEntrega = item.NumeroEntrega });
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Recomputing visibility after removal hides the carousel once the last photo is deleted.
        /// </summary>
        private void EliminarAdjunto(string path)
        {
            ImagenesPahtsList.Remove(path);

            IsVisibleAdjuntosCarrusel = ImagenesPahtsList.Count > 0;
        }

        /// <summary>
        /// A null MediaFile, returned when nothing is chosen, leaves the list and visibility
        /// unchanged.
        /// </summary>
        private async Task SeleccionarFoto()
        {
            MediaFile media = await _camaraService.SeleccionarFotoAsync();

            if (media != null)
            {
                ImagenesPahtsList.Add(media.Path);
                IsVisibleAdjuntosCarrusel = ImagenesPahtsList.Count > 0;
            }
        }

        /// <summary>
        /// Same flow as SeleccionarFoto but with the camera; a cancelled capture adds nothing.
        /// </summary>
        private async Task TomarFoto()
        {
            MediaFile media = await _camaraService.CapturarFotoAsync();

            if (media != null)
            {
                ImagenesPahtsList.Add(media.Path);
                IsVisibleAdjuntosCarrusel = ImagenesPahtsList.Count > 0;
            }
        }

        /// <summary>
        /// Builds one JSON object per listed photo and returns compact text that the caller parses
        /// back with JArray.Parse; "0" is used for a manifest or remesa that is not supplied.
        /// </summary>
        private async Task<string> AdjuntosToJson(string manifiesto = "0", string remesa = "0")
        {
            var adjuntos = new JArray();

            foreach (var item in ImagenesPahtsList)
            {
                var adjunto = new JObject();
                adjunto["NumeroManifiesto"] = $"{manifiesto}";
                adjunto["NumeroRemesa"] = $"{remesa}";
                // Name is manifest, hyphen, user name and the culture-dependent short date with no
                // separator, e.g. "123-u1" followed by the date; the remesa is not part of it.
                adjunto["NombreArchivo"] = $"{manifiesto}-{await _secureStorageService.GetAsync("userName")}{DateTime.Now.ToShortDateString()}";
                // Path.GetExtension yields ".jpg" and removing the first character leaves "jpg",
                // so each path is expected to carry an extension.
                adjunto["Extension"] = Path.GetExtension(item).Remove(0,1);
                // The data URI always declares image/jpeg whatever the file extension.
                adjunto["Base64String"] = $"data:image/jpeg;base64,{await _camaraService.ImagenToBase64Async(item)}";
                adjuntos.Add(adjunto);
            }

            return adjuntos.ToString(Formatting.None);
        }

        /// <summary>
        /// Sends the form or stores it offline; the loading dialog shown here is hidden in the
        /// outer finally on every path, including exceptions.
        /// </summary>
        private async Task EnviarPeticionAsync(string path, string httpAction, List<DatoDinamico> data)
        {
            UserDialogs.Instance.ShowLoading("Guardando...");

            // The service returns the list with the form's parameters added, and that result
            // replaces data for every later step.
            data = await _formularioDinamicoService.AgregarParametrosEnDatosDinamicosAsync(_formularioDinamico, data);

            // Event metadata is appended after the service call, so these keys are always present,
            // and under the same key they overwrite earlier values when the JObject is built.
            data.Add(new DatoDinamico() { Key = "IdTipoEvento", Value = _formularioDinamico.IdTipoEvento });

            data.Add(new DatoDinamico() { Key = "NombreTipoEvento", Value = _formularioDinamico.Titulo });

            data.Add(new DatoDinamico() { Key = "IdUsuario", Value = await _secureStorageService.GetAsync("userName") });

            // The "O" format produces an ISO 8601 round-trip timestamp.
            data.Add(new DatoDinamico() { Key = "FechaEvento", Value = DateTime.Now.ToString("O") });
            data.Add(new DatoDinamico() { Key = "VersionApp", Value = "3.2.0.7" });


            #region json_de_envio

            var jsonRequestObject = new JObject();

            // Null values are dropped and every other value is stored as a string, so 5 becomes
            // "5"; a repeated key keeps the last value because the indexer replaces it.
            foreach (var item in data)
            {
                if (item.Value != null)
                {
                    jsonRequestObject[$"{item.Key}"] = $"{item.Value}";
                }
            }

            // Adjuntos => Fotos
            if(ImagenesPahtsList.Count > 0)
            {
                var manifiesto = await _secureStorageService.GetAsync("manifiesto");
                var remesa = await _secureStorageService.GetAsync("remesa");

                // The four branches only decide which argument stays at its "0" default, e.g. an
                // empty manifest with remesa "R9" gives NumeroManifiesto "0" and NumeroRemesa
                // "R9".
                if (string.IsNullOrEmpty(manifiesto) && string.IsNullOrEmpty(remesa))
                    jsonRequestObject["Adjuntos"] = JArray.Parse(await AdjuntosToJson());
                else if (!string.IsNullOrEmpty(manifiesto) && string.IsNullOrEmpty(remesa))
                    jsonRequestObject["Adjuntos"] = JArray.Parse(await AdjuntosToJson(manifiesto));
                else if (string.IsNullOrEmpty(manifiesto) && !string.IsNullOrEmpty(remesa))
                    jsonRequestObject["Adjuntos"] = JArray.Parse(await AdjuntosToJson(remesa: remesa));
                else if (!string.IsNullOrEmpty(manifiesto) && !string.IsNullOrEmpty(remesa))
                    jsonRequestObject["Adjuntos"] = JArray.Parse(await AdjuntosToJson(manifiesto, remesa));
            }

            // The string form is what gets written to disk when offline.
            string jsonRequest = jsonRequestObject.ToString(Formatting.None);

            // DeserializeObject without a target type returns a Json.NET token equal to
            // jsonRequestObject, which is what the service posts.
            var jsonObject = JsonConvert.DeserializeObject(jsonRequest);

            #endregion

            try
            {
                try
                {
                    // A value of "0" forces the online send even when the connection checks fail.
                    var registraOffline = _formularioDinamico.MenuPerteneciente.RegistraOffline;

                    var jornadaActivaJson = await _secureStorageService.GetObjectAsync<List<AppHome>>("jornadaActivaJson");

                    var usuario = await _usuarioService.ObtenerUsuarioLocal();

                    // Because && binds tighter than ||, sending is allowed for cargo "TERCEROS",
                    // for a first stored jornada started less than 36 hours ago, or for parent
                    // menu 56; e.g. a jornada started 40 hours ago under parent menu 12 falls to
                    // the warning branch.
                    if(usuario.Cargo == "TERCEROS" || (jornadaActivaJson != null && jornadaActivaJson[0].FechaInicioJornada > DateTime.Now.AddHours(-36) || _formularioDinamico.MenuPerteneciente.IdMenuPadre == 56))
                    {
                        // The quality check runs only when a connection exists, and the link
                        // counts as online only above 60.
                        var isOnline = _networkHelper.ValidarEstadoConexion();

                        if (isOnline)
                            isOnline = await _networkHelper.ValidarRed() > 60;

                        if (isOnline || registraOffline == "0")
                        {
                            var directory = new DirectoryInfo(DEFAULTPATH);
                            // Stored offline requests are flushed before the new one, so earlier
                            // events reach the server first.
                            int jsonCount = directory.GetFiles("*.json").Length;

                            if (jsonCount > 0)
                                await _foldersCreation.EnviarPeticionJson();

                            var respuesta = await _formularioDinamicoService.EnviarPeticionAsync(path, httpAction, jsonObject);

                            // Local saving and the transition sync happen only after the server
                            // reports success.
                            if (respuesta.ProcesadoCorrectamente)
                            {
                                await _formularioDinamicoService.GuardarCamposEnLocalAsync(_formularioDinamico, data);

                                var iduser = await _secureStorageService.GetAsync("userName");
                                // Transitions from the server for this user are merged into the
                                // local table by IdEventoTransaccion.
                                var fsmTransitionsApi = await _apiService.GetAsync<List<FSMEventosTransicionesLog>>($"AppV3/AppDinamica/ObtenerEventoTransicion?idUsuario={iduser}");

                                if (fsmTransitionsApi != null)
                                {
                                    var fsmTransitionsLocalDb = await _databaseLocalService.ObtenerListaGenericaAsync<FSMEventosTransicionesLog>();
                                    foreach (var item in fsmTransitionsApi)
                                    {
                                        // A known id is updated in place; for a new id, every
                                        // local transition still open gets FechaHoraFin set to UTC
                                        // now before the insert. The local list is read once
                                        // before the loop.
                                        if (fsmTransitionsLocalDb.Any(evento => evento.IdEventoTransaccion == item.IdEventoTransaccion))
                                        {
                                            await _databaseLocalService.ActualizarGenericoAsync(item);
                                        }
                                        else
                                        {
                                            foreach (var evento in fsmTransitionsLocalDb.Where(transicion => transicion.FechaHoraFin == null)) 
                                            {
                                                evento.FechaHoraFin = DateTime.UtcNow;
                                                await _databaseLocalService.ActualizarGenericoAsync(evento);
                                            }

                                            await _databaseLocalService.GuardarGenericoAsync(item);
                                        }
                                    }
                                }

                                await PopupNavigation.Instance.PushAsync(new SuccessPopup(respuesta.Respuesta));

                                // This response text triggers a reset to the root MasterView; any
                                // other success returns to the parent dynamic menu.
                                if (respuesta.Respuesta.Contains("El viaje ha sido activado"))
                                {
                                    Application.Current.MainPage = ((NavigationService)_navigationService).SetRootPage("MasterView");
                                }
                                else
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(new MenuDinamicoView(_formularioDinamico.MenuPerteneciente.IdMenuPadre, _formularioDinamico.MenuPerteneciente.Nombre));
                                }
                            }
                            else
                            {
                                // A rejected request shows the server message and resets
                                // navigation to MasterView without saving locally.
                                await PopupNavigation.Instance.PushAsync(new ErrorPopup(respuesta.Respuesta));
                                Application.Current.MainPage = ((NavigationService)_navigationService).SetRootPage("MasterView");
                            }
                        }
                        else
                        {

                            // Offline path: the fields are saved locally, the user's newest
                            // transition is closed with SQLite DATETIME('now'), and the request is
                            // written to disk for a later flush.
                            await _formularioDinamicoService.GuardarCamposEnLocalAsync(_formularioDinamico, data);

                            // Single quotes in the user code are doubled so the value stays inside
                            // the SQL string literal.
                            var ultimasTransiciones = await _databaseLocalService.EjecutarLecturaSQL<FSMEventosTransicionesLog>($"SELECT * FROM FSMEventosTransicionesLog where IdUsuario = '{usuario.CodigoUsuario?.Replace("'", "''")}' order by IdEventoTransaccion desc LIMIT 1");
                            await _databaseLocalService.EjecutarLecturaSQL<FSMEventosTransicionesLog>($"Update FSMEventosTransicionesLog Set FechaHoraFin = DATETIME('now') where IdEventoTransaccion = '{ultimasTransiciones.FirstOrDefault()?.IdEventoTransaccion}'");

                            // File name pattern is IdTipoEvento, underscore, yyyyMMddHHmmss and
                            // ".json", e.g. event 7 gives "7_" plus the timestamp.
                            var nombreArchivo = $"{_formularioDinamico.IdTipoEvento}_{DateTime.Now.ToString("yyyyMMddHHmmss")}.json";
                            File.WriteAllText(Path.Combine(DEFAULTPATH, nombreArchivo), jsonRequest);

                            var nuevaTransicion = new FSMEventosTransicionesLog();
                            // The new id follows the newest local one, e.g. 41 gives 42, and with
                            // no rows it starts at 1.
                            nuevaTransicion.IdEventoTransaccion = (ultimasTransiciones.FirstOrDefault()?.IdEventoTransaccion ?? 0) + 1;
                            nuevaTransicion.IdEvento = _formularioDinamico.IdMenu;
                            nuevaTransicion.FechaHoraInicio = DateTime.Now;
                            nuevaTransicion.FechaHoraFin = null;
                            nuevaTransicion.IdVehiculo = await _secureStorageService.GetAsync("placa");
                            nuevaTransicion.IdUsuario = usuario.CodigoUsuario;
                            nuevaTransicion.FuenteEvento = "App_Movil_Offline";

                            var fsmTransitionsLocalDb = await _databaseLocalService.ObtenerListaGenericaAsync<FSMEventosTransicionesLog>();

                            // If the id already exists the record is overwritten; otherwise every
                            // stored transition is given FechaHoraFin as UTC now before the new
                            // open one is inserted.
                            if (fsmTransitionsLocalDb.Any(evento => evento.IdEventoTransaccion == nuevaTransicion.IdEventoTransaccion))
                            {
                                await _databaseLocalService.ActualizarGenericoAsync(nuevaTransicion);
                            }
                            else
                            {
                                foreach (var evento in fsmTransitionsLocalDb)
                                {
                                    evento.FechaHoraFin = DateTime.UtcNow;
                                    await _databaseLocalService.ActualizarGenericoAsync(evento);
                                }

                                await _databaseLocalService.GuardarGenericoAsync(nuevaTransicion);
                            }

                            await PopupNavigation.Instance.PushAsync(new SuccessPopup("En este momento no cuenta con una conexión a internet estable, Se guardaran los datos localmente"));

                            // Unlike the online success path, the offline path always returns to
                            // the parent menu.
                            await Application.Current.MainPage.Navigation.PushAsync(new MenuDinamicoView(_formularioDinamico.MenuPerteneciente.IdMenuPadre, _formularioDinamico.MenuPerteneciente.Nombre));
                        }
                    }
                    else
                    {
                        // The warning states the start of the first stored jornada, or says it is
                        // not registered when none is stored, and then navigation resets to
                        // MasterView.
                        if (jornadaActivaJson == null)
                        {
                            await PopupNavigation.Instance.PushAsync(new WarningPopup("Parece que has olvidado registrar un fin de jornada porque la última jornada laboral iniciada fue el NO REGISTRA FECHA. Debes finalizar la jornada anterior e iniciar una nueva para poder seguir registrando eventos."));
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new WarningPopup($"Parece que has olvidado registrar un fin de jornada porque la última jornada laboral iniciada fue el {jornadaActivaJson[0].FechaInicioJornada.ToString("MM/dd/yyyy hh:mm tt")}. Debes finalizar la jornada anterior e iniciar una nueva para poder seguir registrando eventos."));
                        }

                        Application.Current.MainPage = ((NavigationService)_navigationService).SetRootPage("MasterView");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the send or store steps is reported to App Center with the
                    // user name, shown to the user, and followed by a reset to MasterView.
                    Crashes.TrackError(ex, new Dictionary<string,string>{ {"Usuario", GlobalSettings.UserName} });
                    await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Solicitud fallida por favor intenta más tarde. Mensaje: {ex.Message}"));
                    Application.Current.MainPage = ((NavigationService)_navigationService).SetRootPage("MasterView");
                }
            }
            finally
            {
                // Runs even when the catch block itself throws, so the loading overlay never stays
                // up.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Checks fields in order and stops at the first problem, showing one warning; only when
        /// neither flag is set does it call EnviarPeticionAsync.
        /// </summary>
        public async Task ValidarCampos(string path, string httpAction, List<DatoDinamico> data)
        {
            bool faltaRemesa = false;
            bool faltaCampo = false;

            foreach (var dato in data)
            {
                if(dato.Value == null)
                {
                    // A null delivery or remesa value stops validation only when the field is
                    // marked required with "1".
                    if (dato.Key == "NumeroEntrega" || dato.Key == "Remesa")
                    {

                        if (dato.Requerido == "1")
                        {
                            await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un numero entrega"));
                            faltaRemesa = true;
                            break;
                        }
                    }
                }
                
                if (dato.Key == "NumeroEntrega" || dato.Key == "Remesa")
                {
                    // The pattern needs a leading digit and then at least one word character or
                    // hyphen, so "123-A" passes while "A123" and "7" fail.
                    if (dato.Requerido == "1" && !System.Text.RegularExpressions.Regex.IsMatch(dato.Value.ToString(), @"^\d[\w\-]+$"))
                    {
                        await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un numero entrega"));
                        faltaRemesa = true;
                        break;
                    }
                }

                if(IdMenu==10 || IdMenu==20)
                {
                    await _foldersCreation.EnviarPeticionJson(dato.Value.ToString());
                    break;
                }

                // Null, empty or "0" all count as no selection, but only fields with Requerido "1"
                // block the send.
                if (dato.Value == null || string.IsNullOrEmpty(dato.Value.ToString()) || dato.Value.ToString() == "0")
                {
                    if (dato.Requerido != null && dato.Requerido == "1") 
                    {
                        await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un valor para " + dato.Key));
                        faltaCampo = true;
                        break;
                    }
                }
            }

            if(!faltaRemesa && !faltaCampo) 
            {
                await EnviarPeticionAsync(path, httpAction, data);
            }
        }

    }
}
