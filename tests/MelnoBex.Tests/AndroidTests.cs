/*
 * Drives the app's Android side on the phone and checks the effects in the shared server data and
 * on the rendered screen: background location reporting, the report worker after a refused
 * session, alarm broadcasts and the support test page. The helpers work together. Gps sets the
 * simulated position through an environment variable. Esperar polls a condition while letting the
 * screen go idle. Reportes counts location events at one latitude, so each location test uses its
 * own latitude to tell its reports apart. Tests that change the position or the retry delay put
 * them back in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using MelnoBex.Droid;
using MelnoBex.Droid.BroadcastReceivers;
using MelnoBex.Services.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MelnoBex.Tests
{
    // The Android part on the phone's system: background location (service and worker), alarms, support test page.
    public class AndroidTests
    {
        /// <summary>
        /// Notification line shown on the rendered screen while automatic reporting runs; the tests
        /// count it to tell whether the service is started once, twice or not at all.
        /// </summary>
        const string Aviso = "-- notification: Ixvanor Movil / Reportando ubicación automática.";

        // Automatic location reports (type 1) of conductor1's trip from a position only one test uses.
        internal static int Reportes(double latitud)
        {
            // Locks Datos as the other readers here do before walking the events. Latitude matches
            // within 1e-4, so Reportes(2.2222) counts an event at 2.22225 (difference 0.00005) but
            // not one at 2.2224 (difference 0.0002).
            lock (Telefono.Api.Datos)
                return Telefono.Api.Datos["eventos"].AsArray().OfType<JsonObject>().Count(e => (long)e["IdTipoEvento"] == 1
                    && Math.Abs((double)e["Latitud"] - latitud) < 1e-4 && (string)e["Usuario"] == "conductor1" && (long)e["NumeroManifiesto"] == 1001);
        }

        /// <summary>
        /// Null restores 4.6097,-74.0817, the position the form tests expect in Latitud and
        /// Longitud. Any other text is passed through unchanged, so other tests use "sin señal" to
        /// report without a fix.
        /// </summary>
        internal static void Gps(string posicion) => Environment.SetEnvironmentVariable("MELNOBEX_GPS", posicion ?? "4.6097,-74.0817");

        /// <summary>
        /// Returns true as soon as condicion holds, with no wait if it holds at once. Otherwise it
        /// waits for the screen to go idle and sleeps 20 ms between tries, and returns false once
        /// more than ms milliseconds have passed (10 s by default).
        /// </summary>
        internal static bool Esperar(Func<bool> condicion, int ms = 10000)
        {
            var reloj = System.Diagnostics.Stopwatch.StartNew();
            for (; !condicion(); Thread.Sleep(20))
            {
                // The time limit is checked only after a failed try, so a condition that turns
                // true just before the limit still returns true.
                if (reloj.ElapsedMilliseconds > ms) return false;
                Screen.WaitIdle();
            }
            return true;
        }

        [Fact]
        public void UnSegundoInicioNoDuplicaLosReportesYDetenerQuitaElAviso()
        {
            Telefono.Entrar();
            Gps("2.2222,-72.2222");
            // The finally block restores the default position even when an assert fails, so later
            // tests do not report from 2.2222.
            try
            {
                var servicio = DependencyService.Get<IUbicacionSegundoPlanoService>();
                servicio.IniciarReporteUbicacionAutomatica();
                // Waits for the first report before the second start, so the count below compares
                // against a known one.
                Assert.True(Esperar(() => Reportes(2.2222) > 0));
                servicio.IniciarReporteUbicacionAutomatica(); // already started: the updates go on as they were
                Thread.Sleep(1500);
                Screen.WaitIdle();
                // After 1.5 s there is still one report at this latitude and, below, one
                // notification line, so the repeated start added neither a second report nor a
                // second notice.
                Assert.Equal(1, Reportes(2.2222));
                Assert.Single(Regex.Matches(Screen.Render(), Regex.Escape(Aviso)));

                servicio.DetenerReporteUbicacionAutomatica();
                // Stopping removes the notification at once; the check needs no wait.
                Assert.DoesNotContain(Aviso, Screen.Render());

                servicio.IniciarReporteUbicacionAutomatica();
                Assert.Contains(Aviso, Screen.Render());
                // Exactly two reports at this latitude prove that the restart after a stop
                // reported again, and only once more.
                Assert.True(Esperar(() => Reportes(2.2222) == 2), "Tras detenerlo, un nuevo inicio no volvió a reportar");
                servicio.DetenerReporteUbicacionAutomatica();
            }
            finally { Gps(null); }
        }

        [Fact]
        public void ElTrabajoDeReporteSeReintentaHastaEnviarUnaVezAunqueLaActividadSeRecree()
        {
            Telefono.Entrar(); // a session that expires below
            // Keeps the valid session token so it can be put back once the first attempt has been
            // refused.
            var token = Xamarin.Essentials.SecureStorage.GetAsync("token").Result;
            Gps("3.3333,-73.3333");
            // A 100 ms backoff lets the retries happen inside the 30 s wait below; the finally
            // block sets it back to 3600000 ms so that a retry does not follow soon after.
            Environment.SetEnvironmentVariable("MELNOBEX_WORK_BACKOFF_MS", "100");
            try
            {
                Xamarin.Essentials.SecureStorage.SetAsync("token", "vencido").Wait(); // the session has expired: the report is refused
                Telefono.Abrir(); // the app starts again: MainActivity enqueues the worker
                Android.App.Activity.Launch(typeof(MainActivity)); // the activity is created again (a rotation) while the worker waits to retry
                // With the valid token restored, the next retry of the waiting worker can send the
                // position.
                Xamarin.Essentials.SecureStorage.SetAsync("token", token).Wait();
                Assert.True(Esperar(() => Reportes(3.3333) > 0, 30000), "El trabajo no se reintentó hasta enviar la posición");
                Thread.Sleep(2000);
                // Two more seconds with still one report at 3.3333 show that recreating the
                // activity did not lead to a second send.
                Assert.Equal(1, Reportes(3.3333));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MELNOBEX_WORK_BACKOFF_MS", "3600000");
                Gps(null);
            }
        }

        [Fact]
        public void LaAlarmaMuestraSuAvisoYSinDatosNoMuestraNada()
        {
            Telefono.Abrir();
            var actividad = MainActivity.ActivityCurrent;
            // A broadcast with no title or message extras must not show any notification line.
            actividad.SendBroadcast(new Intent(actividad, typeof(AlarmHandler)));
            Assert.DoesNotContain("-- notification", Screen.Render());

            actividad.SendBroadcast(new Intent(actividad, typeof(AlarmHandler)).PutExtra("title", "Cargue").PutExtra("message", "Presentarse a las 6:00"));
            // The title and the message appear joined as "title / message" in the notification
            // line.
            Assert.Contains("-- notification: Cargue / Presentarse a las 6:00", Screen.Render());
        }

        [Fact]
        public void ElTestDeSoporteMuestraLosPermisosYGuardaElReporteEnElServidor()
        {
            Telefono.Entrar("tercero1");
            // Reaches the support test page through the menu control, then Soporte.
            Telefono.Tocar("U+F035C");
            Telefono.Tocar("Soporte");
            var pantalla = Telefono.Tocar("Test de soporte");
            // All three permissions must read Granted on the page before the report is sent.
            foreach (var permiso in new[] { "Localización: Granted", "Camara: Granted", "Almacenamiento: Granted" })
                Assert.Contains(permiso, pantalla);

            pantalla = Telefono.Tocar("Enviar Reporte");
            Assert.Contains("-- popup SuccessPopup --", pantalla);
            Assert.Contains("Test de soporte registrado. Ubicación: Granted, cámara: Granted, almacenamiento: Granted", pantalla);
            lock (Telefono.Api.Datos)
            {
                // The last entry of "permisos" is the one this send stored, checked under the same
                // lock on Datos.
                var guardado = Telefono.Api.Datos["permisos"].AsArray().Last();
                Assert.Equal("tercero1", (string)guardado["Usuario"]);
                Assert.Equal("Granted", (string)guardado["Camara"]);
            }
        }
    }
}
