/*
 * Logistic event record that GeolocationService posts to the API and that MelnoBexDatabase also
 * creates as a table. Beside ids, date, plate and position it has generic string slots campo1 to
 * campo12 and campo98 to campo100. GeolocationService, for instance, puts the user in campo1 and
 * the date and time in campo2 and campo3.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace MelnoBex.Models.Operaciones
{
    public class EventoLogistico
    {
        /// <summary>
        /// Nullable, so an event built on the device can leave it unset.
        /// </summary>
        public long? Id { get; set; }
        public string Estado { get; set; }
        public int IdTipoEvento { get; set; }
        public string NombreTipoEvento { get; set; }
        public long NumeroManifiesto { get; set; }
        public string NumeroDocumentoConductor { get; set; }
        public DateTime FechaEvento { get; set; }
        public string Placa { get; set; }
        public string Observaciones { get; set; }
        /// <summary>
        /// Float keeps only about seven significant digits of a coordinate. GeoLatitud and
        /// GeoLongitud are separate fields that GeolocationService leaves null.
        /// </summary>
        public float? Latitud { get; set; }
        public float? Longitud { get; set; }
        public float? GeoLatitud { get; set; }
        public float? GeoLongitud { get; set; }
        public string DescripcionPosicion { get; set; }
        public string campo1 { get; set; }
        public string campo2 { get; set; }
        public string campo3 { get; set; }
        public string campo4 { get; set; }
        public string campo5 { get; set; }
        public string campo6 { get; set; }
        public string campo7 { get; set; }
        public string campo8 { get; set; }
        public string campo9 { get; set; }
        public string campo10 { get; set; }
        public string campo11 { get; set; }
        public string campo12 { get; set; }
        public string campo98 { get; set; }
        public string campo99 { get; set; }
        public string campo100 { get; set; }
        /// <summary>
        /// Ignored by SQLite, so attachments are never stored locally and the list is null after a
        /// local load.
        /// </summary>
        [Ignore]
        public List<AdjuntoEventoLogistico> Adjuntos { get; set; }
    }
}
