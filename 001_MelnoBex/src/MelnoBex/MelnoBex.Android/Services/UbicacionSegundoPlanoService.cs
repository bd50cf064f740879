/*
 * Android foreground service that keeps reporting the device location. Shared code resolves it
 * through the Xamarin.Forms dependency registration and calls the start or stop method, which
 * sends a START_SERVICE or STOP_SERVICE intent to the running service. Start posts an ongoing
 * notification, enters the foreground and subscribes to location updates, each of which triggers a
 * report through IGeolocationService. Stop leaves the foreground, ends the service and
 * unsubscribes.
 */
using System;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using MelnoBex.Services.Common;

[assembly: Xamarin.Forms.Dependency(typeof(MelnoBex.Droid.Services.UbicacionSegundoPlanoService))]
namespace MelnoBex.Droid.Services
{
    [Service]
    public class UbicacionSegundoPlanoService : Service, IUbicacionSegundoPlanoService, ILocationListener
    {
        /// <summary>
        /// Assigned in OnCreate; used to subscribe and, on stop, to remove this listener.
        /// </summary>
        LocationManager locationManager;
        /// <summary>
        /// Prevents a repeated START_SERVICE from registering the notification and location updates
        /// twice.
        /// </summary>
        bool IsStarted;

        public override void OnCreate()
        {
            base.OnCreate();
            locationManager = (LocationManager)GetSystemService(Context.LocationService);
        }

        void StartLocationUpdates()
        {
            var locationCriteria = new Criteria();
            locationCriteria.Accuracy = Accuracy.Medium;
            locationCriteria.PowerRequirement = Power.Medium;
            // The request is posted to the main thread, whose looper delivers the callbacks to
            // this listener.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => 
            {
                var locationProvider = locationManager.GetBestProvider(locationCriteria, true);
                // Updates arrive at most every 180000 ms (three minutes), with no minimum
                // distance, from the best enabled provider for medium accuracy and power.
                locationManager.RequestLocationUpdates(locationProvider, 180000, 0, this);
            });
        }

        public void DetenerReporteUbicacionAutomatica()
        {
            // Requires MainActivity.ActivityCurrent to be set.
            var ubicacionSegundoPlanoServiceIntent = new Intent(MainActivity.ActivityCurrent, typeof(UbicacionSegundoPlanoService));
            ubicacionSegundoPlanoServiceIntent.SetAction("STOP_SERVICE");

            MainActivity.ActivityCurrent.StartService(ubicacionSegundoPlanoServiceIntent);
        }

        public void IniciarReporteUbicacionAutomatica()
        {
            var ubicacionSegundoPlanoServiceIntent = new Intent(MainActivity.ActivityCurrent, typeof(UbicacionSegundoPlanoService));
            ubicacionSegundoPlanoServiceIntent.SetAction("START_SERVICE");

            MainActivity.ActivityCurrent.StartService(ubicacionSegundoPlanoServiceIntent);
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// With Sticky, Android may restart the service with a null intent, which matches neither
        /// action, so nothing happens.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            if (intent?.Action == "START_SERVICE")
            {
                if (!IsStarted)
                {
                    RegistrarNotificacion();

                    StartLocationUpdates();

                    IsStarted = true;
                }
            }
            else if (intent?.Action == "STOP_SERVICE")
            {
                StopForeground(true);
                StopSelfResult(startId);

                locationManager.RemoveUpdates(this);
            }

            return StartCommandResult.Sticky;
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
            
        }

        void RegistrarNotificacion()
        {
            var channel = new NotificationChannel("com.ixvanor", "On-going Notification", NotificationImportance.Max);
            var manager = (NotificationManager)MainActivity.ActivityCurrent.GetSystemService(NotificationService);
            manager.CreateNotificationChannel(channel);

            // The notification uses the channel created just above, so that channel must exist
            // before StartForeground runs.
            var notification = new Notification.Builder(this, "com.ixvanor")
                    .SetContentTitle("Ixvanor Movil")
                    .SetContentText("Reportando ubicación automática.")
                    .SetSmallIcon(2131165190)
                    .SetOngoing(true).Build();

            StartForeground(345, notification);
        }

        public async void OnLocationChanged(Location location)
        {
            try
            {
                // The received location is not passed on; the report is requested without it.
                await Xamarin.Forms.DependencyService.Get<IGeolocationService>().ReportarUbicacionAutomaticaAsync();
            }
            catch (Exception e)
            {
                // Nothing awaits this async void callback, so failures are caught here and sent to
                // App Center with the user name.
                var crashReportProperties = new System.Collections.Generic.Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e, crashReportProperties);
            }
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }
    }
}
