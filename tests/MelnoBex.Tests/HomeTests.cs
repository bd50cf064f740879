/*
 * Drives the app through Telefono and Screen against a fake server whose state lives in the shared
 * JSON object Datos, and asserts on the rendered screen text. Tests change Datos, files under
 * Documentos, SecureStorage or the network flag, and most of them undo their Datos changes in a
 * finally block so later tests see the seeded users and trips. Fijar and CerrarJornada edit user
 * records and open work-day records under lock (Datos). Menu opens a side-menu root and leaves the
 * caller to tap back. Some tests depend on the order of their Entrar calls, because what the phone
 * stored for an earlier user affects later menus.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static MelnoBex.Tests.Telefono;

namespace MelnoBex.Tests
{
    // Version check and dynamic app, home, work day, sync, side menu, dynamic menus, history, notifications.
    public class HomeTests
    {
        /// <summary>
        /// Tap targets handed to Telefono.Tocar. The tests show that Hamburguesa opens the side
        /// menu, Atras returns from a menu page to HomeView, and Campana opens the Notificaciones
        /// page.
        /// </summary>
        const string Hamburguesa = "U+F035C", Atras = "U+F004D", Campana = "U+F009F";

        /// <summary>
        /// Sets one string field on user u's record in Datos under the lock, so the write doesn't
        /// interleave with other code that locks Datos. The tests reopen a menu after the call and
        /// see it change without a new login.
        /// </summary>
        static void Fijar(string u, string campo, string valor)
        {
            lock (Datos) Usuario(u)[campo] = valor;
        }

        /// <summary>
        /// Puts user u into the no-work-day state. Each work-day record of u without
        /// FechaFinJornada gets the current time as its end, and JornadaActiva becomes "0". Tests
        /// that expect Iniciar jornada call it first, whatever an earlier test left behind.
        /// </summary>
        static void CerrarJornada(string u)
        {
            lock (Datos)
            {
                // The loop only assigns a property on each matching object and never adds or
                // removes array items, so enumerating the filtered array while writing is allowed.
                foreach (var j in Datos["jornadas"].AsArray().OfType<JsonObject>().Where(j => (string)j["IdUsuario"] == u && j["FechaFinJornada"] == null))
                    j["FechaFinJornada"] = DateTime.Now.ToString("s");
                Usuario(u)["JornadaActiva"] = "0";
            }
        }

        // Opens a root menu of the side menu and returns its page; the caller goes back with the back arrow.
        static string Menu(string nombre)
        {
            Telefono.Tocar(Hamburguesa);
            return Telefono.Tocar(nombre);
        }

        [Fact]
        public void UnaVersionNuevaEnLaTiendaSeOfreceYUnaAppDinamicaNuevaSeDescarga()
        {
            // Captures the version node and the menu with IdMenu 70 before changing them, so the
            // finally block can put back IdVersion and the name Soporte even if an assertion
            // fails.
            var version = Datos["appDinamica"]["Version"];
            var id = (int)version["IdVersion"];
            var soporte = Datos["appDinamica"]["AppMenus"].AsArray().First(m => (int)m["IdMenu"] == 70);
            try
            {
                lock (Datos) { Datos["versionTienda"] = "3.1.10.0"; version["IdVersion"] = id + 1; soporte["Nombre"] = "Soporte técnico"; }
                Assert.DoesNotContain("nueva version", Telefono.Entrar());
                Assert.Contains("Soporte técnico", Telefono.Tocar(Hamburguesa));

                lock (Datos) Datos["versionTienda"] = "3.2.1.0";
                var pantalla = Telefono.Entrar();
                Assert.Contains("-- alert: Información / Hay una nueva version disponible de la aplicación", pantalla);
                pantalla = Telefono.Tocar("Actualizar");
                Assert.Contains("-- opened: " + Telefono.Api.Url + "/store", pantalla);
                Assert.Contains("== HomeView ==", pantalla);
            }
            finally
            {
                lock (Datos) { Datos["versionTienda"] = "3.2.0.7"; version["IdVersion"] = id; soporte["Nombre"] = "Soporte"; }
            }
        }

        [Fact]
        public void ElInicioMuestraUsuarioEstadoViajeYJornada()
        {
            var pantalla = Telefono.Entrar();
            foreach (var texto in new[] { "CARLOS PÉREZ", "CONDUCTOR", "carlos.perez@empresa-transporte.example", "Estado App", "Viaje activo",
                "Viaje Activo: 1001", "Ruta: BOGOTA - MEDELLIN", "Destino Vía: MEDELLIN", "Placa Vehículo: TKP482", "Trailer: R45812", "jornada" })
                Assert.Contains(texto, pantalla);
            Assert.DoesNotContain("No tienes un viaje activo.", pantalla);
            // Logging in with an active trip stores that trip's number, here 1001, under
            // "manifiesto" in SecureStorage.
            Assert.Equal("1001", SecureStorage.GetAsync("manifiesto").Result);

            // tercero1 has no active trip, so the home shows neither trip fields nor any work-day
            // text.
            pantalla = Telefono.Entrar("tercero1");
            Assert.Contains("No tienes un viaje activo.", pantalla);
            Assert.DoesNotContain("Viaje Activo:", pantalla);
            Assert.DoesNotContain("jornada", pantalla);

            // Takes a deep copy of the whole of Datos, because the finally block restores by
            // writing back every top-level property.
            var copia = Datos.DeepClone().AsObject();
            try
            {
                lock (Datos) Datos["transportes"].AsArray().OfType<JsonObject>().Single(t => (int)t["NumeroTransporte"] == 2001)["Activo"] = true; // enabled, not the active trip
                Assert.Contains("No tienes un viaje activo.", Telefono.Entrar("tercero1"));
                // Transport 2001 is enabled but isn't the active trip. The stored "manifiesto"
                // must not become "0" after this login.
                Assert.NotEqual("0", SecureStorage.GetAsync("manifiesto").Result);
            }
            finally { lock (Datos) foreach (var p in copia.ToList()) Datos[p.Key] = p.Value?.DeepClone(); }
        }

        [Fact]
        public void IniciarYFinalizarLaJornada()
        {
            // Starts from a closed work day so the home button reads Iniciar jornada.
            CerrarJornada("conductor1");
            try
            {
                Telefono.Entrar();
                // Sets the fake GPS fix; AndroidTests.Reportes later looks for latitude 1.1111
                // among the positions the server received.
                AndroidTests.Gps("1.1111,-71.1111");
                Assert.Contains("-- alert: Advertencia / Estas seguro de iniciar jornada", Telefono.Tocar("Iniciar jornada"));
                // Cancelling the confirmation closes the alert and leaves JornadaActiva at "0" on
                // the server.
                Assert.DoesNotContain("-- alert", Telefono.Tocar("Cancelar"));
                Assert.Equal("0", (string)Usuario("conductor1")["JornadaActiva"]);

                Telefono.Tocar("Iniciar jornada");
                Telefono.TocarYVer("Si, iniciar jornada", "Inicio de jornada laboral registrado correctamente");
                var pantalla = Screen.Render();
                Assert.Contains("Finalizar jornada", pantalla);
                Assert.Contains("Tiempo en jornada", pantalla);
                // An open work day shows a notification, and its absence is asserted after the day
                // is finished.
                Assert.Contains("-- notification:", pantalla);
                Assert.Equal("1", (string)Usuario("conductor1")["JornadaActiva"]);
                // Position reports reach the server asynchronously, so the check polls through
                // AndroidTests.Esperar until a report with latitude 1.1111 is counted.
                Assert.True(AndroidTests.Esperar(() => AndroidTests.Reportes(1.1111) > 0), "El servidor no recibió la posición del teléfono");

                AndroidTests.Gps("sin señal"); // no fix: the event still carries the trip and the note
                Telefono.Tocar("Finalizar jornada");
                Telefono.TocarYVer("Si, finalizar jornada", "Fin de jornada laboral registrado correctamente");
                lock (Datos)
                {
                    // Takes the newest type-20 event by conductor1, the one the finish just sent.
                    // It must still carry trip 1001 and the note Acceso directo without a GPS fix.
                    var fin = Datos["eventos"].AsArray().Last(e => (long)e["IdTipoEvento"] == 20 && (string)e["Usuario"] == "conductor1");
                    Assert.Equal(1001, (long)fin["NumeroManifiesto"]);
                    Assert.Equal("Acceso directo", (string)fin["Observaciones"]);
                }
                pantalla = Screen.Render();
                Assert.Contains("Iniciar jornada", pantalla);
                Assert.DoesNotContain("-- notification:", pantalla);
                Assert.Equal("0", (string)Usuario("conductor1")["JornadaActiva"]);
                Assert.Contains("Menú", Telefono.Tocar(Hamburguesa)); // the page the service put in place opens its menu
            }
            finally
            {
                // Clears the fake GPS and closes any work day, so a failed assertion doesn't leave
                // conductor1 in a work day.
                AndroidTests.Gps(null);
                CerrarJornada("conductor1");
            }
        }

        [Fact]
        public void SincronizarEnviaCadaArchivoASuRutaYBorraSoloLosProcesados()
        {
            // Three pending files named by event type. A failure (13) and an expense (77) are
            // expected to be sent. The third is a 77 without the campo11 field and must stay on
            // disk.
            var falla = Path.Combine(Documentos, "13_20261210093000.json");
            var gasto = Path.Combine(Documentos, "77_20261210093500.json");
            var rechazado = Path.Combine(Documentos, "77_20261210094000.json");
            File.WriteAllText(falla, "{\"IdTipoEvento\":13,\"Observaciones\":\"falla h6\"}");
            File.WriteAllText(gasto, "{\"IdTipoEvento\":77,\"NumeroManifiesto\":96002,\"campo11\":\"Peaje\",\"campo12\":\"21400\",\"Observaciones\":\"gasto h6\"}");
            File.WriteAllText(rechazado, "{\"IdTipoEvento\":77,\"NumeroManifiesto\":96002,\"Observaciones\":\"sin tipo h6\"}");
            try
            {
                // Counts every .json in Documentos, not only these three, because the home button
                // shows the total pending count.
                var pendientes = Directory.GetFiles(Documentos, "*.json").Length;
                Assert.Contains($"Sincronizar Datos {pendientes}", Telefono.Entrar("conductor2"));
                Telefono.TocarYVer("Sincronizar Datos", "eventos sincronizados correctamente");

                // Type 13 goes to AppV3/GuardarEventoLogistico and type 77 to
                // AppV3/GuardarAdjuntosGDFormularioJson. Only the two processed files are deleted.
                Assert.False(File.Exists(falla));
                Assert.False(File.Exists(gasto));
                Assert.True(File.Exists(rechazado));
                lock (Datos)
                {
                    var eventos = Datos["eventos"].AsArray();
                    Assert.Contains(eventos, e => (string)e["Observaciones"] == "falla h6" && (string)e["Ruta"] == "AppV3/GuardarEventoLogistico");
                    Assert.Contains(eventos, e => (string)e["Observaciones"] == "gasto h6" && (string)e["Ruta"] == "AppV3/GuardarAdjuntosGDFormularioJson");
                }
            }
            finally
            {
                File.Delete(rechazado);
                // Removes events whose Observaciones ends in " h6", the suffix in this test's
                // files. The ?. and == true skip events with no Observaciones, and ToList copies
                // the matches so the array isn't changed while it is enumerated.
                lock (Datos) foreach (var e in Datos["eventos"].AsArray().Where(e => ((string)e["Observaciones"])?.EndsWith(" h6") == true).ToList())
                    Datos["eventos"].AsArray().Remove(e);
            }
        }

        [Fact]
        public void ElMenuLateralAbreSubmenusPaginasYFormulariosYCierraSesion()
        {
            Telefono.Entrar();
            var pantalla = Telefono.Tocar(Hamburguesa);
            foreach (var menu in new[] { "Viaje", "Jornada laboral", "Gestión documental", "Logística", "Seguimiento", "Turno en curso", "Cerrar sesión" })
                Assert.Contains(menu, pantalla);

            // Logística opens a submenu and Extractos de viaje opens a page. Screen.Back leaves
            // the page, and the back arrow returns from the submenu to HomeView.
            Assert.Contains("Extractos de viaje", Telefono.Tocar("Logística"));
            Assert.Contains("== ExtractoView", Telefono.Tocar("Extractos de viaje"));
            Screen.Back();
            Assert.Contains("== HomeView ==", Telefono.Tocar(Atras));

            Menu("Viaje");
            // Novedad en ruta is a form item, so it opens FormularioDinamicoView rather than a
            // submenu.
            Assert.Contains("FormularioDinamicoView", Telefono.Tocar("Novedad en ruta"));
            Screen.Back();
            Telefono.Tocar(Atras);

            Telefono.Tocar(Hamburguesa);
            Assert.Contains("== LoginView ==", Telefono.Tocar("Cerrar sesión"));
            // Logging out removes the token from SecureStorage.
            Assert.Null(SecureStorage.GetAsync("token").Result);
        }

        [Fact]
        public void LosMenusSiguenLaJornadaElViajeYElRol()
        {
            try
            {
                Telefono.Entrar(); // conductor1's transition log is now on the phone, as conductor2's will be
                Telefono.Entrar("conductor2");
                // With no work day and no trip, conductor2 sees only Iniciar jornada and none of
                // the items that need a work day or trip.
                var pantalla = Menu("Jornada laboral");
                Assert.Contains("Iniciar jornada", pantalla);
                Assert.DoesNotContain("Finalizar jornada", pantalla);
                Telefono.Tocar(Atras);
                Assert.DoesNotContain("Historial de eventos", Menu("Seguimiento"));
                Telefono.Tocar(Atras);
                Assert.DoesNotContain("Gastos del turno", Menu("Turno en curso"));
                Telefono.Tocar(Atras);
                pantalla = Menu("Viaje");
                Assert.DoesNotContain("Novedad en ruta", pantalla);
                Assert.Contains("Activar viaje", pantalla); // next state of the open transition 100 -> 21
                Telefono.Tocar(Atras);

                // Fijar changes only the server record, yet reopening the menu shows Finalizar
                // jornada, Notificaciones and Gastos del turno without a new login.
                Fijar("conductor2", "JornadaActiva", "1");
                pantalla = Menu("Jornada laboral");
                Assert.Contains("Finalizar jornada", pantalla);
                Assert.DoesNotContain("Iniciar jornada", pantalla);
                Telefono.Tocar(Atras);
                Assert.Contains("Notificaciones", Menu("Seguimiento"));
                Telefono.Tocar(Atras);
                Assert.Contains("Gastos del turno", Menu("Turno en curso"));
                Telefono.Tocar(Atras);

                Fijar("conductor2", "JornadaActiva", "0");
                Fijar("conductor2", "ViajeActivo", "1");
                Assert.Contains("Historial de eventos", Menu("Seguimiento"));
                Telefono.Tocar(Atras); // the new home finds no trip and the server sets ViajeActivo back to "0"
                // ViajeActivo is set again because returning home reset it on the server.
                Fijar("conductor2", "ViajeActivo", "1");
                pantalla = Menu("Viaje");
                Assert.Contains("Novedad en ruta", pantalla);
                Assert.Contains("Entrega de mercancía", pantalla);

                // tercero1 has no Jornada laboral root at all. With a trip, tercero1 sees route
                // items but not the CONDUCTOR-only ones.
                Telefono.Entrar("tercero1");
                Assert.DoesNotContain("Jornada laboral", Telefono.Tocar(Hamburguesa));
                Fijar("tercero1", "ViajeActivo", "1");
                pantalla = Telefono.Tocar("Viaje");
                Assert.Contains("Novedad en ruta", pantalla);
                Assert.DoesNotContain("Entrega de mercancía", pantalla); // a CONDUCTOR-only menu

                Telefono.Entrar(); // only conductor1's open transitions count, not those of others who used the phone
                Assert.DoesNotContain("Activar viaje", Menu("Viaje"));
            }
            finally
            {
                // Resets the flags even when an assertion failed midway, because the server keeps
                // them for later logins.
                Fijar("conductor2", "JornadaActiva", "0");
                Fijar("conductor2", "ViajeActivo", "0");
                Fijar("tercero1", "ViajeActivo", "0");
            }
        }

        [Fact]
        public void ElHistorialMuestraLosEventosDelConductorYAbreSuDetalle()
        {
            // Built as one JsonObject instance so the finally block can remove exactly this node.
            // NumeroDocumentoConductor and Usuario tie it to conductor2's history.
            var evento = new JsonObject
            {
                ["Id"] = 96001, ["IdTipoEvento"] = 13, ["NombreTipoEvento"] = "Reporte de Fallas h6", ["NumeroManifiesto"] = 0, ["FechaEvento"] = DateTime.Now.ToString("s"),
                ["Usuario"] = "conductor2", ["NumeroDocumentoConductor"] = "conductor2", ["Estado"] = "S", ["Adjuntos"] = new JsonArray(),
            };
            lock (Datos) Datos["eventos"].AsArray().Add(evento);
            try
            {
                Telefono.Entrar("conductor2");
                // Historial Eventos is tapped straight from the home page, without the side menu.
                Assert.Contains("Reporte de Fallas h6", Telefono.Tocar("Historial Eventos"));
                Assert.Contains("== DetalleHistorialEventosView ==", Telefono.Tocar("Reporte de Fallas h6"));
            }
            finally
            {
                lock (Datos) Datos["eventos"].AsArray().Remove(evento);
            }
        }

        [Fact]
        public void LaCampanaMuestraLasNotificacionesDelUsuario()
        {
            Telefono.Entrar("tercero1");
            var pantalla = Telefono.Tocar(Campana);
            Assert.Contains("== Notificaciones ==", pantalla);
            // tercero1 sees the notification for trip 2001 and none for 1001, so the bell lists
            // only this user's notifications.
            Assert.Contains("Viaje asignado", pantalla);
            Assert.Contains("manifiesto 2001", pantalla);
            Assert.DoesNotContain("manifiesto 1001", pantalla);
        }

        [Fact]
        public void VerDocumentosAbreLosDocumentosDelViaje()
        {
            Telefono.Entrar();
            // Ver Documentos on the home page opens DocumentosDocuwareView.
            Assert.Contains("== DocumentosDocuwareView ==", Telefono.Tocar("Ver Documentos"));
        }

        [Fact]
        public void SinConexionElInicioYLosMenusUsanLoGuardado()
        {
            // Closes the work day first so the offline home shows Iniciar jornada.
            CerrarJornada("conductor1");
            Telefono.Entrar();
            Screen.Network(false);
            SecureStorage.SetAsync("token", "vencido").Wait(); // the server is out of reach: every call fails

            // With the network off and a bad token, the menu and the home page must come from what
            // the earlier login left on the phone.
            var pantalla = Menu("Viaje");
            Assert.Contains("Novedad en ruta", pantalla);
            pantalla = Telefono.Tocar(Atras);
            foreach (var texto in new[] { "CARLOS PÉREZ", "Viaje activo", "Viaje Activo: 1001", "Ruta: BOGOTA - MEDELLIN", "Iniciar jornada" })
                Assert.Contains(texto, pantalla);

            Telefono.Tocar("Iniciar jornada");
            // Starting a work day needs the server, so it shows the retry message and
            // JornadaActiva stays "0".
            Assert.Contains("No se ha logrado procesar el evento, intenta nuevamente", Telefono.Tocar("Si, iniciar jornada"));
            Assert.Equal("0", (string)Usuario("conductor1")["JornadaActiva"]);
        }
    }
}
