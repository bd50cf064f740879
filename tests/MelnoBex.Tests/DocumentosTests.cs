/*
 * Exercises the document management screens against the shared server data: trip closing by
 * document type, signature capture, travel expenses with their detail, and the trip document
 * viewer. Navigation helpers go through the menu. Pickers are read by parsing their rendered line,
 * and pictures are readied before the tap that attaches them. Server records are added directly,
 * so a test can start with documents already sent. Offline tests find their saved event file by
 * comparing the Documents folder before and after the send, and they delete that file before
 * asserting on it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static MelnoBex.Tests.Telefono;

namespace MelnoBex.Tests
{
    // Trip closing (cierre cumplido), signature, travel expenses and their detail, DocuWare documents.
    // Server state: finished manifests 990 (NAC), 991 (URB), 992 (VAC) of conductor1; each test undoes what it sent.
    public class DocumentosTests
    {
        /// <summary>
        /// Returns the named array inside Datos itself, so adding to it or removing from it changes
        /// the server data the app reads.
        /// </summary>
        static JsonArray Lista(string nombre) => Telefono.Api.Datos[nombre].AsArray();

        /// <summary>
        /// Logs in (as conductor1 unless told otherwise), opens the menu and "Gestión documental",
        /// taps the option and returns the rendered screen.
        /// </summary>
        static string Abrir(string opcion, string usuario = "conductor1")
        {
            Entrar(usuario);
            Tocar("U+F035C");
            Tocar("Gestión documental");
            return Tocar(opcion);
        }

        // Picks the item holding `item` in the first picker whose line starts with `picker "titulo"`.
        static string Elegir(string titulo, string item)
        {
            // Group 1 is the element number in brackets and group 2 is the item list inside the
            // final parentheses. For example, the line `[7] picker "Tipo Documento": x  (0
            // Manifiesto | 1 Remesa)` with item "Remesa" picks element 7 at index 1.
            var linea = Regex.Match(Screen.Render(), @"^\s*\[(\d+)\] picker """ + Regex.Escape(titulo) + @""": .*?  \((.*)\)$", RegexOptions.Multiline);
            // On a failed match the whole screen becomes the assert message, so the screen can be
            // read in the failure.
            Assert.True(linea.Success, Screen.Render());
            var items = linea.Groups[2].Value.Split(" | ").ToList();
            // Items match by substring, so "991" picks the first item containing it. When nothing
            // matches, FindIndex passes -1.
            Screen.Pick(int.Parse(linea.Groups[1].Value), items.FindIndex(i => i.Contains(item)));
            return Screen.Render();
        }

        /// <summary>
        /// Returns only the parenthesised items, such as "0 Manifesto | 1 Remesa", for comparison
        /// as a whole. It returns an empty string when no such picker line is found.
        /// </summary>
        static string Items(string titulo) => Regex.Match(Screen.Render(), @"picker """ + Regex.Escape(titulo) + @""": .*?  \((.*)\)$", RegexOptions.Multiline).Groups[1].Value;

        /// <summary>
        /// Readies a picture with Telefono.Foto before tapping, so the tapped button attaches that
        /// picture.
        /// </summary>
        static string Foto(string boton)
        {
            Telefono.Foto();
            return Tocar(boton);
        }

        /// <summary>
        /// Adds a record for a document already sent but not finalized, so the screen treats that
        /// type (and that delivery, when given) as done.
        /// </summary>
        static void Documento(long manifiesto, string tipo, string entrega = null) => Lista("cierreCumplido").Add(new JsonObject
        {
            ["NumeroManifiesto"] = manifiesto, ["TipoDocumento"] = tipo, ["NumeroEntrega"] = entrega, ["Finalizado"] = false, ["FechaCreacionRegistro"] = "2026-01-05T10:00:00",
        });

        /// <summary>
        /// Undoes a test for one manifest. It removes all of the manifest's closing-document and
        /// expense records and marks its finished manifest as not closed again.
        /// </summary>
        static void Limpiar(long manifiesto)
        {
            foreach (var lista in new[] { "cierreCumplido", "gastosViaje" })
                foreach (var x in Lista(lista).Where(x => N(x["NumeroManifiesto"]) == manifiesto).ToList()) Lista(lista).Remove(x);
            // Only the Cerrado flag is reset; the finished manifest record itself stays.
            foreach (var m in Lista("manifiestosFinalizados").Where(m => N(m["NumeroManifiesto"]) == manifiesto)) m["Cerrado"] = false;
        }

        /// <summary>
        /// Parses the node's JSON text, so a number added as int or as long, such as 990, reads
        /// back as 990L.
        /// </summary>
        static long N(JsonNode n) => long.Parse(n.ToJsonString());

        /// <summary>
        /// Lists the files in Documentos that match a pattern such as "76_*.json", which gives the
        /// before and after sets compared by the offline tests.
        /// </summary>
        static string[] Archivos(string patron) => Directory.GetFiles(Documentos, patron);

        [Fact]
        public void CierreCumplido_ListaManifiestosTiposPorOperacionYEntregas()
        {
            var p = Abrir("Cierre de cumplido");
            // Each manifest item carries its picker index before its number and route.
            Assert.Contains("990 - BOGOTA - BUCARAMANGA | 1 991 - BOGOTA URBANO | 2 992 - MEDELLIN - BOGOTA (VACIO)", p);
            Elegir("Seleccione Opcion", "991");
            // The document types offered depend on the manifest: 991 offers Manifiesto and Remesa,
            // and 992 offers only Manifiesto.
            Assert.Equal("0 Manifiesto | 1 Remesa", Items("Tipo Documento"));
            Elegir("Seleccione Opcion", "992");
            Assert.Equal("0 Manifiesto", Items("Tipo Documento"));
            Elegir("Seleccione Opcion", "990");
            p = Elegir("Tipo Documento", "Entrega");
            // Choosing Entrega for 990 adds a delivery picker that lists both of its deliveries.
            Assert.Contains("(0 70001 - Cencosud Bucaramanga | 1 70002 - Droguerías Alemana)", p);
        }

        [Fact]
        public void CierreCumplido_QuedanLosTiposNoEnviadosYLasEntregasPendientes()
        {
            try
            {
                // Manifiesto and delivery 70001 of manifest 990 are set as already sent before the
                // screen opens.
                Documento(990, "Manifiesto");
                Documento(990, "Entrega", "70001");
                Abrir("Cierre de cumplido");
                Elegir("Seleccione Opcion", "991");
                Elegir("Tipo Documento", "Manifiesto");
                Foto("icCamera.png");
                // Sends the Manifiesto of 991 through the screen, so 991 should then offer only
                // Remesa.
                Tocar("Enviar");
                Assert.Contains("picker \"Seleccione Opcion\":   (", Screen.Render()); // after a send the manifest is chosen again
                Elegir("Seleccione Opcion", "991");
                Assert.Equal("0 Remesa", Items("Tipo Documento"));
                Elegir("Seleccione Opcion", "990");
                // Manifesto 990 no longer offers Manifiesto, because of the record added above;
                // the remaining four types stay.
                Assert.Equal("0 Remesa | 1 Entrega | 2 Factura | 3 Tiquetes de peaje", Items("Tipo Documento"));
                var p = Elegir("Tipo Documento", "Entrega");
                // Only the delivery not yet sent is left to choose.
                Assert.Contains("(0 70002 - Droguerías Alemana)", p);
            }
            finally { Limpiar(990); Limpiar(991); }
        }

        [Fact]
        public void CierreCumplido_EnviarElUltimoDocumentoFinalizaElCumplido()
        {
            try
            {
                Abrir("Cierre de cumplido");
                Tocar("Enviar");
                // Sending with nothing chosen only warns.
                Assert.Contains("Debe seleccionar los campos requeridos", Screen.Render());
                Tocar("U+F0156");
                Elegir("Seleccione Opcion", "992");
                // 992 offers only Manifiesto, so this send is its last document and finalizes the
                // closing.
                Elegir("Tipo Documento", "Manifiesto");
                Foto("icCamera.png");
                AndroidTests.Gps("sin señal"); // no fix: the document goes without a position
                var p = Tocar("Enviar");
                Assert.Contains("Procesado con exito: cierre de cumplido del manifiesto 992 finalizado", p);
                Assert.Contains("== MenuDinamicoView ==", p);
                // Single also fails if the send stored more than one record for 992.
                var doc = Lista("cierreCumplido").Single(x => N(x["NumeroManifiesto"]) == 992);
                Assert.Equal("Manifiesto", (string)doc["TipoDocumento"]);
                Assert.True((bool)doc["Finalizado"]);
                // Finalizing also closes the finished manifest on the server.
                Assert.True((bool)Lista("manifiestosFinalizados").Single(m => N(m["NumeroManifiesto"]) == 992)["Cerrado"]);
            }
            finally { Limpiar(992); AndroidTests.Gps(null); }
        }

        [Fact]
        public void CierreCumplido_ManifiestoAdmiteUnSoloArchivoYSePuedeQuitar()
        {
            Abrir("Cierre de cumplido");
            Elegir("Seleccione Opcion", "992");
            Elegir("Tipo Documento", "Manifiesto");
            Foto("icCamera.png");
            var p = Foto("icCamera.png");
            // A second picture for Manifiesto is refused, and only one attached picture path
            // remains.
            Assert.Contains("Solo se permite adjuntar un solo archivo para manifiesto", p);
            Assert.Single(Regex.Matches(p, @"IXVANORCamera/"));
            Tocar("U+F0156");
            p = Tocar("Eliminar");
            // Eliminar removes the one attachment.
            Assert.DoesNotContain("IXVANORCamera/", p);
        }

        [Fact]
        public void CierreCumplido_SinConexionGuardaElEvento76EnArchivo()
        {
            // Lists the event files before the send, so the single new file can be told apart from
            // older ones.
            var antes = Archivos("76_*.json");
            Abrir("Cierre de cumplido");
            Elegir("Seleccione Opcion", "991");
            Elegir("Tipo Documento", "Remesa");
            Foto("icCamera.png");
            Screen.Network(false);
            var p = Tocar("Enviar");
            Assert.Contains("Se guardaran los datos localmente", p);
            // Exactly one new file must appear, or Single fails.
            var nuevo = Archivos("76_*.json").Except(antes).Single();
            var evento = JsonNode.Parse(File.ReadAllText(nuevo));
            // Deletes the file before the asserts, so a failing check does not leave it behind for
            // later tests.
            File.Delete(nuevo);
            Assert.Equal(76, (int)evento["IdTipoEvento"]);
            Assert.Equal(991, N(evento["NumeroManifiesto"]));
            // campo2 carries the chosen document type, and Adjuntos carries the one picture.
            Assert.Equal("Remesa", (string)evento["campo2"]);
            Assert.Single(evento["Adjuntos"].AsArray());
            // Nothing for 991 reached the server while the network was off.
            Assert.DoesNotContain(Lista("cierreCumplido"), x => N(x["NumeroManifiesto"]) == 991);

            Xamarin.Essentials.SecureStorage.Remove("manifiestosPorFinalizarListJson"); // finished manifests never kept on the phone: none to choose
            Tocar("U+F0156");
            Tocar("U+F004D");
            p = Tocar("Cierre de cumplido");
            Assert.DoesNotContain("ErrorPopup", p);
            // Without the stored finished manifests and with no network, the picker opens empty
            // and no error popup appears.
            Assert.Contains("picker \"Seleccione Opcion\":   ()", p);
        }

        [Fact]
        public void CierreCumplido_DetalleMuestraLosDocumentosEnviados()
        {
            try
            {
                // A Factura of 990 is set as already sent, so the detail has one row to show.
                Documento(990, "Factura");
                Abrir("Cierre de cumplido");
                Tocar("Ver detalle");
                // Asking for the detail with no manifest chosen only warns.
                Assert.Contains("Debe seleccionar un manifiesto", Screen.Render());
                Tocar("U+F0156");
                Elegir("Seleccione Opcion", "990");
                var p = Tocar("Ver detalle");
                Assert.Contains("-- popup DetalleCierreCumplidoGDPopup --", p);
                // The row shows the type, the status, an icon and the creation date formatted by
                // the app.
                Assert.Contains("Factura | Finalizado | U+F0150 | 05/01/2026 10:00:00 AM", p);
            }
            finally { Limpiar(990); }
        }

        [Fact]
        public void CierreCumplido_FinalizarSoloConLosDocumentosCompletos()
        {
            try
            {
                // Only the Manifiesto of 991 has been sent; the Remesa is still missing, so
                // finalizing must be refused.
                Documento(991, "Manifiesto");
                Abrir("Cierre de cumplido");
                Elegir("Seleccione Opcion", "991");
                var p = Tocar("Finalizar cumplido");
                Assert.Contains("Tiene documentos pendientes por gestionar", p);
                Tocar("U+F0156");
                // The Remesa is added straight to the server data, and the second tap finalizes
                // without the screen being reopened.
                Documento(991, "Remesa");
                p = Tocar("Finalizar cumplido");
                Assert.Contains("Procesado con exito", p);
                Assert.Contains("== MenuDinamicoView ==", p);
                Assert.True((bool)Lista("manifiestosFinalizados").Single(m => N(m["NumeroManifiesto"]) == 991)["Cerrado"]);
            }
            finally { Limpiar(991); }
        }

        [Fact]
        public void Firma_SeDibujaSeGeneraYSeGuardaEnDocumentos()
        {
            // Lists the signature files before the save, so the new one can be picked out
            // afterwards.
            var antes = Archivos("Evidencia_*.png");
            Abrir("Cierre de cumplido");
            Elegir("Seleccione Opcion", "992");
            Elegir("Tipo Documento", "Manifiesto");
            var p = Tocar("Firma");
            Assert.Contains("== FirmaView ==", p);
            // Draws one three-point stroke on the pad, enough for a signature image to be
            // generated.
            Screen.Draw(Elemento("signature pad"), new[] { new Point(10, 10), new Point(60, 40), new Point(90, 15) });
            Assert.Contains("image (image)", Tocar("Generar Firma"));
            p = Tocar("Guardar");
            Assert.Contains("== CierreCumplidoView ==", p);
            // Saving writes exactly one new Evidencia file and returns to the closing view.
            var png = Archivos("Evidencia_*.png").Except(antes).Single();
            var bytes = File.ReadAllBytes(png);
            File.Delete(png);
            // The first four bytes must be the PNG signature 0x89 'P' 'N' 'G', so the file is a
            // real PNG image.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, bytes.Take(4));
        }

        [Fact]
        public void GastosViaje_PeajeConValorSugeridoYUnaSolaFoto()
        {
            try
            {
                var p = Abrir("Gastos de viaje");
                // conductor1's active trip 1001 and its advance are filled in when the screen
                // opens.
                Assert.Contains("entry \"Manifiesto\": 1001 - BOGOTA - MEDELLIN", p);
                Assert.Contains("entry \"Anticipo\": 1500000", p);
                Elegir("Tipo de gasto", "Peaje");
                p = Elegir("Peaje", "Peaje Siberia");
                // Choosing this toll fills its suggested value, which is then stored as
                // ValorTipoGasto.
                Assert.Contains("entry \"Valor Sugerido\": 21400", p);
                Foto("Tomar foto");
                p = Foto("Tomar foto");
                // A second picture for a toll is refused.
                Assert.Contains("Solo se permite adjuntar un solo archivo para peaje", p);
                Tocar("U+F0156");
                Escribir("Descripción", "Peaje pagado");
                AndroidTests.Gps("sin señal"); // no fix: the expense goes without a position
                // After the send the attached picture is cleared from the screen.
                Assert.DoesNotContain("IXVANORCamera/", Tocar("Enviar"));
                // The stored expense is found by its manifest and its toll name, and it should
                // hold one attachment.
                var gasto = Lista("gastosViaje").Single(x => N(x["NumeroManifiesto"]) == 1001 && (string)x["Campo1"] == "Peaje Siberia");
                Assert.Equal("Peaje", (string)gasto["TipoGasto"]);
                Assert.Equal("Peaje Siberia", (string)gasto["Campo1"]);
                Assert.Equal(21400, (double)gasto["ValorTipoGasto"]);
                Assert.Equal("Peaje pagado", (string)gasto["Observaciones"]);
                Assert.Equal(1, (int)gasto["CantidadAdjuntos"]);
            }
            finally { Limpiar(1001); AndroidTests.Gps(null); }
        }

        [Fact]
        public void GastosViaje_TanqueoSinConexionGuardaElEvento77EnArchivo()
        {
            var antes = Archivos("77_*.json");
            Abrir("Gastos de viaje");
            // Removes the cached tolls and turns the network off, so the toll picker must open
            // without an error popup.
            Xamarin.Essentials.SecureStorage.Remove("peajesListJson");
            Screen.Network(false);
            var p = Elegir("Tipo de gasto", "Peaje"); // tolls never kept on the phone: none to choose
            Assert.DoesNotContain("ErrorPopup", p);
            Assert.Contains("picker \"Peaje\"", p);
            Elegir("Tipo de gasto", "Tanqueo");
            // Ticks the screen's checkbox, found by the "[ ]" text of an unticked box.
            Screen.Check(Elemento("[ ]"));
            Foto("Tomar foto");
            Assert.Contains("Se guardaran los datos localmente", Tocar("Enviar"));
            var nuevo = Archivos("77_*.json").Except(antes).Single();
            var evento = JsonNode.Parse(File.ReadAllText(nuevo));
            // Deletes the file before the asserts, so a failure does not leave it behind.
            File.Delete(nuevo);
            Assert.Equal(77, (int)evento["IdTipoEvento"]);
            Assert.Equal(1001, N(evento["NumeroManifiesto"]));
            // campo11 is the expense type, campo12 is the text "0", and campo10 is the advance
            // 1500000.
            Assert.Equal("Tanqueo", (string)evento["campo11"]);
            Assert.Equal("0", (string)evento["campo12"]);
            Assert.Equal("1500000", (string)evento["campo10"]);
        }

        [Fact]
        public void GastosViaje_SinViajeActivoAvisaYVuelve()
        {
            var p = Abrir("Gastos de viaje", "conductor2");
            // conductor2 has no active trip, so a warning appears and the expense view never
            // opens.
            Assert.Contains("No tiene un viaje activo actualmente", p);
            Assert.DoesNotContain("== GastosViajeView ==", p);
        }

        [Fact]
        public void DetalleGastosViaje_MuestraAnticipoReanticiposYGastos()
        {
            try
            {
                // Adds a breakdown expense for 1001 straight to the server data, so the detail has
                // one row to show.
                Lista("gastosViaje").Add(new JsonObject
                {
                    ["NumeroManifiesto"] = 1001, ["TipoGasto"] = "Varada", ["Campo1"] = null, ["Campo2"] = "Pinchazo", ["ValorTipoGasto"] = 45000, ["FechaCreacionRegistro"] = "2026-01-05T10:00:00",
                });
                Abrir("Gastos de viaje");
                var p = Tocar("Ver detalle");
                Assert.Contains("-- popup DetalleGastosViajeGDPopup --", p);
                // The popup shows the 1500000 advance and 350000 in re-advances; the whitespace
                // between them may vary.
                Assert.Matches(@"\$\s+1500000\s+Anticipos\s+\$\s+350000\s+Total Reanticipos App", p);
                Assert.Contains("Varada | Pinchazo | U+F0133 | $ | 45000 | 05/01/2026 10:00:00 AM", p);
            }
            finally { Limpiar(1001); }
        }

        [Fact]
        public void Docuware_ListaDescargaYAbreLosDocumentosDelViaje()
        {
            Entrar();
            Tocar("Ver Documentos");
            Escribir("Número Manifiesto", "abc");
            // Non-numeric text is refused before any search.
            Assert.Contains("Debe digitar un número de manifiesto valido", Screen.Render());
            Tocar("U+F0156");
            Escribir("Número Manifiesto", "12345");
            // A manifest with no documents gets a notice.
            Assert.Contains("no se cuentan con documentos", Screen.Render());
            Tocar("U+F0156");
            var p = Escribir("Número Manifiesto", "990");
            Assert.Contains("990 Manifiesto", p);
            Assert.Contains("990 Remesa", p);
            var descargas = Path.Combine(Home, "Download");
            // Typing 990 downloads both PDFs into the Download folder under Home and lists them.
            Assert.True(File.Exists(Path.Combine(descargas, "990_MANIFIESTO.pdf")) && File.Exists(Path.Combine(descargas, "990_REMESA.pdf")));
            p = Tocar("990 Remesa");
            // Tapping a listed document opens its downloaded file.
            Assert.Contains("-- opened: " + Path.Combine(descargas, "990_REMESA.pdf"), p);

            var url = Environment.GetEnvironmentVariable("MELNOBEX_DOCUWARE_URL");
            // Appends "-no-existe/" to the document service address, so the connection fails. The
            // finally block restores the address.
            Environment.SetEnvironmentVariable("MELNOBEX_DOCUWARE_URL", url + "-no-existe/");
            try
            {
                // Logs in again so that the screen is opened under the broken address.
                Entrar();
                Tocar("Ver Documentos");
                p = Escribir("Número Manifiesto", "990");
                Assert.Contains("-- popup ErrorPopup --", p); // still up for the user to read
                Assert.Contains("Solicitud fallida por favor intenta más tarde. Detalle del error: No se pudo conectar", p);
            }
            finally { Environment.SetEnvironmentVariable("MELNOBEX_DOCUWARE_URL", url); }
        }
    }
}
