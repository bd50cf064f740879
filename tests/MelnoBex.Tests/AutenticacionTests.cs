/*
 * Checks the login, registration and account recovery screens through the Telefono helpers, which
 * are imported statically. These helpers open the app, type into fields by label and tap by text,
 * and they return the rendered screen as text. Assertions look in that text for view headers such
 * as == LoginView ==, popup lines and the app's exact messages. Registrar fills the sign-up form,
 * and one test calls it twice with the same user to reach the server's duplicate answer.
 */
using Xamarin.Forms.Platform.Android;
using Xunit;
using static MelnoBex.Tests.Telefono;

namespace MelnoBex.Tests
{
    public class AutenticacionTests
    {
        [Fact]
        public void IngresarSaludaConElNombreDelServidorYAbreElInicio()
        {
            Abrir();
            Escribir("Usuario", "conductor2");
            Escribir("Contraseña", "Clave123*");
            // The greeting carries the name the server holds for conductor2, not the typed user
            // name, so it shows that the login answer was used.
            var saludo = TocarYVer("Ingresar", "Bienvenido ANDREA RUIZ, te has autenticado con éxito");
            Assert.Contains("-- popup SuccessPopup --", saludo);
            // Once the greeting has been seen, the screen renders the home view with the user's
            // email.
            var inicio = Screen.Render();
            Assert.Contains("== HomeView ==", inicio);
            Assert.Contains("andrea.ruiz@empresa-transporte.example", inicio);
        }

        [Fact]
        public void ElOjoMuestraYOcultaLaContraseña()
        {
            Abrir();
            // Typed text is rendered masked as **** while the password is hidden.
            Assert.Contains("entry \"Contraseña\": ****", Escribir("Contraseña", "Oculta1*"));
            var visible = Tocar("HidePass");
            Assert.Contains("entry \"Contraseña\": Oculta1*", visible);
            // After HidePass the icon becomes ShowPass, and tapping ShowPass masks the text again.
            Assert.Contains("@dragable/ShowPass", visible);
            Assert.Contains("entry \"Contraseña\": ****", Tocar("ShowPass"));
        }

        [Fact]
        public void ElUsuarioRegistradoPuedeIngresarYNoSeRegistraDosVeces()
        {
            // A first registration returns to LoginView with the success message.
            var hecho = Registrar("registro1");
            Assert.Contains("Usuario registro1 registrado correctamente, ya puedes iniciar sesión", hecho);
            Assert.Contains("== LoginView ==", hecho);
            // The same user a second time gets the server's error detail instead.
            Assert.Contains("Detalle de error: El usuario registro1 ya se encuentra registrado", Registrar("registro1"));
            // Logs in with Nueva123*, the password that Registrar sets, to show that the stored
            // account works.
            var inicio = Entrar("registro1", "Nueva123*");
            Assert.Contains("== HomeView ==", inicio);
            Assert.Contains("registro1@correo.example", inicio);
        }

        /// <summary>
        /// Starts the app again on each call, so a second call also begins from the login view.
        /// Only the user and the email vary; the identification, password, phone and sex are fixed.
        /// </summary>
        static string Registrar(string usuario)
        {
            Abrir();
            Tocar("REGÍSTRATE");
            Escribir("Correo", usuario + "@correo.example");
            Escribir("Usuario", usuario);
            Escribir("identificación", "1020304050");
            Escribir("Contraseña", "Nueva123*");
            Escribir("Teléfono", "3001112233");
            Escribir("Sexo", "F");
            return Tocar("Registrarse");
        }

        [Fact]
        public void RecuperarLaCuentaDeUnUsuarioConocidoVuelveAlIngreso()
        {
            Abrir();
            Tocar("Recuperar Cuenta");
            Escribir("Usuario", "tercero1");
            // A known user gets the instructions message and the app goes back to LoginView.
            Assert.Contains("Se enviaron las instrucciones para recuperar la cuenta", TocarYVer("Recuperar", "Se enviaron las instrucciones"));
            Assert.Contains("== LoginView ==", Screen.Render());
        }

        [Fact]
        public void RecuperarLaCuentaDeUnUsuarioDesconocidoAdvierte()
        {
            Abrir();
            Tocar("Recuperar Cuenta");
            Escribir("Usuario", "nadie");
            // An unknown user gets a warning and the app stays on the recovery view.
            var pantalla = Tocar("Recuperar");
            Assert.Contains("No fue posible recuperar la cuenta del usuario nadie", pantalla);
            Assert.Contains("== Recuperar Cuenta ==", pantalla);
        }

        [Fact]
        public void LaClaveErradaMuestraLaRespuestaDelServidorYNoEntra()
        {
            // A wrong password shows the error popup with the server's detail and stays on
            // LoginView.
            var pantalla = Entrar("conductor1", "Errada1*");
            Assert.Contains("-- popup ErrorPopup --", pantalla);
            Assert.Contains("Detalle de error: El usuario o la contraseña son incorrectos", pantalla);
            Assert.Contains("== LoginView ==", pantalla);
        }

        [Fact]
        public void LosCamposVaciosSeAdviertenSinLlamarAlServidor()
        {
            // Each case starts the app again, so a warning from the previous case does not remain
            // on screen.
            Abrir();
            Assert.Contains("El nombre de usuario es requerido para iniciar la sesión", Tocar("Ingresar"));
            Abrir();
            Escribir("Usuario", "conductor1");
            // The message is checked with the app's exact wording, "es requerido" even for the
            // password.
            Assert.Contains("La contraseña es requerido para iniciar la sesión", Tocar("Ingresar"));
            Abrir();
            Tocar("Recuperar Cuenta");
            Assert.Contains("El nombre de usuario es requerido para recuperar la cuenta", Tocar("Recuperar"));
        }
    }
}
