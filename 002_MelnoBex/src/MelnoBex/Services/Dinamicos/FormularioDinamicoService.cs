/*
 * Builds server-defined forms and the data they submit. ObtenerAppFormularioDinamicoAsync
 * assembles a form from local SQL tables: header, parameters, active fields, parent menu, lists
 * and active buttons. It then fills dynamic list fields from the API or, when the connectivity
 * check fails, from JSON held in secure storage. After entry, GuardarCamposEnLocalAsync stores
 * flagged fields, AgregarParametrosEnDatosDinamicosAsync appends location and stored identifiers,
 * and EnviarPeticionAsync sends the data with the chosen verb. Secure storage keys such as
 * "userName", "manifiesto", "placa" and "remesa" are state shared across these calls. On failure
 * the other lookup methods show an error popup and close the current page.
 */
using Acr.UserDialogs;
using MelnoBex.Models.Dinamicos;
using MelnoBex.Models.General;
using MelnoBex.Models.Operaciones;
using MelnoBex.Services.Common;
using MelnoBex.Services.Network;
using MelnoBex.Views.Popups.NotificacionesApp;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelnoBex.Services.Dinamicos
{
    /// <summary>
    /// Stateless apart from the injected services, so one instance can serve many forms; every
    /// public method reads what it needs from local SQL, secure storage or the API at call time.
    /// </summary>
    public class FormularioDinamicoService : IFormularioDinamicoService
    {
        private readonly IApiService _apiService;
        private readonly ISecureStorageService _secureStorageService;
        private readonly IGeolocationService _geolocationService;
        private readonly IDatabaseLocalService _databaseLocalService;
        private readonly INetworkHelper _networkHelper;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Services are resolved through DependencyService at construction, so their
        /// implementations must be registered before this service is created; the navigation
        /// service is taken from the static App property at that same moment.
        /// </summary>
        public FormularioDinamicoService()
        {
            _apiService = DependencyService.Get<IApiService>();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
            _geolocationService = DependencyService.Get<IGeolocationService>();
            _databaseLocalService = DependencyService.Get<IDatabaseLocalService>();
            _networkHelper = DependencyService.Get<INetworkHelper>();
            _navigationService = App.NavigationService;
        }

        /// <summary>
        /// The action is matched case-sensitively against the four lowercase verbs; any other
        /// value, such as "POST", sends nothing and returns the freshly constructed default
        /// response. For "delete" and "get" the data argument is ignored. Any exception is turned
        /// into a response with ProcesadoCorrectamente false and the exception message appended, so
        /// callers inspect that flag instead of catching.
        /// </summary>
        public async Task<RespuestaProcesoEventoLogistico> EnviarPeticionAsync(string path, string action, object data)
        {
            RespuestaProcesoEventoLogistico respuesta = new RespuestaProcesoEventoLogistico();
            try
            {
                switch (action)
                {
                    case "post":
                        respuesta = await _apiService.PostAsync<RespuestaProcesoEventoLogistico>(path, data);
                        break;

                    case "put":
                        respuesta = await _apiService.PutAsync<RespuestaProcesoEventoLogistico>(path, data);
                        break;

                    case "delete":
                        respuesta = await _apiService.DeleteAsync<RespuestaProcesoEventoLogistico>(path);
                        break;

                    case "get":
                        respuesta = await _apiService.GetAsync<RespuestaProcesoEventoLogistico>(path);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The crash report is tagged with the current user name so errors can be grouped
                // per driver.
                var parametros = new Dictionary<string, string>
                {
                    { "Usuario",GlobalSettings.UserName },
                };
                Crashes.TrackError(ex, parameters: parametros);
                respuesta = new RespuestaProcesoEventoLogistico
                {
                    ProcesadoCorrectamente = false,
                    Respuesta = "Ha ocurrido un error inesperado. Detalle del error: " + ex.Message
                };
            }

            return respuesta;
        }

        /// <summary>
        /// Runs in a fixed order: header, parameters, fields, parent menu, lists of select-type
        /// fields, buttons, and finally the remote items of dynamic fields. The last pass depends
        /// on the Lista objects and their parametros loaded in the list step. Only local SQL is
        /// used until the final pass, which may call the API per field.
        /// </summary>
        public async Task<AppFormularioDinamico> ObtenerAppFormularioDinamicoAsync(int idMenu)
        {
            AppFormularioDinamico formularioDinamico = new AppFormularioDinamico();
            List<AppListaItem> listaDinamica = new List<AppListaItem>();
            // DATOS GENERALES DEL FORMULARIO DINAMICO
            string consultageneral = $@"SELECT 
AppFormularioDinamico.IdFormulario, AppFormularioDinamico.IdMenu, AppFormularioDinamico.Titulo, AppFormularioDinamico.Descripcion, AppFormularioDinamico.IdTipoEvento,
AppFormularioDinamico.RequiereUltimoEvento FROM AppFormularioDinamico inner join AppMenu ON AppMenu.IdMenu = AppFormularioDinamico.IdMenu WHERE AppFormularioDinamico.IdMenu = {idMenu}";
            var formularioDinamicoConsulta = await _databaseLocalService.EjecutarLecturaSQL<AppFormularioDinamico>(consultageneral);
            // Only the first matching form row is kept; its IdFormulario is the key for the
            // parameter query that follows.
            formularioDinamico = formularioDinamicoConsulta.FirstOrDefault();

            // LISTA DE PARAMETROS ASOCIADOS AL FORMULARIO DINAMICO
            var consultaParametros = $@"Select AppFormularioParametro.IdFormulario, AppFormularioParametro.IdParametro, AppFormularioParametro.Nombre from AppFormularioParametro where AppFormularioParametro.IdFormulario = {formularioDinamico.IdFormulario}";
            var parametrosconsulta = await _databaseLocalService.EjecutarLecturaSQL<AppFormularioParametro>(consultaParametros);
            // These parameter rows drive AgregarParametrosEnDatosDinamicosAsync, which turns each
            // name into extra submitted values.
            formularioDinamico.ParametrosFormulario = parametrosconsulta;

            // SE OBTIENEN LOS CAMPOS ASOCIADOS AL FORMULARIO DINAMICO
            string consulta = $@"SELECT campo.IdCampo, campo.CodigoRol, campo.Nombre, campo.CodigoFormulario,campo.Label,campo.TipoDato,campo.Descripcion,campo.Orden,campo.Estado,
 campo.GuardarEnLocal, campo.Requerido, campo.IdCampoPadre FROM AppCamposFormulario campo inner join AppFormularioDinamico formulario ON campo.codigoformulario = formulario.idformulario WHERE formulario.IdMenu = {idMenu} and campo.Estado = 1";
            // Fields are joined through the menu id rather than the form id read above, and only
            // rows with Estado = 1 are returned.
            var campos = await _databaseLocalService.EjecutarLecturaSQL<AppCamposFormulario>(consulta);
            formularioDinamico.CamposFormulario = campos;

            // SE OBTIENEN LOS DATOS DEL MENU PERTENECIENTE AL FORMULARIO
            string consultamenupertenencia = $@"select p.Nombre, h.IdMenuPadre, h.RegistraOffline, h.Orden from AppMenu h inner join AppMenu p on p.IdMenu = h.IdMenuPadre where h.IdMenu = {idMenu}";
            // Self-join of AppMenu: h is the form's own menu and p its parent, giving the parent's
            // name with the child's IdMenuPadre, RegistraOffline and Orden. Because it is an inner
            // join, a menu with no parent yields no row and MenuPerteneciente becomes null.
            var menuConsulta = await _databaseLocalService.EjecutarLecturaSQL<AppMenu>(consultamenupertenencia);
            formularioDinamico.MenuPerteneciente = menuConsulta.FirstOrDefault();
            //OBTENER LISTAS ASOCIADAS A CAMPOS DINAMICOS
            for (int i = 0; i < formularioDinamico.CamposFormulario.Count; i++)
            {
                // The substring test is case-sensitive and matches "select", "dynamic_select",
                // "dynamic_select_entrega" and any other type containing that text; "carouselView"
                // does not contain it.
                if (formularioDinamico.CamposFormulario[i].TipoDato.Contains("select"))
                {
                    string consultaLista = $@"select * from AppLista where AppLista.IdCampo = {formularioDinamico.CamposFormulario[i].IdCampo}";
                    var consultaLis = await _databaseLocalService.EjecutarLecturaSQL<AppLista>(consultaLista);
                    var lista = consultaLis.FirstOrDefault();

                    // "estatica" lists get their items from the local AppListaItem table now.
                    // "dinamica" lists get only their request parameters here; their items are
                    // fetched in the pass below. Any other Tipo leaves both items and parametros
                    // unset.
                    if (lista.Tipo == "estatica")
                    {
                        string consultalistaitem = $"select IdItem, IdLista, Nombre, Valor, IdItemDependiente from AppListaItem where AppListaItem.IdLista = {lista.IdLista}";
                        var itemsConsulta = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>(consultalistaitem);
                        lista.items = itemsConsulta;
                    }
                    else if (lista.Tipo == "dinamica")
                    {
                        string consultalistdinamicaparam = $"select * from AppListaDinamicaParametro where AppListaDinamicaParametro.IdLista = {lista.IdLista}";
                        var parametrosdinamicos = await _databaseLocalService.EjecutarLecturaSQL<AppListaDinamicaParametro>(consultalistdinamicaparam);
                        lista.parametros = parametrosdinamicos;
                    }
                    formularioDinamico.CamposFormulario[i].Lista = lista;
                }
            }

            // OBTENER BOTONES ASOCIADOS A FORMULARIO DINAMICO
            string consultaBotones = $"SELECT boton.* FROM AppBotonesFormulario boton inner join AppFormularioDinamico formulario ON boton.codigoformulario = formulario.idformulario WHERE formulario.IdMenu = {idMenu} and boton.Estado=1";
            var botonesConsulta = await _databaseLocalService.EjecutarLecturaSQL<AppBotonesFormulario>(consultaBotones);
            formularioDinamico.BotonesFormulario = botonesConsulta;

            // SE RECORRE LA LISTA COMPLETA DE LOS CAMPOS, LOS CAMPOS CON TIPO DE DATO SIMILARES CONCLUIDO CON TEXTO SELECT, SE LES CARGAN VALORES 
            int index = 0;
            // Declared outside the loop, so once one field's check succeeds the flag stays true
            // for every later field in this call, even if a later check fails.
            bool conexion = false;
            foreach (var campo in formularioDinamico.CamposFormulario)
            {
                // Only these three exact types load remote items; other select types keep whatever
                // the list step assigned.
                if (campo.TipoDato == "dynamic_select" || campo.TipoDato == "carouselView" || campo.TipoDato == "dynamic_select_entrega") 
                {
                    // SE RECORRE LOS PARAMETROS DE ESTE CAMPO, SE RECORRE EL NOMBRE PARA ACLARAR LO QUE HACE
                    // EN ESTE CASO VALIDA SI CORRESPONDE AL CAMPO DEL CODIGO Y SE LE ASIGNA SU VALOR

                    string valoresAAgregar = "";
                    // Built as "Name=value&" per list parameter. Example: parameters IdUsuario and
                    // Placa with stored "u1" and "ABC123" give "IdUsuario=u1&Placa=ABC123&",
                    // trailing ampersand included. Values are appended exactly as stored.
                    string urlPath = "";
                    foreach (var parametro in campo.Lista.parametros)
                    {
                        switch (parametro.NombreParametro)
                        {
                            case "IdUsuario":
                                valoresAAgregar = await _secureStorageService.GetAsync("userName");
                                break;
                            case "NumeroManifiesto":
                                valoresAAgregar = await _secureStorageService.GetAsync("manifiesto");
                                break;
                            case "Placa":
                                valoresAAgregar = await _secureStorageService.GetAsync("placa");
                                break;
                            case "NumeroRemesa":
                                valoresAAgregar = await _secureStorageService.GetAsync("remesa");
                                break;
                            // An unrecognised parameter name still contributes "Name=&" to the
                            // query string.
                            default:
                                valoresAAgregar = "";
                                break;
                        }

                        urlPath = urlPath + parametro.NombreParametro + "=" + valoresAAgregar + "&";
                    }
                    // SE VALIDA LA CONEXION DEL DISPOSITIVO
                    try
                    {
                        // Two-stage check: the device must report a connection, and then the value
                        // from ValidarRed must be strictly greater than 60. For example, 60 counts
                        // as offline and 61 as online.
                        bool network = _networkHelper.ValidarEstadoConexion();
                        if (network)
                        {
                            var infoRed = await _networkHelper.ValidarRed();
                            network = infoRed > 60;
                        }
                        if (network)
                        {
                            conexion = true;
                        }
                        // The three name branches below issue the same calls. Online it is a GET
                        // to UrlPeticion plus "?" and urlPath. Offline it reads JSON stored under
                        // the UrlPeticion string itself as the storage key; this method does not
                        // write that key.
                        if (campo.TipoDato == "dynamic_select" || campo.TipoDato == "dynamic_select_entrega")
                        {
                            if (campo.Nombre == "NumeroManifiesto")     // SE VALIDA PORQUE ES SELECCIÓN DE MANIFIESTO
                            {
                                if (conexion)   //se valida la conexión
                                {
                                    //se consumen las listas de datos dinamicos

                                    listaDinamica = await _apiService.GetAsync<List<AppListaItem>>(campo.Lista.UrlPeticion + "?" + urlPath);
                                }
                                else
                                {
                                    //se consumen las listas de datos dinamicos desde el cache

                                    listaDinamica = JsonConvert.DeserializeObject<List<AppListaItem>>(await _secureStorageService.GetAsync(campo.Lista.UrlPeticion));
                                }
                            }
                            else if (campo.Nombre == "NumeroEntrega")   // SE VALIDA PORQUE ES SELECCIÓN DE ENTREGA
                            {
                                if (conexion)   //se valida la conexión
                                {
                                    //se consumen las listas de datos dinamicos
                                    listaDinamica = await _apiService.GetAsync<List<AppListaItem>>(campo.Lista.UrlPeticion + "?" + urlPath);
                                }
                                else
                                {
                                    //se consumen las listas de datos dinamicos desde el cache

                                    listaDinamica = JsonConvert.DeserializeObject<List<AppListaItem>>(await _secureStorageService.GetAsync(campo.Lista.UrlPeticion));
                                }
                            }
                            else
                            {
                                if (conexion)   //se valida la conexión
                                {
                                    //se consumen las listas de datos dinamicos
                                    listaDinamica = await _apiService.GetAsync<List<AppListaItem>>(campo.Lista.UrlPeticion + "?" + urlPath);
                                }
                                else
                                {
                                    //se consumen las listas de datos dinamicos desde el cache
                                    listaDinamica = JsonConvert.DeserializeObject<List<AppListaItem>>(await _secureStorageService.GetAsync(campo.Lista.UrlPeticion));
                                }
                            }
                        }
                        else if (campo.TipoDato == "carouselView") //se valida si tiene carousel
                        {
                            //se consumen las listas de datos dinamicos
                            listaDinamica = await _apiService.GetAsync<List<AppListaItem>>(campo.Lista.UrlPeticion + "?" + urlPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, whether network, HTTP or JSON, is logged and gives the
                        // field an empty item list. listaDinamica is cleared so the block below
                        // also assigns an empty list instead of reusing a previous field's items.
                        var parametros = new Dictionary<string, string>
                        {
                            { "Usuario",GlobalSettings.UserName },
                        };
                        Crashes.TrackError(ex, parameters: parametros);
                        formularioDinamico.CamposFormulario[index].Lista.items = new List<AppListaItem>();
                        listaDinamica = null;
                    }

                    // A null result, from the API or from JSON "null", is replaced with an empty
                    // list, so each field handled here ends with a non-null items collection.
                    if (listaDinamica == null)
                    {
                        formularioDinamico.CamposFormulario[index].Lista.items = new List<AppListaItem>();
                    }
                    else
                    {
                        formularioDinamico.CamposFormulario[index].Lista.items = listaDinamica;
                    }
                }                
                index++;
            }

            return formularioDinamico;
        }

        /// <summary>
        /// For each field whose GuardarEnLocal is the string "1", every DatoDinamico with a key
        /// equal to the field name is written to secure storage under that name via ToString.
        /// Example: field "Placa" with value ABC123 stores "ABC123" under key "Placa". Null values
        /// are skipped, so the earlier stored value stays; duplicate keys overwrite in list order.
        /// </summary>
        public async Task GuardarCamposEnLocalAsync(AppFormularioDinamico formularioDinamico, List<DatoDinamico> datos)
        {
            foreach (var campo in formularioDinamico.CamposFormulario)
            {
                // OBTENEMOS LOS CAMPOS QUE LLEVEN GUARDAR EN LOCAL Y OBTIENE SU VALOR DE LOS DATOS DINAMICOS 
                if (campo.GuardarEnLocal == "1")
                {
                    foreach (var dato in datos)
                    {
                        if (dato.Key == campo.Nombre)
                        {
                            if (dato.Value != null)
                            {
                                //SE GUARDA EL VALOR DEL OBJETO DINAMICO EN VALUE
                                await _secureStorageService.SetAsync(dato.Key, dato.Value.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends to the caller's list and returns that same list, in the order of
        /// ParametrosFormulario; nothing is deduplicated, so calling twice adds the values twice.
        /// </summary>
        public async Task<List<DatoDinamico>> AgregarParametrosEnDatosDinamicosAsync(AppFormularioDinamico formularioDinamico, List<DatoDinamico> datos)
        {
            foreach (var parametro in formularioDinamico.ParametrosFormulario)
            {
                switch (parametro.Nombre)
                {
                    case "Geolocalizacion":
                        // Neither helper returns null, because both fall back to
                        // default-constructed objects. A location or address failure therefore
                        // still adds all four geo entries instead of throwing here.
                        var location = await ObtenerGeolocalizacionActualAsync();
                        var placemark = await ObtenerDescripcionPosicionPorUbicacionAsync(location);

                        datos.Add(new DatoDinamico
                        {
                            Key = "GeoLongitud",
                            Value = location.Longitude
                        });
                        datos.Add(new DatoDinamico
                        {
                            Key = "GeoLatitud",
                            Value = location.Latitude
                        });
                        datos.Add(new DatoDinamico
                        {
                            Key = "GeoAltitud",
                            Value = location.Altitude
                        });
                        // Joins five placemark parts with single spaces; parts that are null
                        // become empty strings, so an empty placemark yields only the four spaces.
                        datos.Add(new DatoDinamico
                        {
                            Key = "DescripcionPosicion",
                            Value = placemark.SubThoroughfare + " " + placemark.Thoroughfare + " " + placemark.Locality + " " + placemark.AdminArea + " " + placemark.CountryCode
                        });
                        break;

                    case "IdUsuario":
                        datos.Add(new DatoDinamico
                        {
                            Key = "IdUsuario",
                            Value = await _secureStorageService.GetAsync("userName")
                        });
                        break;

                    case "NumeroManifiesto":
                        var numeroManifiesto = await _secureStorageService.GetAsync("manifiesto");   //se obtiene número manifiesto del cache 
                        datos.Add(new DatoDinamico
                        {
                            Key = "NumeroManifiesto", //se agrega parámetro de numero de manifiesto
                            Value = numeroManifiesto
                        });
                        break;

                    // The parameter name and the emitted key differ: PlacaVehiculo is read from
                    // storage key "placa" and sent as "Placa".
                    case "PlacaVehiculo":
                        var placa_vehiculo = await _secureStorageService.GetAsync("placa");   //se obtiene placa vehiculo del cache 
                        datos.Add(new DatoDinamico
                        {
                            Key = "Placa", //se agrega parámetro de placa
                            Value = placa_vehiculo
                        });
                        break;

                    // NumeroRemesa is read from storage key "remesa" but sent under the key
                    // "NumeroEntrega".
                    case "NumeroRemesa":
                        var numero_remesa = await _secureStorageService.GetAsync("remesa");   //se obtiene número remesa del cache
                        datos.Add(new DatoDinamico
                        {
                            Key = "NumeroEntrega", //se agrega parámetro de número entrega
                            Value = numero_remesa
                        });
                        break;

                    // Any other parameter name is looked up in secure storage under that same
                    // name, for instance a value stored by GuardarCamposEnLocalAsync, and is added
                    // only when non-empty.
                    default:
                        var DatoEnCache = await _secureStorageService.GetAsync(parametro.Nombre);
                        if (!String.IsNullOrEmpty(DatoEnCache))
                        {
                            datos.Add(new DatoDinamico
                            {
                                Key = parametro.Nombre,
                                Value = DatoEnCache
                            });

                        }
                        break;
                }
            }
            return datos;
        }

        /// <summary>
        /// Tries a fresh fix first and, only if that throws, the last known location. A null from
        /// either becomes a default-constructed Location so callers can read its properties
        /// directly.
        /// </summary>
        private async Task<Xamarin.Essentials.Location> ObtenerGeolocalizacionActualAsync()
        {
            Xamarin.Essentials.Location location = null;
            try
            {
                location = await _geolocationService.GetCurrentLocation();
            }
            catch (Exception)
            {
                location = await _geolocationService.GetLastKnownLocationAsync();
            }

            if (location == null)
            {
                return new Xamarin.Essentials.Location();
            }

            return location;
        }
        /// <summary>
        /// Any failure of reverse geocoding is ignored, and a missing result becomes an empty
        /// Placemark whose text properties are null.
        /// </summary>
        private async Task<Xamarin.Essentials.Placemark> ObtenerDescripcionPosicionPorUbicacionAsync(Xamarin.Essentials.Location location)
        {
            Xamarin.Essentials.Placemark placemark = null;
            try
            {
                placemark = await _geolocationService.GetAddressAsync(location);
            }
            catch
            {

            }
            if (placemark == null)
            {
                return new Xamarin.Essentials.Placemark();
            }
            return placemark;
        }



        /// <summary>
        /// Online, the list is fetched and saved as JSON under "manifiestosPorFinalizarListJson".
        /// Offline, that saved JSON is read, with "[]" when nothing was saved, so the result is an
        /// empty list instead of null.
        /// </summary>
        public async Task<List<AppListaItem>> SeleccionarManifiestosFinalizadosPorConductor()
        {
            List<AppListaItem> itemManifiestoFinalizado = new List<AppListaItem>();
            // The stored user name becomes a path segment of the request, so it must be set before
            // this call.
            string user = await _secureStorageService.GetAsync("userName");
            try
            {
                //se valida la conexion con la red
                bool network = _networkHelper.ValidarEstadoConexion();
                if (network)
                {
                    var infoRed = await _networkHelper.ValidarRed();
                    network = infoRed > 60;
                }
                if (network)    //se valida si hay conexión
                {
                    itemManifiestoFinalizado = await _apiService.GetAsync<List<AppListaItem>>($"AppV3/SeleccionarManifiestosFinalizadosPorConductor/{user}");
                    await _secureStorageService.SetObjectAsync("manifiestosPorFinalizarListJson", itemManifiestoFinalizado);
                }
                else
                {
                    //se consume del cache
                    itemManifiestoFinalizado = JsonConvert.DeserializeObject<List<AppListaItem>>(await _secureStorageService.GetAsync("manifiestosPorFinalizarListJson") ?? "[]");
                }
            }
            catch (Exception ex)
            {
                var parametros = new Dictionary<string, string>
                {
                    { "Usuario",GlobalSettings.UserName },
                };
                Crashes.TrackError(ex, parameters: parametros);
                await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Ha ocurrido un error inesperado al cargar los datos, por favor intenta más tarde o comunicate con el equipo de soporte. Detalle del error: {ex.Message}"));
                // After the popup the current page is popped from the main navigation stack. The
                // method still returns its initial empty list, so the caller continues with no
                // items.
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }
            return itemManifiestoFinalizado;
        }

        /// <summary>
        /// A plain API call with no connectivity check or cache; on failure the freshly constructed
        /// AppCierreCumplido is returned after the popup and page pop.
        /// </summary>
        public async Task<AppCierreCumplido> SeleccionarManifiestosPendientesFinalizadosPorConductor()
        {
            AppCierreCumplido itemManifiestoFinalizado = new AppCierreCumplido();
            string user = await _secureStorageService.GetAsync("userName");
            try
            {
                itemManifiestoFinalizado = await _apiService.GetAsync<AppCierreCumplido>($"AppV3/SeleccionarManifiestosPendientesFinalizadosPorConductor/{user}");
            }
            catch (Exception ex)
            {
                var parametros = new Dictionary<string, string>
                {
                    { "Usuario",GlobalSettings.UserName },
                };
                Crashes.TrackError(ex, parameters: parametros);
                await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Ha ocurrido un error inesperado al cargar los datos, por favor intenta más tarde o comunicate con el equipo de soporte. Detalle del error: {ex.Message}"));
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }
            return itemManifiestoFinalizado;
        }

        // METODO DE CONSUMO DE API PARA SELECCIONAR LAS LISTAS DINAMICAS SEGÚN IDITEMDEPENDIENTE (METODO HIJO)
        public async Task<List<AppListaItem>> SeleccionarListaItemsPorIdItemDependiente(int IdItemDependiente)
        {
            // Children of a selected item are fetched by the parent's id; on failure the empty
            // list is returned after the error popup and page pop.
            List<AppListaItem> itemListaDinamica = new List<AppListaItem>();

            try
            {
                itemListaDinamica = await _apiService.GetAsync<List<AppListaItem>>($"AppV3/SeleccionarListaItemsPorIdItemDependiente/{IdItemDependiente}");
            }
            catch (Exception ex)
            {
                var parametros = new Dictionary<string, string>
                {
                    { "Usuario",GlobalSettings.UserName },
                };
                Crashes.TrackError(ex, parameters: parametros);
                await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Ha ocurrido un error inesperado al cargar los datos, por favor intenta más tarde o comunicate con el equipo de soporte. Detalle del error: {ex.Message}"));
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }

            return itemListaDinamica;
        }

        public async Task<List<AppListaItem>> SeleccionarListaItemsPorIdLista(int IdLista)
        {
            // Fetches a list's items by list id with no offline fallback; errors leave the initial
            // empty list.
            List<AppListaItem> itemListaDinamica = new List<AppListaItem>();

            try
            {
                itemListaDinamica = await _apiService.GetAsync<List<AppListaItem>>($"AppV3/SeleccionarListaItemsPorIdLista/{IdLista}");
            }
            catch (Exception ex)
            {
                var parametros = new Dictionary<string, string>
                {
                    { "Usuario",GlobalSettings.UserName },
                };
                Crashes.TrackError(ex, parameters: parametros);
                await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Ha ocurrido un error inesperado al cargar los datos, por favor intenta más tarde o comunicate con el equipo de soporte. Detalle del error: {ex.Message}"));
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }
            return itemListaDinamica;
        }

        /// <summary>
        /// The id is nullable; a null value interpolates as an empty string, giving a path ending
        /// in "/". Unlike most methods here, the error path shows the popup and pops the page
        /// without logging to Crashes.
        /// </summary>
        public async Task<AppListaItem> SeleccionarListaItemsPorIdItem(int? IdItem)
        {
            AppListaItem item = new AppListaItem();

            try
            {
                item = await _apiService.GetAsync<AppListaItem>($"AppV3/SeleccionarListaItemsPorIdItem/{IdItem}");
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Ha ocurrido un error inesperado al cargar los datos, por favor intenta más tarde o comunicate con el equipo de soporte. Detalle del error: {ex.Message}"));
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }

            return item;
        }

        public async Task<List<AppListaItem>> SeleccionarEntregasPorManifiestoFinalizado(int numeroManifiesto)
        {
            // The manifest number is formatted into the path; failures return the empty list after
            // the popup and page pop.
            List<AppListaItem> itemEntregaManifiestoFinalizado = new List<AppListaItem>();

            try
            {
                itemEntregaManifiestoFinalizado = await _apiService.GetAsync<List<AppListaItem>>($"AppV3/SeleccionarEntregasPorManifiestoFinalizado/{numeroManifiesto}");
            }
            catch (Exception ex)
            {
                var parametros = new Dictionary<string, string>
                {
                    { "Usuario", GlobalSettings.UserName },
                };
                Crashes.TrackError(ex, parameters: parametros);
                await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Ha ocurrido un error inesperado al cargar los datos, por favor intenta más tarde o comunicate con el equipo de soporte. Detalle del error: {ex.Message}"));
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }

            return itemEntregaManifiestoFinalizado;
        }

        public async Task<List<AppCierreCumplido>> SeleccionarCierreCumplidoAdjuntosGDPorNumeroManifiesto(string NumeroManifiesto)
        {
            List<AppCierreCumplido> adjuntosEnviados = new List<AppCierreCumplido>();
            try
            {
                // The loading indicator is hidden in the finally block, so it is dismissed on
                // success, on the offline path and after the error popup.
                UserDialogs.Instance.ShowLoading("Consultando");
                //se valida la conexion con la red
                bool network = _networkHelper.ValidarEstadoConexion();
                if (network)
                {
                    var infoRed = await _networkHelper.ValidarRed();
                    network = infoRed > 60;
                }
                if (network)    //se valida si hay conexión
                {
                    // se reciben los documentos enviados por api
                    adjuntosEnviados = await _apiService.GetAsync<List<AppCierreCumplido>>($"AppV3/SeleccionarCierreCumplidoAdjuntosGDPorNumeroManifiesto/{NumeroManifiesto}") ?? new List<AppCierreCumplido>();

                    //SE GUARDAN EL JSON CON LOS DOCUMENTOS ENVIADOS EN CACHE
                    await _secureStorageService.SetObjectAsync("adjuntosEnviadosListJson", adjuntosEnviados);
                }
                else
                {
                    // se reciben los documentos enviados desde el cache(se recupera validación para mostrar docuemntos enviados)
                    var adjuntosEnviadosCache = await _secureStorageService.GetAsync("adjuntosEnviadosListJson");
                    if (adjuntosEnviadosCache != null)
                    {
                        adjuntosEnviados = JsonConvert.DeserializeObject<List<AppCierreCumplido>>(adjuntosEnviadosCache);
                    }
                }
            }
            catch (Exception ex)
            {
                var parametros = new Dictionary<string, string>
                {
                    { "Usuario", GlobalSettings.UserName },
                };
                Crashes.TrackError(ex, parameters: parametros);
                await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Ha ocurrido un error inesperado al obtener los documentos enviados, por favor intenta más tarde o comunicate con el equipo de soporte. Detalle del error: {ex.Message}"));
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }

            return adjuntosEnviados;
        }

        public async Task<List<RemesasPorNumeroEntrega>> SeleccionarRemesaPorNumeroEntrega(int numeroEntrega)
        {
            List<RemesasPorNumeroEntrega> consultaRemesa = new List<RemesasPorNumeroEntrega>();

            try
            {
                // This lookup uses the "Evento/" route with a query-string argument instead of the
                // "AppV3/" path segments used elsewhere.
                consultaRemesa = await _apiService.GetAsync<List<RemesasPorNumeroEntrega>>($"Evento/SeleccionarRemesaPorNumeroEntrega?numeroEntrega={numeroEntrega.ToString()}");
            }
            catch (Exception ex)
            {
                var parametros = new Dictionary<string, string>
                {
                    { "Usuario",GlobalSettings.UserName },
                };
                Crashes.TrackError(ex, parameters: parametros);
                await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Ha ocurrido un error inesperado al cargar los datos, por favor intenta más tarde o comunicate con el equipo de soporte. Detalle del error: {ex.Message}"));
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }
            return consultaRemesa;
        }

        /// <summary>
        /// Route, configuration and manifest are joined as path segments in that order. The offline
        /// cache under "peajesListJson" is a single key for all arguments, so it holds the last
        /// fetched set; with nothing saved, "[]" yields an empty list.
        /// </summary>
        public async Task<List<PeajesManifiesto>> ObtienePeajesPorRutaConfiguracion(string ruta, string configuracion, string manifiesto)
        {
            List<PeajesManifiesto> peajes = new List<PeajesManifiesto>();
            try
            {
                //se valida la conexion con la red
                bool network = _networkHelper.ValidarEstadoConexion();
                if (network)
                {
                    var infoRed = await _networkHelper.ValidarRed();
                    network = infoRed > 60;
                }
                if (network)    //se valida si hay conexión
                {
                    // se reciben los peajes por devolver
                    peajes = await _apiService.GetAsync<List<PeajesManifiesto>>("AppV3/ObtienePeajesPorRutaConfiguracion/" + ruta + "/" + configuracion + "/" + manifiesto);

                    //SE GUARDAN EL JSON CON LOS PEAJES 
                    await _secureStorageService.SetObjectAsync("peajesListJson", peajes);
                }
                else
                {
                    // se reciben los peajes desde el cache
                    var peajesCache = await _secureStorageService.GetAsync("peajesListJson");
                    peajes = JsonConvert.DeserializeObject<List<PeajesManifiesto>>(peajesCache ?? "[]");
                }
            }
            catch (Exception ex)
            {
                var parametros = new Dictionary<string, string>
                {
                    { "Usuario",GlobalSettings.UserName },
                };
                Crashes.TrackError(ex, parameters: parametros);
                await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Ha ocurrido un error inesperado al cargar los peajes, por favor intenta más tarde o comunicate con el equipo de soporte. Detalle del error: {ex.Message}"));
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }
            return peajes;
        }

        public async Task<List<AppGastosViaje>> SeleccionarGastosViajesAdjuntosGDPorManifiesto(string manifiesto)
        {
            // Fetches trip expense attachments for one manifest with no offline fallback; failures
            // return the empty list after the popup and page pop.
            List<AppGastosViaje> listaGastosViaje = new List<AppGastosViaje>();

            try
            {
                listaGastosViaje = await _apiService.GetAsync<List<AppGastosViaje>>($"AppV3/SeleccionarGastosViajesAdjuntosGDPorManifiesto/{manifiesto}");
            }
            catch (Exception ex)
            {
                var parametros = new Dictionary<string, string>
                {
                    { "Usuario",GlobalSettings.UserName },
                };
                Crashes.TrackError(ex, parameters: parametros);
                await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Ha ocurrido un error inesperado al cargar los datos de gastos del viaje, por favor intenta más tarde o comunicate con el equipo de soporte. Detalle del error: {ex.Message}"));
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }
            return listaGastosViaje;
        }

        public async Task<ValorReanticipoManifiesto> SeleccionarReanticiposPorManifiesto(string manifiesto)
        {
            // On failure this returns the default-constructed value after the popup and page pop,
            // and, like SeleccionarListaItemsPorIdItem, it does not log the exception to Crashes.
            ValorReanticipoManifiesto valorReanticipo = new ValorReanticipoManifiesto();

            try
            {
                valorReanticipo = await _apiService.GetAsync<ValorReanticipoManifiesto>("AppV3/SeleccionarReanticiposPorManifiesto/" + manifiesto);
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Ha ocurrido un error inesperado al cargar el dato del reanticipo, por favor intenta más tarde o comunicate con el equipo de soporte. Detalle del error: {ex.Message}"));
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }
            return valorReanticipo;
        }
    }
}
