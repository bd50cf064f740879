/*
 * Shows a page where the user draws a signature on a pad, previews it as a PNG and saves it. The
 * preview button copies the pad's PNG stream into the result image. The save button reads the PNG
 * bytes, asks for storage read and write permission through the injected permission service, and
 * writes the file to the documents folder under a unique name. It then clears the pad, shows a
 * success popup and goes back. Any exception while saving is reported to App Center Crashes with
 * the user name, an error popup is shown and the app returns to a fresh main page.
 */
using Acr.UserDialogs;
using MelnoBex.Services.Common;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.GestionDocumental
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirmaView : ContentPage
    {
        /// <summary>
        /// Resolved once in the constructor through DependencyService and used only by
        /// IsAvailStoragePermission.
        /// </summary>
        private readonly IPermisosService _permisosService;
        public FirmaView()
        {
            InitializeComponent();
            _permisosService = DependencyService.Get<IPermisosService>();

        }
        private async void Button_Clicked_Firma(object sender, EventArgs e)
        {
            //Se obtiene el stream con la firma
            Stream signatureStream = await signature.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, true);
            // A null stream leaves the current preview as it is.
            if (signatureStream == null)
            {
                return;
            }
            // The cast requires the pad to return a MemoryStream, or it throws here.
            MemoryStream ms = (MemoryStream)signatureStream;
            // ToArray copies every byte whatever the current position, so the new stream starts at
            // position 0 and the image decodes from the beginning.
            ms = new MemoryStream(ms.ToArray());
            //Se muestra en la imagen del resultado
            img_result.Source = ImageSource.FromStream(() => ms);
        }
        private async void Button_Clicked_Firma_Guardar(object sender, EventArgs e)
        {
            // Shown before the try so the finally block hides it on every exit, including the
            // early return for a null stream.
            UserDialogs.Instance.ShowLoading("Guardando");
            try
            {
                //Se obtiene el stream con la firma
                Stream signatureStream = await signature.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, true);
                if (signatureStream == null)
                {
                    return;
                }
                var binaryReader = new BinaryReader(signatureStream);
                // Rewinds the stream so ReadBytes gets the whole PNG; the length is cast to int to
                // suit ReadBytes.
                binaryReader.BaseStream.Position = 0;
                byte[] image = binaryReader.ReadBytes((int)signatureStream.Length);

                //Solicitar permiso
                bool statusPermisos = await IsAvailStoragePermission();
                if (statusPermisos)
                {
                    // A new Guid per save gives each file a distinct name, so earlier signatures
                    // are not overwritten.
                    string fileName = $"Evidencia_{Guid.NewGuid()}.png";
                    File.WriteAllBytes(GetAbsolutePathToFile(fileName), image);
                    
                    // The pad is cleared only after the file has been written, so a failed write
                    // leaves the drawing in place.
                    signature.Clear();
                    await PopupNavigation.Instance.PushAsync(new Views.Popups.NotificacionesApp.SuccessPopup("Firma guardada correctamente en el dispositivo"));
                    //Se redirecciona a la vista principal
                    await Navigation.PopAsync();
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new Views.Popups.NotificacionesApp.WarningPopup("Usuario denegado el permiso de almacenamiento"));
                }
            }
            catch (Exception ex)
            {
                // Attaches the current user name to the error report.
                Dictionary<string, string> data = new Dictionary<string, string>
                    {
                        { "Usuario", GlobalSettings.UserName }
                    };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, data);
                await PopupNavigation.Instance.PushAsync(new Views.Popups.NotificacionesApp.ErrorPopup("Ha ocurrido un error inesperado al guardar la firma, por favor intenta más tarde o comunicate con el equipo de soporte. Detalle del error: " + ex.Message));
                // Replaces the whole navigation stack with a new NavigationPage rooted at
                // MasterView, so the user leaves this page after the error popup.
                Application.Current.MainPage = new NavigationPage(new MasterView());
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        /// <summary>
        /// Valida si la aplicación dispone del permiso de almacenamiento
        /// </summary>
        /// <returns>True: Tiene el permiso        False: No tiene el permiso</returns>
        private async Task<bool> IsAvailStoragePermission()
        {
            // Both permissions are requested in turn, read before write, even when the first is
            // refused.
            var availabilityStorageReadPermissions = await _permisosService.CheckAndRequestPermission<Permissions.StorageRead>();
            var availabilityStorageWritePermissions = await _permisosService.CheckAndRequestPermission<Permissions.StorageWrite>();
            // Only Granted counts; any other status for either permission makes the check return
            // false.
            if (availabilityStorageReadPermissions != PermissionStatus.Granted || availabilityStorageWritePermissions != PermissionStatus.Granted)
            {
                return false;
            }
            return true;
        }
        //Redireccionamiento del boton atras
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            //Se redirecciona a la vista principal
            await Navigation.PopAsync();
        }
        /// <summary>
        /// Obtiene la ruta absoluta de un archivo
        /// </summary>
        /// <param name="fileName">Nombre del archivo</param>
        /// <returns>Ruta absoluta del archivo</returns>
        public string GetAbsolutePathToFile(string fileName)
        {
            // The Create option creates the documents folder if it is missing, so the write has a
            // directory to go into.
            var directorio = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
            return Path.Combine(directorio, fileName);
        }
    }
}
