/*
 * Describes a request by path and HTTP action string, with its body as a list of key/value
 * DatoDinamico entries.
 */
using System.Collections.Generic;
using MelnoBex.Models.Dinamicos;

namespace MelnoBex.Models.Comercial
{
    public class PeticionDinamica
    {
        public string Path { get; set; }
        public string HttpAction { get; set; }
        public List<DatoDinamico> Data { get; set; }
    }
}
