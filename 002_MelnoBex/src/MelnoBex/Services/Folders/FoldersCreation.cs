/*
 * Builds a folder tree under the device's Documents directory and uploads event JSON files saved
 * there. The three Crear methods each create one level: AppJsonDocumentos, then a module folder
 * inside it, then an event folder inside that. Each deeper path is built from the same arguments
 * given to the levels above. EnviarPeticionJson works on the Documents root itself, not on that
 * tree. It posts each *.json file found there to the API, deletes every file the server accepts,
 * and reports the count in a popup while a loading dialog stays on screen.
 */
using MelnoBex.Models.Operaciones;
using MelnoBex.Services.Common;
using MelnoBex.Services.Network;
using MelnoBex.Views;
using MelnoBex.Views.Popups.NotificacionesApp;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace MelnoBex.Services.Folders
{
    public class FoldersCreation: IFoldersCreation
    {
        private readonly INavigationService _navigationService;
        private readonly INetworkHelper _networkHelper = DependencyService.Get<INetworkHelper>();
        private readonly IApiService _apiService = DependencyService.Get<IApiService>();

        /// <summary>
        /// Documents folder of the app. The folder tree and the pending JSON files both hang off
        /// this path, and NetworkHelper.GuardarEventosLocalesJson writes its files to the same
        /// location.
        /// </summary>
        private static string DEFAULTPATH = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        public FoldersCreation()
        {          
            // Taken from App at construction, so App.NavigationService must already be set when
            // this class is created. EnviarPeticionJson later casts it to the concrete
            // NavigationService.
            _navigationService = App.NavigationService;
        }

        //Creacion de los aboelos o el padre primer grado
        public void CrearFolderAbuelo()
        {
            string carpeta = System.IO.Path.Combine(DEFAULTPATH, "AppJsonDocumentos");

            if (!File.Exists(carpeta)) //verificar si la carpeta existe
            {
                System.IO.Directory.CreateDirectory(carpeta);
            }
        }

        //Creacion de los padres segundo grado
        public void CrearFolderPadre(string modulo)
        {
            // The module folder sits inside AppJsonDocumentos, so CrearFolderAbuelo's level is the
            // parent here.
            string carpeta = System.IO.Path.Combine(DEFAULTPATH + "/AppJsonDocumentos", modulo);

            if (!File.Exists(carpeta)) //verificar si la carpeta existe
            {
                System.IO.Directory.CreateDirectory(carpeta);
            }
        }

        //creacion de los hijos ultimo grado 
        public void CrearFolderHijo(string modulo, string evento)
        {
            // The event folder is nested under Documents/AppJsonDocumentos/modulo, so modulo must
            // match the name given to CrearFolderPadre.
            string carpeta = System.IO.Path.Combine(DEFAULTPATH + "/AppJsonDocumentos/" + modulo, evento);

            if (!File.Exists(carpeta)) //verificar si la carpeta existe
            {
                System.IO.Directory.CreateDirectory(carpeta);
            }
        }

        /// <summary>
        /// Uploads pending event files one at a time. fuente only decides whether the root page is
        /// reset afterwards, and null means reset.
        /// </summary>
        public async Task EnviarPeticionJson(string fuente = null)
        {
            UserDialogs.Instance.ShowLoading("Sincronizando eventos");
            try
            {
                RespuestaProcesoEventoLogistico retorno;

                try
                {
                    var info = new DirectoryInfo(DEFAULTPATH); //Esta rota es dentro del folder "Documents" en el telefono
                    // Only files directly in Documents are picked up, which matches the
                    // idTipoEvento_timestamp.json names that GuardarEventosLocalesJson writes
                    // there.
                    FileInfo[] files = info.GetFiles("*.json");
                    int contador = 0;

                    if (files.Length > 0)
                    {
                        foreach (FileInfo file in files)
                        {
                            using (StreamReader jsonStream = File.OpenText(file.FullName))
                            {
                                var contenido = jsonStream.ReadToEnd();
                                string[] partesNombre = file.Name.Split('_');


                                // The text before the first underscore picks the endpoint: 76_...
                                // or 77_... goes to the attachments endpoint, and any other number
                                // goes to the event endpoint. A prefix that is not a number makes
                                // Convert.ToInt32 throw, which ends the loop in the catch below
                                // and leaves later files for another run.
                                if (Convert.ToInt32(partesNombre[0]) == 76 || Convert.ToInt32(partesNombre[0]) == 77)
                                {
                                    retorno = await _apiService.PostAsync<RespuestaProcesoEventoLogistico>("AppV3/GuardarAdjuntosGDFormularioJson", contenido);
                                }
                                else
                                {
                                    retorno = await _apiService.PostAsync<RespuestaProcesoEventoLogistico>("AppV3/GuardarEventoLogistico", contenido);
                                }

                                // Only accepted files are counted and deleted. Rejected ones stay
                                // on disk and are sent again the next time this runs.
                                if (retorno.ProcesadoCorrectamente)
                                {
                                    contador++;
                                    File.Delete(file.FullName);
                                }
                            }
                        }

                        // Nothing is shown when no file went through.
                        if (contador > 0)
                        {
                            await PopupNavigation.Instance.PushAsync(new SuccessPopup(contador.ToString() + " eventos sincronizados correctamente"));

                            if (fuente == null)
                            {
                                // Replaces the whole navigation stack with MasterView.
                                Application.Current.MainPage = ((NavigationService)_navigationService).SetRootPage("MasterView");
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // Any failure, from the network or the file system, ends up as one error popup
                    // with the exception message. Files uploaded before the failure stay deleted.
                    retorno = new RespuestaProcesoEventoLogistico
                    {
                        ProcesadoCorrectamente = false,
                        Respuesta = "Solicitud fallida por favor intenta más tarde. Mensaje: " + err.Message
                    };
                    await PopupNavigation.Instance.PushAsync(new ErrorPopup(retorno.Respuesta));
                }
            }
            finally
            {
                // Runs on every path, so the loading dialog opened above is always closed.
                UserDialogs.Instance.HideLoading();
            }
        }

    }
}
