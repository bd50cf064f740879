/*
 * Drives the dynamic form screen and checks what reaches the shared server data, the phone's local
 * transition log and the Documents folder. Abrir logs in and opens a form from a menu. Llenar
 * fills the fields that Novedad operativa checks first. Eventos reads server events by type, and
 * Jornada rewrites a user's work shifts. Tests that send wrap their body in Restaurando. It
 * snapshots the server data and the local log and can start a fresh shift first. Afterwards it
 * restores both and deletes the event files of type 8, plus the type 77 file that one test writes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using MelnoBex.Database;
using MelnoBex.Models.Dinamicos;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static MelnoBex.Tests.Telefono;

namespace MelnoBex.Tests
{
    // Dynamic forms (FormularioDinamicoView): open, fill, attach, send online, store offline and sync, cancel.
    public class FormularioTests
    {

        /// <summary>
        /// Logs in as usuario, opens the menu, then the menu entry and the form, and returns the
        /// rendered form.
        /// </summary>
        static string Abrir(string usuario, string menu, string formulario)
        {
            Telefono.Entrar(usuario);
            Telefono.Tocar("U+F035C");
            Telefono.Tocar(menu);
            return Telefono.Tocar(formulario);
        }

        /// <summary>
        /// Index 1 of Tipo de novedad is "2 - Seguridad", which is sent as campo5 "2".
        /// </summary>
        static void Llenar()
        {
            Telefono.Escribir("Kilometraje", "1234");
            Telefono.Escribir("Lugar de la novedad", "Km 5");
            Screen.Pick(Telefono.Numero("Tipo de novedad"), 1);
        }

        /// <summary>
        /// Filters the server events by IdTipoEvento; for example, Eventos(8) holds the Novedad
        /// operativa sends.
        /// </summary>
        static JsonObject[] Eventos(int tipo) => Datos["eventos"].AsArray().OfType<JsonObject>().Where(e => (long)e["IdTipoEvento"] == tipo).ToArray();

        /// <summary>
        /// With a null inicio the user is left with no active shift. Otherwise the user gets one
        /// open shift, IdJornada 900, whose start is written in "s" sortable form.
        /// </summary>
        static void Jornada(string u, DateTime? inicio)
        {
            lock (Datos)
            {
                // Every earlier shift of the user is closed with a past end date, so at most the
                // added shift is open.
                foreach (var j in Datos["jornadas"].AsArray().OfType<JsonObject>().Where(j => (string)j["IdUsuario"] == u)) j["FechaFinJornada"] = "2020-01-01T00:00:00";
                Usuario(u)["JornadaActiva"] = inicio == null ? "0" : "1";
                if (inicio != null)
                    Datos["jornadas"].AsArray().Add(new JsonObject { ["IdJornada"] = 900, ["IdUsuario"] = u, ["FechaInicioJornada"] = inicio.Value.ToString("s"), ["FechaFinJornada"] = null, ["JornadaActiva"] = "1" });
            }
        }

        // Runs a test that changes the server, the phone's transition log or its documents, then puts them back.
        static void Restaurando(Action prueba, string jornadaDe = null)
        {
            // DeepClone keeps the snapshot unchanged while the test alters Datos.
            var copia = Datos.DeepClone().AsObject();
            var db = MelnoBexDatabase.Instance.Value.Result;
            // Reads the local transition log before the test, so the exact rows can be written
            // back afterwards.
            var log = db.ObtenerListaGenericaAsync<FSMEventosTransicionesLog>().Result;
            // Drops any stored remesa, because a stored remesa changes where attachments are
            // filed.
            Xamarin.Essentials.SecureStorage.Remove("remesa");
            // A shift started an hour ago lets the sends pass the shift check that
            // SinJornadaVigente shows failing.
            if (jornadaDe != null) Jornada(jornadaDe, DateTime.Now.AddHours(-1));
            try { prueba(); }
            finally
            {
                // Turns the network back on first, in case the test turned it off.
                Screen.Network(true);
                // Each key is set to a fresh clone of its saved value. A node taken from the
                // snapshot still has the snapshot as its parent, and System.Text.Json refuses to
                // attach a node that already has a parent.
                lock (Datos) foreach (var p in copia.ToList()) Datos[p.Key] = p.Value?.DeepClone();
                // Empties the local log table and saves the rows read before the test again.
                db.TruncarTablaAsync<FSMEventosTransicionesLog>().Wait();
                foreach (var l in log) db.GuardarGenericoAsync(l).Wait();
                // Removes the type 8 offline files and the 77 file whose name starts with 2020,
                // which only the speed test test writes.
                foreach (var f in Directory.GetFiles(Documentos, "8_*.json").Concat(Directory.GetFiles(Documentos, "77_2020*.json"))) File.Delete(f);
            }
        }

        [Fact]
        public void AbrirFormulario_TituloCamposEnOrdenListasEIndicador()
        {
            try
            {
                var p = Abrir("conductor1", "Formularios", "Novedad operativa");
                var orden = new[] { "Novedad operativa", "Kilometraje", "Lugar de la novedad", "Requiere asistencia", "Fecha de la novedad", "Tipo de novedad",
                    "Hora de la novedad", "Observaciones", "Tráiler", "Entregas afectadas", "Enviar", "Tomar foto", "Seleccionar foto", "Cancelar" };
                // Sorting the expected titles by their first position on screen leaves them
                // unchanged only if they appear in that order. A missing title gets -1 and sorts
                // to the front.
                Assert.Equal(orden, orden.OrderBy(t => p.IndexOf(t)));
                Assert.Contains("(0 1 - Mecánica | 1 2 - Seguridad | 2 3 - Documental)", p); // static list, local tables
                Assert.Contains("(0 R45812 | 1 R47730)", p);                                  // dynamic list, server (IdUsuario)
                Assert.Contains("80001 - Almacenes Éxito Envigado", p);                      // deliveries of the active trip
                // The form's info popup says that it works offline.
                Assert.Contains("Este evento funciona en estado offline", Telefono.Tocar("U+F0164"));
                Screen.Back();
                Assert.Contains("== MenuDinamicoView ==", Telefono.Tocar("U+F004D"));
                Screen.Network(false);
                Assert.Contains("(0 R45812 | 1 R47730)", Telefono.Tocar("Novedad operativa")); // offline: the cached list
                Telefono.Tocar("U+F004D");
                p = Telefono.Tocar("Reporte de incidente");
                Assert.Contains("(0 WDK101 | 1 WDK102 | 2 WDK205)", p);
                // Reporte de incidente says that it needs a stable connection.
                Assert.Contains("requiere conexión estable de internet", Telefono.Tocar("U+F0160"));
            }
            finally { Screen.Network(true); }
        }

        [Fact]
        public void LlenarCadaTipo_EnviaElValorDeCadaCampoYLosParametros() => Restaurando(() =>
        {
            Abrir("conductor1", "Formularios", "Novedad operativa");
            Llenar();
            // Ticks Requiere asistencia, which is sent as "True".
            Screen.Check(Telefono.Numero("Requiere asistencia"));
            // The date picker is found by today's date text, and the time picker is two elements
            // after it.
            var fecha = Telefono.Numero(DateTime.Today.ToString("yyyy-MM-dd"));
            Screen.Date(fecha, new DateTime(2026, 12, 1));
            Screen.Date(fecha + 2, new DateTime(2026, 12, 1, 14, 30, 0));
            Telefono.Escribir("Observaciones", "Llanta baja");
            Screen.Pick(Telefono.Numero("Tráiler"), 1);
            // Tapping two deliveries sends them joined as "80001-80002-", each followed by a dash.
            Telefono.Tocar("80001 - ");
            Telefono.Tocar("80002 - ");
            // Keeps the returned picture so the same one can be attached again after the send.
            var foto = Foto();
            Telefono.Tocar("Seleccionar foto");
            Assert.Contains("== MenuDinamicoView ==", Telefono.Tocar("Enviar"));

            var ev = Assert.Single(Eventos(8));
            var campos = Enumerable.Range(1, 9).Select(i => (string)ev["campo" + i]).ToArray();
            // campo1 to campo9 follow the field order. Pick index 1 becomes "2", the date is sent
            // at midnight, and trailer index 1 becomes R47730.
            Assert.Equal(new[] { "1234", "Km 5", "True", "2026-12-01T00:00:00", "2", "14:30:00", "Llanta baja", "R47730", "80001-80002-" }, campos);
            Assert.Equal("AppV3/GuardarEventoLogistico", (string)ev["Ruta"]);
            // Plate and manifest come from the active trip, and the position is the default that
            // Gps(null) sets.
            Assert.Equal(("TKP482", 1001L, 4.6097, -74.0817), ((string)ev["Placa"], (long)ev["NumeroManifiesto"], (double)ev["Latitud"], (double)ev["Longitud"]));
            Assert.Equal("jpg", (string)ev["Adjuntos"][0]["Extension"]);

            Telefono.Tocar("Novedad operativa"); // the same picture again, after the send has read it
            Screen.Photo(foto);
            Assert.Contains("Eliminar", Telefono.Tocar("Seleccionar foto"));
        }, "conductor1");

        [Fact]
        public void JornadaPorFormulario_ElDetalleMuestraCadaValorBajoSuCampo() => Restaurando(() =>
        {
            // Clears the shifts, so the start-shift form begins from no active shift.
            Jornada("conductor1", null);
            Abrir("conductor1", "Jornada laboral", "Iniciar jornada");
            Telefono.Escribir("Kilometraje del vehículo", "150200");
            Telefono.Escribir("Observaciones", "Salida desde patio");
            Telefono.Tocar("Enviar");
            Telefono.Tocar("U+F004D");
            Telefono.Tocar("Historial Eventos");
            var detalle = Telefono.Tocar("Inicio de jornada");
            // The detail lists each label with its value on the next line; the date is checked in
            // yyyy MM dd form.
            foreach (var campo in new[] { $"Fecha\n{DateTime.Now:yyyy MM dd}\n", "Placa\nTKP482\n", "Kilometraje del vehículo\n150200\n", "Observaciones\nSalida desde patio\n" })
                Assert.Contains(campo, detalle);
        });

        [Fact]
        public void Adjuntos_CamaraYGaleriaVanAlCarruselYEliminarQuitaUna() => Restaurando(() =>
        {
            Abrir("tercero1", "Formularios", "Novedad operativa");
            Foto();
            Telefono.Tocar("Tomar foto");
            Foto();
            var p = Telefono.Tocar("Seleccionar foto");
            // The camera picture and the gallery picture each add an Eliminar entry.
            Assert.Equal(2, Regex.Matches(p, "Eliminar").Count);
            Assert.Contains("IXVANORCamera", p);
            p = Telefono.Tocar("Eliminar");
            Assert.Single(Regex.Matches(p, "Eliminar"));
            Assert.Single(Regex.Matches(Telefono.Tocar("Tomar foto"), "Eliminar")); // no picture taken: nothing added

            Xamarin.Essentials.SecureStorage.SetAsync("remesa", "R-7").Wait(); // a remesa kept and no trip: the picture goes under the remesa
            Llenar();
            Telefono.Tocar("Enviar");
            Xamarin.Essentials.SecureStorage.Remove("remesa");
            var adjunto = Assert.Single(Eventos(8))["Adjuntos"][0];
            // With a remesa stored and no trip, the attachment carries NumeroManifiesto "0" and
            // NumeroRemesa "R-7".
            Assert.Equal(("0", "R-7"), (adjunto["NumeroManifiesto"].ToString(), adjunto["NumeroRemesa"].ToString()));
        });

        [Fact]
        public void EnviarEnLinea_ElServidorGuardaYLaTransicionAvanza() => Restaurando(() =>
        {
            Abrir("conductor1", "Viaje", "Llegada a cargue");
            var p = Telefono.Tocar("Enviar");
            var ev = Assert.Single(Eventos(3));
            Assert.Equal("AppV3/GuardarEventoLogistico", (string)ev["Ruta"]);
            // The online send stores one event of type 3 and moves conductor1's EstadoActual to
            // 61.
            Assert.Equal(61, (long)Usuario("conductor1")["EstadoActual"]);
            Assert.Contains("== MenuDinamicoView ==", p);
            Telefono.Tocar("Salida de cargue"); // the next event the transitions allow
            Telefono.Escribir("Placa del tráiler", "ABC123");
            // A trailer plate that is not the assigned one is refused, and R45812 is listed on the
            // screen.
            Assert.Contains("no corresponde", Screen.Render());
            Assert.Contains("R45812", Screen.Render());
        }, "conductor1");

        [Fact]
        public void ActivarViaje_ElViajeHaSidoActivadoVuelveAlInicio() => Restaurando(() =>
        {
            Abrir("tercero1", "Viaje", "Activar viaje");
            Telefono.Escribir("Placa del tráiler", "R50219");
            var p = Telefono.Tocar("Activar");
            Assert.Contains("== HomeView ==", p);
            Assert.Contains("Viaje Activo: 2001", p);
            // Activating with trailer R50219 stores one event of type 12 for trip 2001, and the
            // home view shows that trip.
            Assert.Equal(2001, (long)Assert.Single(Eventos(12))["NumeroManifiesto"]);
        });

        [Fact]
        public void SinJornadaVigente_ElConductorNoEnviaYVuelveAlInicio() => Restaurando(() =>
        {
            Jornada("conductor1", null);
            Abrir("conductor1", "Formularios", "Novedad operativa");
            Llenar();
            var p = Telefono.Tocar("Enviar");
            // With no shift, the message has no start date to show and the app returns to
            // HomeView.
            Assert.Contains("la última jornada laboral iniciada fue el NO REGISTRA FECHA", p);
            Assert.Contains("== HomeView ==", p);
            // A shift started 40 hours ago is still refused, and the message shows its start in
            // MM/dd/yyyy hh:mm tt form.
            var inicio = DateTime.Now.AddHours(-40);
            Jornada("conductor1", inicio);
            Screen.Back();
            Abrir("conductor1", "Formularios", "Novedad operativa");
            Llenar();
            Assert.Contains("iniciada fue el " + inicio.ToString("MM/dd/yyyy hh:mm tt"), Telefono.Tocar("Enviar"));
            // Neither attempt stored an event of type 8.
            Assert.Empty(Eventos(8));
        });

        [Fact]
        public void SinRed_GuardaElArchivoYLaSincronizacionDelInicioLoEnvia() => Restaurando(() =>
        {
            Abrir("conductor1", "Formularios", "Novedad operativa");
            Llenar();
            Screen.Network(false);
            Assert.Contains("Se guardaran los datos localmente", Telefono.Tocar("Enviar"));
            var archivo = Assert.Single(Directory.GetFiles(Documentos, "8_*.json"));
            // The stored file's name is 8_ followed by 14 digits.
            Assert.Matches(@"8_\d{14}\.json$", archivo);
            var log = MelnoBexDatabase.Instance.Value.Result.ObtenerListaGenericaAsync<FSMEventosTransicionesLog>().Result;
            // The newest local log row of conductor1 is marked as coming from offline use.
            Assert.Equal("App_Movil_Offline", log.Where(l => l.IdUsuario == "conductor1").OrderBy(l => l.IdEventoTransaccion).Last().FuenteEvento);
            Screen.Network(true);
            Screen.Back();
            Telefono.Tocar("U+F004D");
            Telefono.Tocar("Sincronizar Datos");
            // Syncing from the menu sends the file and deletes it, and the server then holds one
            // event of type 8 with the typed kilometraje.
            Assert.False(File.Exists(archivo));
            Assert.Equal("1234", (string)Assert.Single(Eventos(8))["campo1"]);
        }, "conductor1");

        [Fact]
        public void PruebaDeVelocidadFallida_GuardaYElEnvioSiguienteSincronizaCadaArchivoASuRuta() => Restaurando(() =>
        {
            var velocidad = Environment.GetEnvironmentVariable("MELNOBEX_SPEEDTEST_URL");
            // Points the speed test at a zero-size answer, so the test fails and the send is
            // stored locally even though the network is on.
            Environment.SetEnvironmentVariable("MELNOBEX_SPEEDTEST_URL", Telefono.Api.Url + "/speedtest?kb=0");
            try
            {
                Abrir("tercero1", "Formularios", "Novedad operativa");
                Llenar();
                // Removes tercero1's transitions from both the server data and the local database
                // before sending.
                lock (Datos) foreach (var l in Datos["transicionesLog"].AsArray().Where(l => (string)l["IdUsuario"] == "tercero1").ToList()) Datos["transicionesLog"].AsArray().Remove(l);
                MelnoBexDatabase.Instance.Value.Result.EjecutarEscrituraSQL("DELETE FROM FSMEventosTransicionesLog WHERE IdUsuario = 'tercero1'").Wait(); // no transition of the user yet
                Assert.Contains("Se guardaran los datos localmente", Telefono.Tocar("Enviar"));
            }
            finally { Environment.SetEnvironmentVariable("MELNOBEX_SPEEDTEST_URL", velocidad); }
            Assert.Single(Directory.GetFiles(Documentos, "8_*.json"));
            Assert.Empty(Eventos(8));
            // Writes a type 77 file by hand, so the next send has two different stored files to
            // sync.
            File.WriteAllText(Path.Combine(Documentos, "77_20200101000000.json"), "{\"IdTipoEvento\":77,\"NumeroManifiesto\":1001,\"campo11\":\"Peaje\",\"campo12\":\"5000\"}");
            Screen.Back();
            Telefono.Tocar("Novedad operativa");
            Llenar();
            Telefono.Tocar("Enviar");
            // The next online send also syncs the stored type 8 file: both events reach the server
            // on the same route.
            Assert.Equal(new[] { "AppV3/GuardarEventoLogistico", "AppV3/GuardarEventoLogistico" }, Eventos(8).Select(e => (string)e["Ruta"]));
            // The hand-written 77 file goes through its own route, found by its campo12 "5000".
            Assert.Equal("AppV3/GuardarAdjuntosGDFormularioJson", (string)Assert.Single(Eventos(77), e => (string)e["campo12"] == "5000")["Ruta"]);
            Assert.Empty(Directory.GetFiles(Documentos, "8_*.json"));
        });

        [Fact]
        public void FormularioSoloEnLinea_SinRedMuestraElErrorDelCodigo() => Restaurando(() =>
        {
            Abrir("tercero1", "Formularios", "Reporte de incidente");
            Screen.Network(false);
            Screen.Pick(Telefono.Numero("Tipo de incidente"), 0);
            Telefono.Escribir("Descripción del incidente", "Robo de carga");
            var p = Telefono.Tocar("Enviar");
            // An online-only form shows the network exception text and returns to HomeView.
            Assert.Contains("Ha ocurrido un error inesperado. Detalle del error: Network is unreachable", p);
            Assert.Contains("== HomeView ==", p);
            // Nothing is stored for later: there is no type 9 file and no type 9 event.
            Assert.Empty(Directory.GetFiles(Documentos, "9_*.json"));
            Assert.Empty(Eventos(9));
        });

        [Fact]
        public void Cancelar_PideConfirmacionCancelarSeQuedaAceptarSale()
        {
            Abrir("tercero1", "Formularios", "Novedad operativa");
            Assert.Contains("¿Estas seguro que quieres cancelar la accion?", Telefono.Tocar("Cancelar"));
            // Answering Cancelar in the popup closes it and keeps the form open.
            Assert.DoesNotContain("-- popup", Telefono.Tocar("Cancelar"));
            Assert.Contains("== FormularioDinamicoView ==", Screen.Render());
            Assert.Contains("¿Estas seguro que quieres cancelar la acción?", Telefono.Tocar("U+F0156"));
            // Confirming with Aceptar leaves for the menu with no popup left open.
            var p = Telefono.Tocar("Aceptar");
            Assert.Contains("== MenuDinamicoView ==", p);
            Assert.DoesNotContain("-- popup", p);
        }

        [Fact]
        public void Requeridos_AvisanComoLoRedactaElCodigo()
        {
            Abrir("conductor1", "Formularios", "Novedad operativa");
            // The first missing required field is reported first.
            Assert.Contains("Debe seleccionar un valor para Kilometraje", Telefono.Tocar("Enviar"));
            Screen.Back();
            Telefono.Escribir("Kilometraje", "0"); // a typed 0 counts as missing
            Assert.Contains("Debe seleccionar un valor para Kilometraje", Telefono.Tocar("Enviar"));
            Screen.Back();
            Telefono.Escribir("Kilometraje", "5");
            // Once Kilometraje holds a non-zero value, the check moves on to Lugar.
            Assert.Contains("Debe seleccionar un valor para Lugar", Telefono.Tocar("Enviar"));
            Screen.Back();

            Abrir("conductor1", "Viaje", "Entrega de mercancía");
            // Remesa principal's element number is kept; the element after it is tapped below.
            var remesa = Telefono.Numero("Remesa principal");
            Screen.Pick(remesa, 0);
            Assert.Contains("Debe seleccionar un numero entrega", Telefono.Tocar("Enviar")); // nothing selected: not a delivery number
            Screen.Back();
            Screen.Render();
            // Tapping the element twice selects and then clears the value.
            Screen.Tap(remesa + 1);
            Screen.Tap(remesa + 1);
            Assert.Contains("Debe seleccionar un numero entrega", Telefono.Tocar("Enviar")); // selected then cleared: null
            Screen.Back();
            Screen.Render();
            Screen.Tap(remesa + 1);
            // With one tap the value stays selected, and the next missing field reported is
            // Recibe.
            Assert.Contains("Debe seleccionar un valor para Recibe", Telefono.Tocar("Enviar"));
        }
    }
}
