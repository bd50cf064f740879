using System;
using System.IO;
using System.Reflection;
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

        static Telefono()
        {
            Home = Path.Combine(Path.GetTempPath(), "melnobex-tests-" + Guid.NewGuid().ToString("N"));
            foreach (var carpeta in new[] { "Documents", ".local/share", "Download" })
                Directory.CreateDirectory(Path.Combine(Home, carpeta));
            Environment.SetEnvironmentVariable("HOME", Home);
            Api = ApiServer.Start("http://127.0.0.1:0");
            Environment.SetEnvironmentVariable("MELNOBEX_API_URL", Api.Url);
            Environment.SetEnvironmentVariable("MELNOBEX_STORE_URL", Api.Url + "/store");
            Environment.SetEnvironmentVariable("MELNOBEX_SPEEDTEST_URL", Api.Url + "/speedtest");
            Environment.SetEnvironmentVariable("MELNOBEX_GPS", "4.6097,-74.0817");
        }

        public static string Abrir()
        {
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

        public static int Numero(string texto)
        {
            var n = Screen.Find(texto);
            Assert.True(n > 0, $"'{texto}' no está en la pantalla:\n{Screen.Render()}");
            return n;
        }

        public static string Entrar(string usuario = "conductor1", string clave = "Clave123*")
        {
            Abrir();
            Escribir("Usuario", usuario);
            Escribir("Contraseña", clave);
            return Tocar("Ingresar");
        }

        public void Dispose() { }
    }
}
