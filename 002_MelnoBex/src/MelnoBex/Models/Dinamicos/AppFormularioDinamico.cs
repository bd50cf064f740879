/*
 * SQLite row for a dynamic form, keyed by IdFormulario and carrying the id of its menu. Four
 * [Ignore] properties hold its parameters, fields, owning menu and buttons in memory only.
 */
using System.Collections.Generic;
using SQLite;

namespace MelnoBex.Models.Dinamicos
{
    public class AppFormularioDinamico
    {
        [PrimaryKey]
        public int IdFormulario { get; set; }
        public int IdMenu { get; set; }
        public string Titulo { get; set; }
        public string Descripcion { get; set; }
        public string IdTipoEvento { get; set; }
        public string RequiereUltimoEvento { get; set; }
        /// <summary>
        /// None of these is persisted, so after a load they are null until the caller assembles
        /// them from their own tables.
        /// </summary>
        [Ignore]
        public List<AppFormularioParametro> ParametrosFormulario { get; set; }
        [Ignore]
        public List<AppCamposFormulario> CamposFormulario { get; set; }
        [Ignore]
        public AppMenu MenuPerteneciente { get; set; }
        [Ignore]
        public List<AppBotonesFormulario> BotonesFormulario { get; set; }
    }
}
