/*
 * Opens the app without logging in and checks that the login page shows its fields, the remember
 * option and the account links.
 */
using Xunit;

namespace MelnoBex.Tests
{
    public class InicioTests
    {
        [Fact]
        public void ElTelefonoAbreLaAppEnLaPantallaDeIngreso()
        {
            var pantalla = Telefono.Abrir();
            Assert.Contains("== LoginView ==", pantalla);
            foreach (var texto in new[] { "Usuario", "Contraseña", "Recuérdame", "Recuperar Cuenta", "Ingresar", "REGÍSTRATE" })
                Assert.Contains(texto, pantalla);
        }
    }
}
