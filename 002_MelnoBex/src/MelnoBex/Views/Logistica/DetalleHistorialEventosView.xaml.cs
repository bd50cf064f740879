/*
 * Shows the detail of one logistics event on a page. Each time the page appears, it fetches the
 * event by its Id, the list of fields defined for its event type and the catalogue of event types.
 * It fills the header labels, then builds a title and value label pair for each field, reading
 * each value from the event by property name through reflection. Any failure is reported with the
 * user name, shown in a popup and followed by navigation to MasterView. The menu image button pops
 * the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelnoBex.Models.Operaciones;
using MelnoBex.Services.Operaciones;
using MelnoBex.Views.Logistica;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelnoBex.Views.Popups.NotificacionesApp;

namespace MelnoBex.Views.Logistica
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalleHistorialEventosView : ContentPage
    {

        /// <summary>
        /// Event passed in by the caller. Only its Id is used, to fetch a fresh copy when the page
        /// appears.
        /// </summary>
        EventoLogistico _eventoSeleccionado { get; set; } = null;
        public DetalleHistorialEventosView(EventoLogistico eventoSeleccionado)
        {
            this._eventoSeleccionado = eventoSeleccionado;
            InitializeComponent();
            if (eventoSeleccionado != null)
            {
                // A null event leaves the binding context unset.
                BindingContext = eventoSeleccionado;
            }
        }

        /// <summary>
        /// Runs on every appearance, so the dynamic field list is rebuilt from the service each
        /// time.
        /// </summary>
        protected async override void OnAppearing()
        {
            StackLayout stackPanel = new StackLayout();


            var historialEventosBLL = new TransporteService();
            EventoLogistico evento = new EventoLogistico();
            UserDialogs.Instance.ShowLoading("Consultando");
            try
            {
                // If the service returns null, the steps below are skipped, and slContent is still
                // replaced with an empty panel.
                evento = await historialEventosBLL.SeleccionarEventosLogisticoporID(_eventoSeleccionado.Id);

                if (evento != null)
                {

                    var camposTipoEvento = await historialEventosBLL.SeleccionarCamposPorEvento(evento.IdTipoEvento);

                    if (camposTipoEvento != null)
                    {
                        // Loads the whole event type list and keeps the first entry whose
                        // CodigoEvento matches. If none matches, the header labels keep their
                        // previous text.
                        var seleccionTipoEvento = (await historialEventosBLL.SeleccionarTiposEventoLogistico()).Where(t => t.CodigoEvento == evento.IdTipoEvento).FirstOrDefault();
                        if (seleccionTipoEvento != null)
                        {
                            lblnombreevento.Text = seleccionTipoEvento.NombreEvento;
                            lblfecha.Text = evento.FechaEvento.ToString();
                            lblmanifiesto.Text = evento.NumeroManifiesto.ToString();
                        }

                        foreach (var campoEvento in camposTipoEvento)
                        {
                            var label = new Label();
                            var valorcampo = new Label();
                            label.Text = campoEvento.TituloCampoEventoLogistico;
                            label.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                            label.TextColor = Color.FromHex("234572");
                            label.FontFamily = "ProximaNova_Bold";


                            // Reads the event property named by the field definition. A missing
                            // property or a null value gives an empty string.
                            valorcampo.Text = ObtenerValorDinamicamente(evento, campoEvento.NombreCampoEventoLogistico);
                            valorcampo.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                            valorcampo.FontFamily = "ProximaNova_Regular";

                            // The manifest number already appears in lblmanifiesto, so that field
                            // is left out of the list.
                            if (campoEvento.NombreCampoEventoLogistico != "NumeroManifiesto")
                            {
                                stackPanel.Children.Add(label);
                                stackPanel.Children.Add(valorcampo);
                            }

                        }

                    }

                }


                // Clearing first stops panels from earlier appearances from piling up.
                slContent.Children.Clear();
                slContent.Children.Add(stackPanel);



            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                    {
                        {"Usuario", GlobalSettings.UserName }
                    };
                // Attaches the current user name to the error report.
                Crashes.TrackError(ex, properties);
                await PopupNavigation.Instance.PushAsync(new ErrorPopup("Solicitud fallida por favor intenta más tarde. Mensaje: " + ex.Message));
                await Application.Current.MainPage.Navigation.PushAsync(new MasterView());

            }
            finally
            {
                // Hides the loading dialog on both success and failure.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Looks up a public runtime property by exact name and returns its ToString(). For
        /// example, "NumeroManifiesto" holding 1234 gives "1234". A null object, an unknown name or
        /// a null value gives an empty string.
        /// </summary>
        public static string ObtenerValorDinamicamente(object obj, string propertyName)
        {
            string valor = string.Empty;
            if (obj != null)
            {
                var propertyInfo = obj.GetType().GetRuntimeProperty(propertyName);
                if (propertyInfo == null)
                {
                    return valor;
                }
                else
                if (propertyInfo.GetValue(obj) != null)
                {
                    valor = propertyInfo.GetValue(obj).ToString();
                }
            }
            return valor;
        }

        /// <summary>
        /// Returns to the previous page on the navigation stack.
        /// </summary>
        private async void ImageButton_Clicked_Menu_Form(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
