/*
 * Runs a device diagnostic when the page appears. It reads the location, camera and storage-read
 * permission status, network access, the first connection profile and device details through
 * Xamarin.Essentials, and writes each into labels with a coloured status glyph. The test button
 * then builds a PermisosApp from those label texts rather than from fresh readings, adds the
 * stored user name and sends the result through NotificacionService. On a response or a failure it
 * shows a popup and replaces the main page with a new MasterView navigation root, so OnAppearing
 * must fill the labels before the button is used.
 */
using MelnoBex.Models.Notificaciones;
using MelnoBex.Services.Common;
using MelnoBex.Services.Operaciones;
using MelnoBex.Views.Popups.NotificacionesApp;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;

namespace MelnoBex.Views.Notificaciones
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestSoporteView : ContentPage
    {
        /// <summary>
        /// Replaced on every test submission, so it holds only the last report sent.
        /// </summary>
        PermisosApp _permisosApp;
        readonly ISecureStorageService _secureStorageService;
        public TestSoporteView()
        {
            // Resolved before InitializeComponent; the test handler needs it to read the stored
            // user name.
            _secureStorageService = DependencyService.Get<ISecureStorageService>();

            InitializeComponent();
        }

        /// <summary>
        /// Runs each time the page becomes visible, so the labels show the latest readings. Each
        /// status row follows one pattern: the text label gets the raw status, and the icon label
        /// gets one glyph in green when the check passes or another glyph in red otherwise.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            UserDialogs.Instance.ShowLoading("Iniciando Test");

            // Only checks the status and never requests the permission, so a Denied or Unknown
            // value is shown as it is.
            var location = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            var camara = await Permissions.CheckStatusAsync<Permissions.Camera>();

            var storage = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

            // This value drives the Online or Offline wording below.
            var connectedStatus = Connectivity.NetworkAccess;

            // Reads the same property again. This one shows the enum name, so ConstrainedInternet
            // appears as text in red.
            var currentStatus = Connectivity.NetworkAccess;

            var profiles = Connectivity.ConnectionProfiles;

            var model = DeviceInfo.Model;

            var manufacturer = DeviceInfo.Manufacturer;

            var deviceName = DeviceInfo.Name;

            var platform = DeviceInfo.Platform;

            var version = DeviceInfo.VersionString;

            var idiom = DeviceInfo.Idiom;

            var deviceType = DeviceInfo.DeviceType;

            if (location == PermissionStatus.Granted)
            {
                lbllocate.Text = location.ToString();
                lbliconlocate.Text = "\U000F0133";
                lbliconlocate.TextColor = Color.Green;
            }
            else
            {
                lbllocate.Text = location.ToString();
                lbliconlocate.Text = "\U000F0159";
                lbliconlocate.TextColor = Color.Red;
            }

            if (camara == PermissionStatus.Granted)
            {
                lblcam.Text = camara.ToString();
                lbliconcam.Text = "\U000F0133";
                lbliconcam.TextColor = Color.Green;
            }
            else
            {
                lblcam.Text = camara.ToString();
                lbliconcam.Text = "\U000F0159";
                lbliconcam.TextColor = Color.Red;
            }

            if (storage == PermissionStatus.Granted)
            {
                lblstorage.Text = storage.ToString();
                lbliconstorage.Text = "\U000F0133";
                lbliconstorage.TextColor = Color.Green;
            }
            else
            {
                lblstorage.Text = storage.ToString();
                lbliconstorage.Text = "\U000F0159";
                lbliconstorage.TextColor = Color.Red;
            }

            if (connectedStatus == NetworkAccess.Internet)
            {
                lblconnected.Text = "Online";
                lbliconconne.Text = "\U000F0133";
                lbliconconne.TextColor = Color.Green;
            }
            else
            {
                lblconnected.Text = "Offline";
                lbliconconne.Text = "\U000F0159";
                lbliconconne.TextColor = Color.Red;
            }

            if (currentStatus == NetworkAccess.Internet)
            {
                lblcurrent.Text = currentStatus.ToString();
                lbliconcurr.Text = "\U000F0133";
                lbliconcurr.TextColor = Color.Green;
            }
            else
            {
                lblcurrent.Text = currentStatus.ToString();
                lbliconcurr.Text = "\U000F0159";
                lbliconcurr.TextColor = Color.Red;
            }

            // Only the first profile is judged. For example, profiles {Ethernet, WiFi} show
            // Ethernet in red. An empty list yields the enum default, which is also shown in red.
            if (profiles.FirstOrDefault().ToString() == ConnectionProfile.WiFi.ToString() ||
                profiles.FirstOrDefault().ToString() == ConnectionProfile.Cellular.ToString())
            {
                lblper.Text = profiles.FirstOrDefault().ToString();
                lbliconper.Text = "\U000F0133";
                lbliconper.TextColor = Color.Green;
            }
            else
            {
                lblper.Text = profiles.FirstOrDefault().ToString();
                lbliconper.Text = "\U000F0159";
                lbliconper.TextColor = Color.Red;
            }

            lblmodel.Text = model;
            lblmanufacturer.Text = manufacturer;
            lbldeviceName.Text = deviceName;
            lblplatform.Text = platform.ToString();
            lblversion.Text = version;
            lblidiom.Text = idiom.ToString();
            lbldeviceType.Text = deviceType.ToString();

            // Fixed literal that is always shown in green; it is not read from the installed
            // package.
            lblversionapp.Text = "3.2.0.7";
            lbliconversionapp.Text = "\U000F0133";
            lbliconversionapp.TextColor = Color.Green;


            // Reached only after every status check has completed.
            UserDialogs.Instance.HideLoading();
        }

        async void ImageButton_Clicked_Menu_Form(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async private void Button_Clicked_Test(object sender, EventArgs e)
        {
            UserDialogs.Instance.ShowLoading("Consultando");

            try
            {
                // If no name is stored, the ToString call below throws, and the catch block logs
                // the error and shows the error popup.
                string userName = await _secureStorageService.GetAsync("userName");

                _permisosApp = new PermisosApp();

                // Values come from the label texts, so they match what the user saw, including the
                // Online or Offline wording.
                _permisosApp.Location = lbllocate.Text;
                _permisosApp.Camara = lblcam.Text;
                _permisosApp.Storage = lblstorage.Text;
                _permisosApp.User = userName.ToString();
                _permisosApp.Model = lblmodel.Text;
                _permisosApp.Manufacturer = lblmanufacturer.Text;
                _permisosApp.DeviceName = lbldeviceName.Text;
                _permisosApp.Platform = lblplatform.Text;
                _permisosApp.Version = lblversion.Text;
                _permisosApp.Idiom = lblidiom.Text;
                _permisosApp.DeviceType = lbldeviceType.Text;
                _permisosApp.Connected = lblconnected.Text;
                _permisosApp.Current = lblcurrent.Text;
                _permisosApp.Profiles = lblper.Text;

                var notificacionService = new NotificacionService();

                var respuestaPermisos = await notificacionService.GuardarPermisosApp(_permisosApp);

                // A null response leaves the user on this page, with only the loading dialog
                // closed.
                if (respuestaPermisos != null)
                {
                    await PopupNavigation.Instance.PushAsync(new SuccessPopup(respuestaPermisos.Respuesta), true);

                    // Replaces the whole navigation stack instead of popping back.
                    Application.Current.MainPage = new NavigationPage(new MasterView());
                }
            }
            catch (Exception ex)
            {
                // Tags the report with GlobalSettings.UserName, not the name read from secure
                // storage.
                Crashes.TrackError(ex, new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } });

                await PopupNavigation.Instance.PushAsync(new ErrorPopup("Solicitud fallida por favor intenta más tarde. Mensaje: " + ex.Message), true);

                Application.Current.MainPage = new NavigationPage(new MasterView());
            }
            finally
            {
                // Closes the loading dialog on the success path, the null-response path and the
                // failure path.
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
