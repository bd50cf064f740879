/*
 * Key/value pair with an untyped Value and a Requerido string flag.
 */
namespace MelnoBex.Models.Dinamicos
{
    public class DatoDinamico
    {
        public string Key { get; set; }
        public object Value { get; set; }
        public string Requerido { get; set; }
    }
}
