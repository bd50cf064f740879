/*
 * A transport assignment: tractor and trailer plates, route name and code, destination, driver
 * name and document, scheduled date, vehicle configuration, a decimal ValorGirado and its
 * deliveries.
 */
using System;
using System.Collections.Generic;
using MelnoBex.Models.Comercial;

namespace MelnoBex.Models.Operaciones
{
    public class Transporte
    {
        public long NumeroTransporte { get; set; }
        public string Placa { get; set; }
        public string PlacaTrailer { get; set; }
        public string NombreRuta { get; set; }
        public string Destino { get; set; }
        public string NombreConductor { get; set; }
        public string NumeroDocConductor { get; set; }
        public DateTime FechaProgramacion { get; set; }
        public string CodigoRuta { get; set; }
        public string ConfiguracionVehicular { get; set; }
        public decimal ValorGirado { get; set; }
        /// <summary>
        /// Not initialised here, so it is null unless the source supplies a list.
        /// </summary>
        public List<Entrega> Entregas { get; set; }
    }
}
