/*
 * Exercises the logistics, maintenance and warehouse menus through the side menu. It asserts on
 * rendered screen text and on the events the fake server keeps in Telefono.Api.Datos. Abrir logs
 * in and walks to an option. Consultar sets a date range relative to today, and Elegir and Cascada
 * drive the failure-report pickers, where each list depends on the choice above it. Tests that add
 * events note the count first and trim back to it, and tests that write offline files delete only
 * the files they created.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static MelnoBex.Tests.Telefono;

namespace MelnoBex.Tests
{
    // Statements, ratings history, event detail, failure report, delivery reception.
    public class LogisticaTests
    {
        /// <summary>
        /// Re-reads Datos on each access, so Count and RemoveAt act on the server's current list.
        /// </summary>
        static JsonArray Eventos => Telefono.Api.Datos["eventos"].AsArray();

        /// <summary>
        /// Logs in with Entrar's default user each time, so each test starts from a fresh login.
        /// Then it taps the side-menu target, the root menu and the option.
        /// </summary>
        static string Abrir(string menu, string opcion)
        {
            Entrar();
            Tocar("U+F035C");
            Tocar(menu);
            return Tocar(opcion);
        }

        /// <summary>
        /// Offsets are days from today, so Consultar(-25, -3) searches from 25 to 3 days ago.
        /// Statements dated 12 days ago fall inside that window.
        /// </summary>
        static string Consultar(int desde, int hasta)
        {
            // The first and second date fields are the start and end of the range.
            Screen.Date(Elemento("date"), DateTime.Today.AddDays(desde));
            Screen.Date(Elemento("date", 1), DateTime.Today.AddDays(hasta));
            return Tocar("U+F0349");
        }

        /// <summary>
        /// Returns a fresh render so the caller sees the lists that this pick filled.
        /// </summary>
        static string Elegir(string picker, int indice)
        {
            Screen.Pick(Elemento($"picker \"{picker}\""), indice);
            return Screen.Render();
        }

        /// <summary>
        /// The order matters because each pick fills the next list. With the seeded lists, indexes
        /// 0, 0, 0 and 1 give Motor, Refrigeración, Radiador and Obstrucción before the mileage is
        /// typed.
        /// </summary>
        static string Cascada(string km)
        {
            Elegir("Sistema", 0); Elegir("Subsistema", 0); Elegir("Componente", 0); Elegir("Falla", 1);
            return Escribir("Kilometraje", km);
        }

        [Fact]
        public void ExtractosDelConductorEnElRangoDeFechas()
        {
            Assert.Contains("Extactos Viajes", Abrir("Logística", "Extractos de viaje"));
            var pantalla = Consultar(-25, -3);
            // The date is rendered with the MMMM dd, yyyy pattern under the current culture.
            Assert.Contains("N° Manifiesto: | 990 | Fecha: | " + DateTime.Today.AddDays(-12).ToString("MMMM dd, yyyy"), pantalla);
            // Diferencia is Total Legalizado minus Total por Legalizar: 1150000 - 1070000 = 80000.
            Assert.Contains("Total por Legalizar: $ | 1070000 | Total Legalizado: $ | 1150000 | Diferencia: $ | 80000", pantalla);
            Assert.Contains("N° Manifiesto: | 991 |", pantalla);
            foreach (var fuera in new[] { "| 1001 |", "| 985 |", "| 993 |" }) Assert.DoesNotContain(fuera, pantalla);

            // A window a year back holds no statements.
            Assert.Contains("No se encontraron registros con las fechas seleccionadas", Consultar(-400, -300));
            Tocar("U+F0156");
            // Offline, the search shows the connection message and returns to MenuDinamicoView.
            Screen.Network(false);
            pantalla = Tocar("U+F0349");
            Assert.Contains("no cuenta con una conexión a internet estable", pantalla);
            Assert.Contains("== MenuDinamicoView ==", pantalla);
        }

        [Fact]
        public void LaCalificacionManualReemplazaLaAutomatica()
        {
            Assert.Contains("Calificación viajes", Abrir("Logística", "Calificación de viajes"));
            var pantalla = Consultar(-25, -3);
            // Here the date uses DateTime's default ToString: ten days ago at 18:00.
            Assert.Contains("N° Manifiesto: | 990 | Fecha: | " + DateTime.Today.AddDays(-10).AddHours(18).ToString(), pantalla);
            Assert.Contains("Calificación:  | 4 | Observación:  | Entrega a tiempo", pantalla);
            Assert.Contains("N° Manifiesto: | 991 |", pantalla);
            // For 991 the manual rating 5 and its note are shown, and the automatic text Retraso
            // de 40 minutos is not.
            Assert.Contains("Calificación:  | 5 | Observación:  | El retraso fue por cierre de vía reportado", pantalla);
            foreach (var fuera in new[] { "Retraso de 40 minutos", "| 985 |", "| 993 |" }) Assert.DoesNotContain(fuera, pantalla);
            Assert.Contains("No se encontraron registros con las fechas seleccionadas", Consultar(-400, -300));
        }

        [Fact]
        public void ElReporteDeFallaSeGuardaYSuDetalleSeVeEnElHistorial()
        {
            var antes = Eventos.Count;
            try
            {
                Abrir("Mantenimiento", "Reporte de fallas");
                // Saving the empty form shows the failure message and must not leave the loading
                // indicator on screen.
                var pantalla = Tocar("Guardar");
                Assert.Contains("Solicitud fallida por favor intenta más tarde", pantalla);
                Assert.DoesNotContain("-- loading", pantalla);
                Tocar("U+F0156");
                Tocar("Reporte de fallas");
                Cascada("120500");
                Escribir("Observaciones", "Se recalienta en subida");
                Foto();
                Assert.Contains("Eliminar", Tocar("Seleccionar foto"));
                TocarYVer("Guardar", "Evento Reporte de Fallas registrado correctamente");
                // Searches only events added after antes, and exactly one of type 13 must be among
                // them.
                var ev = Assert.Single(Eventos.Skip(antes), e => (long)e["IdTipoEvento"] == 13);
                // campo2, 3, 6, 7 and 8 hold Sistema, Subsistema, Componente, Falla and
                // Kilometraje in that order, joined so one assertion checks all five.
                Assert.Equal("Motor|Refrigeración|Radiador|Obstrucción|120500", string.Join("|", new[] { 2, 3, 6, 7, 8 }.Select(n => (string)ev["campo" + n])));
                Assert.Single(ev["Adjuntos"].AsArray());

                Tocar("U+F004D");
                Tocar("Historial Eventos");
                var detalle = Tocar("Reporte de Fallas");
                Assert.Contains("== DetalleHistorialEventosView ==", detalle);
                // The detail shows each field as a label and its value on separate lines.
                foreach (var campo in new[] { "Sistema\nMotor\n", "Falla\nObstrucción\n", "Kilometraje\n120500\n", "Observaciones\nSe recalienta en subida\n" })
                    Assert.Contains(campo, detalle);
            }
            finally
            {
                // Trims the array back to its length before the test, under the lock. The test's
                // events are appended at the end, so this removes only those.
                lock (Telefono.Api.Datos) while (Eventos.Count > antes) Eventos.RemoveAt(Eventos.Count - 1);
            }
        }

        [Fact]
        public void LasListasDeFallasVanEnCascadaLaBusquedaLasLlenaYRefrescarLasReinicia()
        {
            // Choosing Sistema fills Subsistema, which fills Componente, which fills Falla.
            // Switching Sistema to Frenos empties Componente and Falla instead of keeping Motor's
            // lists.
            Assert.Contains("picker \"Sistema\":   (0 Motor | 1 Frenos)", Abrir("Mantenimiento", "Reporte de fallas"));
            Assert.Contains("(0 Refrigeración | 1 Lubricación)", Elegir("Sistema", 0));
            Assert.Contains("picker \"Componente\":   (0 Radiador | 1 Bomba de agua)", Elegir("Subsistema", 0));
            Assert.Contains("picker \"Falla\":   (0 Fuga de refrigerante | 1 Obstrucción)", Elegir("Componente", 0));
            var pantalla = Elegir("Sistema", 1);
            Assert.Contains("picker \"Subsistema\":   (0 Frenos de aire)", pantalla);
            Assert.Contains("picker \"Componente\":   ()", pantalla);
            Assert.Contains("picker \"Falla\":   ()", pantalla);

            // A search hit sets all three pickers to that component's single path and loads its
            // failures.
            pantalla = Escribir("Buscar componente", "bomba");
            Assert.DoesNotContain("- Radiador", pantalla);
            pantalla = Tocar("Bomba de aceite");
            Assert.Contains("picker \"Sistema\": Motor  (0 Motor)", pantalla);
            Assert.Contains("picker \"Subsistema\": Lubricación  (0 Lubricación)", pantalla);
            Assert.Contains("picker \"Componente\": Bomba de aceite  (0 Bomba de aceite)", pantalla);
            Assert.Contains("picker \"Falla\":   (0 Baja presión de aceite)", pantalla);

            // Pull to refresh clears the search text and the dependent lists, and the cascade
            // still works afterwards.
            Screen.Tap(Elemento("pull to refresh"));
            pantalla = Screen.Render();
            Assert.Contains("entry \"Buscar componente\": \n", pantalla);
            Assert.Contains("picker \"Subsistema\":   ()", pantalla);
            Assert.Contains("picker \"Subsistema\":   (0 Frenos de aire)", Elegir("Sistema", 1));

            // Cancelar asks for confirmation: CANCELAR stays on ReporteFallaView, while ACEPTAR
            // leaves for MenuDinamicoView.
            Assert.Contains("¿Estas seguro que quieres cancelar la accion?", Tocar("Cancelar"));
            Assert.Contains("== ReporteFallaView ==", Tocar("CANCELAR"));
            Tocar("Cancelar");
            Assert.Contains("== MenuDinamicoView ==", Tocar("ACEPTAR"));
        }

        [Fact]
        public void SinRedElReporteDeFallaSeEscribeEnUnArchivo()
        {
            var antes = Eventos.Count;
            // Snapshot of the existing type-13 files, so only the file this test writes is checked
            // and deleted.
            var archivos = Directory.GetFiles(Documentos, "13_*.json");
            try
            {
                Abrir("Mantenimiento", "Reporte de fallas");
                Cascada("98000");
                Screen.Network(false);
                var pantalla = Tocar("Guardar");
                Assert.Contains("no cuenta con una conexión a internet estable, Se guardaran los datos localmente", pantalla);
                var nuevo = Assert.Single(Directory.GetFiles(Documentos, "13_*.json").Except(archivos));
                // The file name is the type id 13, an underscore and fourteen digits.
                Assert.Matches(@"13_\d{14}\.json$", nuevo);
                var ev = JsonNode.Parse(File.ReadAllText(nuevo));
                Assert.Equal(13, (int)ev["IdTipoEvento"]);
                Assert.Equal("Obstrucción", (string)ev["campo7"]);
                Assert.Equal("98000", (string)ev["campo8"]);
                // No new type-13 event reached the server.
                Assert.DoesNotContain(Eventos.Skip(antes), e => (long)e["IdTipoEvento"] == 13);
            }
            finally
            {
                // Turns the network back on before deleting, so later tests start online.
                Screen.Network(true);
                foreach (var f in Directory.GetFiles(Documentos, "13_*.json").Except(archivos)) File.Delete(f);
            }
        }

        [Fact]
        public void LaRecepcionConsultaElNumeroDeEntrega()
        {
            Abrir("Bodega", "Recepción de entregas");
            Escribir("Número de entrega", "80001");
            var pantalla = Tocar("Consultar");
            Assert.Contains("-- popup CargueDocumentoPopup --", pantalla);
            // The seeded entry 80001 opens a popup with its client, order and plate.
            Assert.Contains("Cliente: \nAlmacenes Éxito Envigado\nPedido: \nPED-55001\nPlaca: \nTKP482", pantalla);
            Tocar("U+F0156");
            Escribir("Número de entrega", "99999");
            // An unknown number and an empty one give different messages.
            Assert.Contains("El número de entrega no existe", Tocar("Consultar"));
            Tocar("U+F0156");
            Escribir("Número de entrega", "");
            Assert.Contains("El número de entrega no es valido", Tocar("Consultar"));
        }

        [Fact]
        public void LaRecepcionPideEntregaTipoDeFotoYComprobante()
        {
            Abrir("Bodega", "Recepción de entregas");
            // Checks come in this order: the entry number, then a photo type before a photo is
            // kept, then a proof before saving.
            Assert.Contains("Debe seleccionar los campos requeridos", Tocar("Guardar"));
            Tocar("U+F0156");
            Escribir("Número de entrega", "80001");
            Foto();
            var pantalla = Tocar("Seleccionar foto");
            Assert.Contains("Debe seleccionar un tipo fotografia", pantalla);
            Assert.DoesNotContain("Eliminar", pantalla);
            Tocar("U+F0156");
            Escribir("Tipo de fotografía", "Evidencia");
            Assert.Contains("Debe seleccionar un comprobante", Tocar("Guardar"));
            Tocar("U+F0156");
            Assert.Contains("Eliminar", Tocar("Seleccionar foto"));
            Assert.Contains("-- popup SuccessPopup --", TocarYVer("Guardar", "SuccessPopup"));
            Screen.Network(false);
            // After a save, going offline and saving again shows the connection message and
            // returns to MenuDinamicoView.
            pantalla = Tocar("Guardar");
            Assert.Contains("no cuenta con una conexión a internet estable", pantalla);
            Assert.Contains("== MenuDinamicoView ==", pantalla);
        }
    }
}
