using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using MelnoBex.Api;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelnoBex.Tests
{
    // One server and one phone folder for the whole run; each test opens the app anew, as the user does.
    public sealed class Telefono : IDisposable
    {
        public static ApiServer Api { get; private set; }
        public static string Home { get; private set; }
        public static JsonObject Datos => Api.Datos;
        public static string Documentos => Path.Combine(Home, "Documents");

        public static JsonObject Usuario(string u) => Datos["usuarios"].AsArray().OfType<JsonObject>().First(x => (string)x["Usuario"] == u);

        static Telefono()
        {
            // A new HOME for each run, so no files from an earlier run are seen. Offline events
            // are written under Documents.
            Home = Path.Combine(Path.GetTempPath(), "melnobex-tests-" + Guid.NewGuid().ToString("N"));
            foreach (var carpeta in new[] { "Documents", ".local/share", "Download" })
                Directory.CreateDirectory(Path.Combine(Home, carpeta));
            Environment.SetEnvironmentVariable("HOME", Home);
            // Port 0 lets the system pick a free port. Api.Url holds the real one, which is why
            // the URLs below are set after Start.
            Api = ApiServer.Start("http://127.0.0.1:0");
            Environment.SetEnvironmentVariable("MELNOBEX_API_URL", Api.Url);
            Environment.SetEnvironmentVariable("MELNOBEX_STORE_URL", Api.Url + "/store");
            Environment.SetEnvironmentVariable("MELNOBEX_SPEEDTEST_URL", Api.Url + "/speedtest");
            Environment.SetEnvironmentVariable("MELNOBEX_GPS", "4.6097,-74.0817");
            Environment.SetEnvironmentVariable("MELNOBEX_DOCUWARE_URL", new Uri(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/DocuWare.Platform.ServerClient/muestra"))).AbsoluteUri);
            Environment.SetEnvironmentVariable("MELNOBEX_WORK_BACKOFF_MS", "3600000"); // the report worker of each app start: one run, no retries
        }

        public static string Abrir()
        {
            // Starts the app anew on each call, at the login screen.
            Phone.Start(Assembly.Load("MelnoBex"));
            return Screen.Render();
        }

        public static string Escribir(string campo, string texto)
        {
            Screen.Type(Numero(campo), texto);
            return Screen.Render();
        }

        public static string Tocar(string texto)
        {
            Screen.Tap(Numero(texto));
            return Screen.Render();
        }

        // The number of the first thing on the screen whose line shows `texto`, as the user reads it.
        public static int Numero(string texto)
        {
            var pantalla = Screen.Render();
            // Screen lines read "[n] text". The first line containing texto wins, with case
            // ignored, so "Cancelar" also matches an earlier "CANCELAR".
            var linea = Regex.Matches(pantalla, @"^ *\[(\d+)\] (.*)$", RegexOptions.Multiline)
                .FirstOrDefault(m => m.Groups[2].Value.Contains(texto, StringComparison.OrdinalIgnoreCase));
            Assert.True(linea != null, $"'{texto}' no está en la pantalla:\n{pantalla}");
            return int.Parse(linea.Groups[1].Value);
        }

        // Number of the `cual`-th element whose line on the screen starts with `inicio` (e.g. `picker "Falla"`, `date`).
        public static int Elemento(string inicio, int cual = 0)
        {
            // Unlike Numero, this matches only at the start of a line's text. cual picks among the
            // matches, so 1 is the second "date".
            var m = Regex.Matches(Screen.Render(), @"^\s*\[(\d+)\] " + Regex.Escape(inicio), RegexOptions.Multiline);
            Assert.True(m.Count > cual, $"'{inicio}' no está en la pantalla:\n{Screen.Render()}");
            return int.Parse(m[cual].Groups[1].Value);
        }

        // A picture of its own on the host, which the next camera or gallery call returns.
        public static string Foto()
        {
            var ruta = Path.Combine(Home, Guid.NewGuid().ToString("N") + ".jpg");
            // The bytes are the JPEG start- and end-of-image markers with nothing between them.
            // Each call writes a file under a new name.
            File.WriteAllBytes(ruta, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            Screen.Photo(ruta);
            return ruta;
        }

        public static string Entrar(string usuario = "conductor1", string clave = "Clave123*")
        {
            Abrir();
            Escribir("Usuario", usuario);
            Escribir("Contraseña", clave);
            return Tocar("Ingresar");
        }

        // Taps and returns the first screen that shows `visto` (a short SuccessPopup hides itself after 4 s,
        // before the tap is idle); the phone is idle again when it returns.
        public static string TocarYVer(string texto, string visto)
        {
            string pantalla = null;
            var reloj = System.Diagnostics.Stopwatch.StartNew();
            // Reposts itself on the UI thread every 5 ms until visto appears or 30 s pass. If it
            // never appears, pantalla stays null and the assert fails.
            void Mirar()
            {
                var p = Screen.Render();
                if (p.Contains(visto)) pantalla = p;
                else if (reloj.ElapsedMilliseconds < 30000) { System.Threading.Thread.Sleep(5); Xamarin.Forms.Internals.UiThread.Post(Mirar); }
            }
            var n = Numero(texto);
            // Posted before the tap so the check runs while the tap's work is still in progress.
            Xamarin.Forms.Internals.UiThread.Post(Mirar);
            Screen.Tap(n);
            Assert.True(pantalla != null, $"'{visto}' no se vio en la pantalla:\n{Screen.Render()}");
            return pantalla;
        }

        public void Dispose() { }
    }
}
