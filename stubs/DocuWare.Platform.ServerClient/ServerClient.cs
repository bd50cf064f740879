// Stand-in for DocuWare.Platform.ServerClient: a DocuWare server kept in a folder (the connection URI is
// file:///path), laid out as <cabinet>/<NUMERO_VIAJE>/<file>. A document is a file: Title = its name without
// extension, fields NUMERO_VIAJE = its folder and TIPO_DOCUMENTO = the part of the title after the first '_'.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using DocuWare.Services.Http;

namespace DocuWare.Platform.ServerClient
{
    /// <summary>
    /// Each relation method builds fresh objects straight from the folder with no network call,
    /// along the path connection, organization, cabinets (one per subfolder), one search dialog per
    /// cabinet, then documents.
    /// </summary>
    public class ServiceConnection
    {
        public Organization[] Organizations { get; private set; }

        /// <summary>
        /// User and password are ignored here, whereas the real client authenticates with them;
        /// only the URI is checked.
        /// </summary>
        public static Task<ServiceConnection> CreateAsync(Uri uri, string user, string password)
        {
            if (!uri.IsFile || !Directory.Exists(uri.LocalPath))
                return Task.FromException<ServiceConnection>(new HttpRequestException("No se pudo conectar con el servidor DocuWare " + uri));
            // Exactly one organization is returned, rooted at the folder, whereas a real server
            // may list several.
            return Task.FromResult(new ServiceConnection { Organizations = new[] { new Organization(uri.LocalPath) } });
        }
    }

    public class Organization
    {
        readonly string root;
        internal Organization(string root) => this.root = root;

        public FileCabinets GetFileCabinetsFromFilecabinetsRelation() => new FileCabinets
        {
            FileCabinet = Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal).Select(d => new FileCabinet(d)).ToList()
        };
    }

    public class FileCabinets
    {
        public List<FileCabinet> FileCabinet { get; set; }
    }

    public class FileCabinet
    {
        internal readonly string Folder;
        internal FileCabinet(string folder) { Folder = folder; Name = Path.GetFileName(folder); }
        public string Name { get; set; }

        public DialogInfos GetDialogInfosFromSearchesRelation() => new DialogInfos { Dialog = new List<DialogInfo> { new DialogInfo(this) } };
    }

    public class DialogInfos
    {
        public List<DialogInfo> Dialog { get; set; }
    }

    public class DialogInfo
    {
        readonly FileCabinet cabinet;
        internal DialogInfo(FileCabinet cabinet) => this.cabinet = cabinet;
        public Dialog GetDialogFromSelfRelation() => new Dialog(cabinet);
    }

    public class Dialog
    {
        readonly FileCabinet cabinet;
        internal Dialog(FileCabinet cabinet) => this.cabinet = cabinet;

        // NUMERO_VIAJE picks the trip folder; every condition must equal the document's field.
        public DocumentsQueryResult GetDocumentsResult(DialogExpression expression)
        {
            var conditions = expression?.Condition ?? new List<DialogExpressionCondition>();
            var viaje = conditions.FirstOrDefault(c => c.DBName == "NUMERO_VIAJE")?.Value;
            var folders = viaje != null ? new[] { Path.Combine(cabinet.Folder, viaje) } : Directory.GetDirectories(cabinet.Folder);
            var items = folders.Where(Directory.Exists)
                .SelectMany(f => Directory.GetFiles(f).OrderBy(n => n, StringComparer.Ordinal))
                .Select(f => new Document(f))
                .Where(d => conditions.All(c => d.Fields.Any(x => x.FieldName == c.DBName && Equals(x.Item, c.Value))))
                .ToList();
            return new DocumentsQueryResult { Items = items };
        }
    }

    public class DocumentsQueryResult
    {
        public List<Document> Items { get; set; }
    }

    /// <summary>
    /// Only And exists in this stub, while the library also has Or; the search here always requires
    /// every condition to match.
    /// </summary>
    public enum DialogExpressionOperation { And }

    public class DialogExpression
    {
        public DialogExpressionOperation Operation { get; set; }
        public List<DialogExpressionCondition> Condition { get; set; }
    }

    public class DialogExpressionCondition
    {
        internal string DBName;
        internal string Value;
        public static DialogExpressionCondition Create(string field, string value) => new DialogExpressionCondition { DBName = field, Value = value };
    }

    public class DocumentIndexField
    {
        public string FieldName { get; set; }
        public object Item { get; set; }
    }

    public enum FileDownloadType { Auto }

    public class FileDownload
    {
        public FileDownloadType TargetFileType { get; set; }
    }

    public class Document
    {
        readonly string file;

        internal Document(string file)
        {
            this.file = file;
            Title = Path.GetFileNameWithoutExtension(file);
            var separator = Title.IndexOf('_');
            Fields = new List<DocumentIndexField>
            {
                new DocumentIndexField { FieldName = "NUMERO_VIAJE", Item = Path.GetFileName(Path.GetDirectoryName(file)) },
                new DocumentIndexField { FieldName = "TIPO_DOCUMENTO", Item = separator < 0 ? Title : Title.Substring(separator + 1) },
            };
            FileDownloadRelationLink = new Uri(file).AbsoluteUri;
        }

        public string Title { get; set; }
        public List<DocumentIndexField> Fields { get; set; }
        public string ExternalContentLocation { get; set; }
        public string FileDownloadRelationLink { get; set; }

        public Document GetDocumentFromSelfRelation() => new Document(file);

        public Task<DeserializedHttpResponse<Stream>> PostToFileDownloadRelationForStreamAsync(FileDownload fileDownload)
        {
            var bytes = File.ReadAllBytes(file);
            var content = new ByteArrayContent(bytes);
            content.Headers.ContentType = new MediaTypeHeaderValue(Path.GetExtension(file).ToLowerInvariant() == ".pdf" ? "application/pdf" : "application/octet-stream");
            content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = Path.GetFileName(file) };
            return Task.FromResult(new DeserializedHttpResponse<Stream>(new MemoryStream(bytes), content.Headers));
        }
    }
}

namespace DocuWare.Services.Http
{
    public class DeserializedHttpResponse<T>
    {
        public DeserializedHttpResponse(T content, HttpContentHeaders contentHeaders) { Content = content; ContentHeaders = contentHeaders; }
        public T Content { get; }
        public HttpContentHeaders ContentHeaders { get; }
    }
}

// Namespaces the app only imports (HomeView.Usings.cs).
namespace DocuWare.Platform.ServerClient.Query { internal static class NamespacePlaceholder { } }
namespace DocuWare.RestClient { internal static class NamespacePlaceholder { } }
namespace DocuWare.Shared.Model { internal static class NamespacePlaceholder { } }
