/*
 * Single-value model holding FechaInicioJornada as a DateTime.
 */
using System;

namespace MelnoBex.Models.Dinamicos
{
    public class AppHome
    {
        public DateTime FechaInicioJornada { get; set; }
    }
}
