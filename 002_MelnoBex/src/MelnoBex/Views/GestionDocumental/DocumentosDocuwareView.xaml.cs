/*
 * Looks up the documents for a manifest number through the Docuware service, lists them, and opens
 * one when it is tapped. Both the entry's Completed event and the query button pass the typed text
 * to ConsultarDocumentosDocuware. That method checks that the text is an integer, shows a loading
 * dialog, writes a display label into each document's ExternalContentLocation, and binds the list.
 * Empty results and failures are reported in popups.
 */
using Acr.UserDialogs;
using MelnoBex.Services.Common;
using MelnoBex.Views.Popups.NotificacionesApp;
using DocuWare.Platform.ServerClient;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.GestionDocumental
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentosDocuwareView : ContentPage
    {
        private readonly IDocuwareService _docuwareService;
        public DocumentosDocuwareView()
        {
            InitializeComponent();

            // Resolved once here; every query and every open on this page goes through this
            // instance.
            _docuwareService = DependencyService.Get<IDocuwareService>();
        }

        private async void ImageButton_Clicked_Menu_Form(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void NumeroManifiesto_Completed(object sender, EventArgs e)
        {
            var _txt = (Entry)sender;
            ConsultarDocumentosDocuware(_txt.Text);

        }

        /// <summary>
        /// Envía el número de manifiesto ingresado para consultar
        /// los documentos asociados.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnConsultarDocumento(object sender, EventArgs e)
        {
            ConsultarDocumentosDocuware(numeroManifiesto.Text);
        }

        public async void ConsultarDocumentosDocuware(string valor)
        {
            // Text that is empty, null, non-numeric or outside the int range skips the service and
            // only shows the warning. The parsed value is sent back as a string, so "007" is
            // queried as "7".
            if (int.TryParse(valor, out int number))
            {
                UserDialogs.Instance.ShowLoading("Consultando");
                try
                {
                    var _documentosDocuware = await _docuwareService.ConsultarDocumentosDocuware(number.ToString());

                    // A null or empty result hides the label, clears the list and shows a warning
                    // instead.
                    if (_documentosDocuware != null && _documentosDocuware.Count > 0)
                    {
                        foreach (Document _dataDocuware in _documentosDocuware)
                        {
                            var _nombreDoc = "";

                            //CAMPO Tipo_Documento
                            foreach (DocumentIndexField _camposIndexadosDocuware in _dataDocuware.Fields)
                            {
                                // The first field named TIPO_DOCUMENTO wins. If there is none, the
                                // type part of the label stays empty.
                                if (_camposIndexadosDocuware.FieldName == "TIPO_DOCUMENTO")
                                {
                                    _nombreDoc = _camposIndexadosDocuware.Item.ToString() ?? "";
                                    break;
                                }
                            }
                            // Split always yields at least one element, so index 0 exists even
                            // when the title has no underscore.
                            string[] _splitName = _dataDocuware.Title.Split("_");
                            // The text is lowered first because ToTitleCase leaves all-caps words
                            // as they are. For example, "FACTURA COMPRA" becomes "Factura Compra",
                            // and the title "123_X" then gives the label "123 Factura Compra".
                            string _nombreDocConsultar = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(_nombreDoc.ToLower());
                            _dataDocuware.ExternalContentLocation = _splitName[0] + " " + _nombreDocConsultar;
                        }
                        lblLista.IsVisible = true;
                        // The list gets the same Document objects whose ExternalContentLocation
                        // now holds the label.
                        lvDocumentosDisponiblesDocuware.ItemsSource = _documentosDocuware;
                    }
                    else
                    {
                        lblLista.IsVisible = false;
                        lvDocumentosDisponiblesDocuware.ItemsSource = null;
                        await PopupNavigation.Instance.PushAsync(new WarningPopup("En estos momentos no se cuentan " +
                            "con documentos o se encuentran en proceso. Por favor intente más tarde", false));
                    }
                }
                catch (Exception ex)
                {
                    // The exception is sent to App Center with the current user name before the
                    // error popup shows its message.
                    var _properties = new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } };
                    Crashes.TrackError(ex, _properties);
                    await PopupNavigation.Instance.PushAsync(new ErrorPopup("Solicitud fallida por favor intenta más tarde. " +
                        "Detalle del error: " + ex.Message));
                }
                finally
                {
                    // Runs after success, an empty result or an exception, so the loading dialog
                    // never stays open.
                    UserDialogs.Instance.HideLoading();
                }
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe digitar un número de manifiesto valido", false));

            }
        }


        private async void lvDocumentosDisponiblesDocuware_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped document is read through the ListView's SelectedItem, and only its Title
            // is passed to the service to open it.
            var _documento = (sender as ListView).SelectedItem as Document;
            await _docuwareService.AbrirDocumentoDocuware(_documento.Title);
        }

    }
}
