/*
 * Looks up documents on a DocuWare server by trip number, downloads each one as a PDF into the
 * device's Downloads folder, and opens a downloaded file with the system viewer.
 * ConsultarDocumentosDocuware connects with the configured credentials and picks the
 * CIERRE_CUMPLIDO cabinet of the first organization. It searches with that cabinet's first dialog,
 * then calls GuardarDocumentoDocuware for every hit, which skips files that
 * BuscarDocumentoDescargado already finds on disk. AbrirDocumentoDocuware later looks for a file
 * named Title plus .pdf, so the naming in both places must stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MelnoBex.Views.Popups.NotificacionesApp;
using DocuWare.Platform.ServerClient;
using DocuWare.Services.Http;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

namespace MelnoBex.Services.Common
{
    public class DocuwareService: IDocuwareService
    {
        /// <summary>
        /// A static Android path to the public Downloads directory on external storage, shared by
        /// saving, lookup and opening. It binds this class to the Android platform.
        /// </summary>
        private static string pathDocumentos = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads);
        /// <summary>
        /// The server address, user and password each come from an environment variable, with a
        /// built-in fallback when the variable is unset.
        /// </summary>
        private readonly string uriDocuware = Environment.GetEnvironmentVariable("MELNOBEX_DOCUWARE_URL") ?? "https://docuware.empresa-transporte.example:90/docuware/platform/";
        private readonly string userDocuware = Environment.GetEnvironmentVariable("MELNOBEX_DOCUWARE_USER") ?? "DOCUWARE_USER";
        private readonly string passDocuware = Environment.GetEnvironmentVariable("MELNOBEX_DOCUWARE_PASSWORD") ?? "DOCUWARE_PASSWORD";

        public async Task<List<Document>> ConsultarDocumentosDocuware(string numeroManifiesto)
        {
            // Opens a new authenticated connection on every lookup; nothing is kept between calls.
            var serviceConnection = await ServiceConnection.CreateAsync(new Uri(uriDocuware), userDocuware, passDocuware);
            var organizations = serviceConnection.Organizations;

            FileCabinet cabinet = null;

            var organization = organizations[0];

            if (organization != null)
            {
                var filecabinets = organization.GetFileCabinetsFromFilecabinetsRelation().FileCabinet;
                // First throws InvalidOperationException when no cabinet has exactly this name.
                cabinet = filecabinets.Where(f => f.Name == "CIERRE_CUMPLIDO").First(); // Aquí es el nombre del cajón
            }

            // Uses the cabinet's first search dialog and matches documents whose NUMERO_VIAJE
            // field equals numeroManifiesto.
            var dialog = cabinet.GetDialogInfosFromSearchesRelation().Dialog[0];
            var dialogQuery = dialog.GetDialogFromSelfRelation();

            var expression = new DialogExpression
            {
                Operation = DialogExpressionOperation.And,
                Condition = new List<DialogExpressionCondition>
                {
                    DialogExpressionCondition.Create(
                        "NUMERO_VIAJE", numeroManifiesto)
                }
            };

            var resultDocument = dialogQuery.GetDocumentsResult(expression);
            var documents = resultDocument?.Items;


            // Every hit is downloaded before the list is returned, so the caller gets the results
            // only once all files have been written.
            foreach (var documento in documents)
            {
                GuardarDocumentoDocuware(documento);
            }

            return documents;
        }

        /// <summary>
        /// Search results may lack a download link, so the document is fetched again through its
        /// self relation first. The stream request then waits synchronously through Result.
        /// </summary>
        public void GuardarDocumentoDocuware(Document documento)
        {
            if (documento.FileDownloadRelationLink == null)
                documento = documento.GetDocumentFromSelfRelation();

            var deserializedResponse = documento.PostToFileDownloadRelationForStreamAsync(new FileDownload
            {
                TargetFileType = FileDownloadType.Auto
            }).Result;

            using Stream contenido = deserializedResponse.Content;
            var contentHeaders = deserializedResponse.ContentHeaders;

            var name = $"{documento.Title}.pdf"; // el mismo nombre con que AbrirDocumentoDocuware lo abre

            // The download request is made even when the file already exists; the check only skips
            // writing it, so an existing copy is never replaced by FileMode.Create.
            if (!BuscarDocumentoDescargado(pathDocumentos, name))
            {
                using (var newFileStream = new FileStream(Path.Combine(pathDocumentos, name),FileMode.Create))
                {
                    contenido.CopyTo(newFileStream);
                }
            }
        }

        /// <summary>
        /// Treats nombreArchivo as a GetFiles search pattern in ruta and reports true when one or
        /// more files match. A directory that does not exist throws DirectoryNotFoundException.
        /// </summary>
        public bool BuscarDocumentoDescargado(string ruta, string nombreArchivo)
        {
            var descargado = false;

            DirectoryInfo dir = new DirectoryInfo(ruta);

            if (dir.GetFiles(nombreArchivo).Count() > 0)
            {
                descargado = true;
            };

            return descargado;
        }

        public async Task AbrirDocumentoDocuware(string nombreArchivoSeleccionado)
        {
            try
            {
                // Builds the path by string formatting from the Downloads folder and the title
                // plus .pdf, the same name GuardarDocumentoDocuware writes.
                var pathArchivo = System.IO.Path.Combine(new string[] { $"{pathDocumentos}/{nombreArchivoSeleccionado}.pdf" });
                if (File.Exists(pathArchivo))
                {
                    // Passes the file to whichever app the system offers for it. When the file is
                    // absent, a warning popup is shown instead of throwing.
                    await Launcher.OpenAsync(new OpenFileRequest()
                    {
                        File = new ReadOnlyFile(pathArchivo)
                    });
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new WarningPopup("No fue posible abrir este docuemnto, por favor intente más tarde", false));
                }
            }
            catch (Exception ex)
            {
                // Any failure is sent to App Center Crashes tagged with the current user name,
                // then shown in a popup with the exception message. Nothing is rethrown.
                var properties = new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } };
                Crashes.TrackError(ex, properties);
                await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Solicitud fallida por favor intenta más tarde. Detalle del error: {ex.Message}" ));
            }
        }
    }
}
