/*
 * Runs a Xamarin.Forms page where a driver closes out a finished manifest by choosing the
 * manifest, a document type and, for the "Entrega" type, one of its deliveries. OnAppearing fills
 * the manifest picker from FormularioDinamicoService. Choosing a manifest loads the document types
 * from the local database and checks them against the attachments already sent for that manifest
 * and against the delivery list kept as JSON in secure storage, then refills the document-type
 * picker. That handler also stores in removerEntrega the deliveries already sent, which the
 * document-type handler later leaves out of the delivery picker. The delivery picker is bound to
 * EntregasCollection, so clearing its ItemsSource empties that same collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using Acr.UserDialogs;
using MelnoBex.Models.Dinamicos;
using MelnoBex.Models.Operaciones;
using MelnoBex.Services.Common;
using MelnoBex.Services.Dinamicos;
using MelnoBex.Views.Popups.NotificacionesApp;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.GestionDocumental
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CierreCumplidoView : ContentPage
    {
        readonly ISecureStorageService _secureStorageService;
        readonly IDatabaseLocalService _databaseLocalService;
        /// <summary>
        /// Backing list of the delivery picker; once it is assigned as ItemsSource, both refer to
        /// the same instance, so ItemsSource.Clear() empties this collection.
        /// </summary>
        public ObservableCollection<AppListaItem> EntregasCollection { get; set; }
        /// <summary>
        /// Deliveries of the selected manifest whose documents were already sent. It is assigned
        /// only when pending deliveries remain; otherwise it keeps its previous contents.
        /// </summary>
        private List<RemesasPorNumeroTransporte> removerEntrega = new List<RemesasPorNumeroTransporte>();
        /// <summary>
        /// Resolves the secure storage and local database services through DependencyService and
        /// starts with an empty delivery collection; the event handlers fill the pickers later.
        /// </summary>
        public CierreCumplidoView()
        {
            InitializeComponent();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
            _databaseLocalService = DependencyService.Get<IDatabaseLocalService>();
            EntregasCollection = new ObservableCollection<AppListaItem>();

        }
        protected override async void OnAppearing()
        {

            base.OnAppearing();
            // Loads the manifest list only while nothing is selected, so a page that reappears
            // with a selection keeps its picker source and selection.
            if (pickerManifiestoFinalizado.SelectedIndex == -1)
            {
                UserDialogs.Instance.ShowLoading("Consultando");
                var formularioBLL = new FormularioDinamicoService();
                var listManifiestosFinalizados = await formularioBLL.SeleccionarManifiestosFinalizadosPorConductor();
                this.pickerManifiestoFinalizado.ItemsSource = listManifiestosFinalizados;
                this.pickerManifiestoFinalizado.ItemDisplayBinding = new Binding("Nombre");
                UserDialogs.Instance.HideLoading();
            }
        }

        private async void ImageButton_Clicked_Menu_Form(object sender, EventArgs e)
        {
            // Returns to the previous page on the navigation stack.
            await Navigation.PopAsync();
        }
        private async void pickerManifiestoFinalizado_SelectedIndexChanged(object sender, EventArgs e)
        {

            // Resets the document-type choice so it does not carry over to the newly chosen
            // manifest.
            pickerTipoDocumento.SelectedItem = "";
            var item = (pickerManifiestoFinalizado.SelectedItem as AppListaItem);


            if (item != null)
            {
                FormularioDinamicoService formularioBLL = new FormularioDinamicoService();

                var entregasPendientes = new List<RemesasPorNumeroTransporte>();
                // Candidate document types come from the local AppListaItem table; their Flag1 is
                // matched below against the manifest's TipoOperacion.
                var tipoDocumento = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>("select IdItem, IdLista, Nombre, Valor, IdItemDependiente, Flag1 from AppListaItem where IdItemDependiente = 34");


                // Attachments already sent for this manifest, looked up by its Valor.
                var tipoDocumentosEnviados = await formularioBLL.SeleccionarCierreCumplidoAdjuntosGDPorNumeroManifiesto(item.Valor);
                // Keeps the first row for each TipoDocumento, so later checks see a single Entrega
                // row even when documents for several deliveries were sent.
                var distinctTipoDocumentosEnviados = tipoDocumentosEnviados.GroupBy(p => p.TipoDocumento).Select(g => g.First()).ToList();

                // JSON list of manifests still to finalize, each with its Entrega deliveries; null
                // when nothing was stored.
                var listaManifiestosPorFinalizar = await _secureStorageService.GetAsync("manifiestosPorFinalizarListJson");

                try
                {
                    // Substring match on Flag1. If it throws, for example on a row whose Flag1 is
                    // null, the error is reported to App Center with the user name, and the
                    // unfiltered list stays in use.
                    if (!string.IsNullOrEmpty(item.TipoOperacion))
                        tipoDocumento = tipoDocumento.Where(x => x.Flag1.Contains(item.TipoOperacion)).ToList();
                }
                catch (Exception ex)
                {
                    Dictionary<string, string> properties = new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } };
                    Crashes.TrackError(ex, properties);
                    await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Error en el tipo operacion {ex.Message}"));
                }





                if (listaManifiestosPorFinalizar != null)
                {
                    var listaAux = JsonConvert.DeserializeObject<List<AppListaItem>>(listaManifiestosPorFinalizar);

                    foreach (var lista in listaAux)
                    {
                        // Pending deliveries are tracked only for manifests with more than one
                        // delivery; with a single delivery entregasPendientes stays empty.
                        if (lista.Valor == item.Valor && lista.Entrega.Count > 1)
                        {
                            var listaEntregas = lista.Entrega.ToList();

                            // Remesa numbers already covered by a sent Entrega attachment;
                            // NumeroEntrega is text and is parsed to int here.
                            var listaRemesas = tipoDocumentosEnviados.Where(t => t.TipoDocumento == "Entrega").Select(t => Convert.ToInt32(t.NumeroEntrega)).ToList();

                            if (listaRemesas.Count > 0)
                            {
                                // Example: deliveries 101, 102 and 103 with 101 sent give pending
                                // 102 and 103, and removerEntrega becomes 101. While no Entrega
                                // has been sent, pending stays empty.
                                entregasPendientes = listaEntregas.Where(i => !listaRemesas.Contains(i.NumeroRemesa)).ToList();
                            }


                            if (entregasPendientes.Count > 0)
                            {
                                removerEntrega = listaEntregas.Where(i => listaRemesas.Contains(i.NumeroRemesa)).ToList();


                            }

                            // Stops at the first manifest whose Valor matches.
                            break;
                        }

                    }
                }

                //Si aun tiene entregas pendientes, no deja enviar otro tipo de documento
                //Si ya hay un tipo documento dependiendo el numero manifiesto y es distinto al seleccionado se bloquea el tipodocumento que no tenga que ver
                if (entregasPendientes.Count == 0 && distinctTipoDocumentosEnviados.Count > 0 && distinctTipoDocumentosEnviados[0].NumeroManifiesto.ToString() == item.Valor)
                {
                    // Lists only the types whose name does not match any TipoDocumento already
                    // sent for this manifest.
                    this.pickerTipoDocumento.Items.Clear();
                    foreach (var tipo in tipoDocumento)
                    {
                        bool contain = false;
                        foreach (var td in distinctTipoDocumentosEnviados)
                        {
                            if (tipo.Nombre == td.TipoDocumento)
                            {
                                contain = true;
                                break;
                            }
                        }

                        if (!contain)
                            this.pickerTipoDocumento.Items.Add(tipo.Nombre);

                    }

                }
                else if (entregasPendientes.Count > 0 && distinctTipoDocumentosEnviados[0].TipoDocumento != "Entrega")
                {
                    // Types already sent are hidden, except Entrega when its sent row names a
                    // different remesa than the first pending delivery; that break skips contain =
                    // true, so Entrega stays selectable for the next delivery.
                    this.pickerTipoDocumento.Items.Clear();

                    foreach (var tipo in tipoDocumento)
                    {

                        bool contain = false;
                        foreach (var td in distinctTipoDocumentosEnviados)
                        {
                            if (tipo.Nombre == td.TipoDocumento)
                            {
                                if (td.TipoDocumento == "Entrega" && td.NumeroEntrega != null)
                                {
                                    if (td.NumeroEntrega != entregasPendientes[0].NumeroRemesa.ToString())
                                    {
                                        break;
                                    }
                                }

                                contain = true;
                                break;
                            }
                        }

                        if (!contain)
                            this.pickerTipoDocumento.Items.Add(tipo.Nombre);

                    }
                }
                else
                {
                    // Fallback, for example when nothing has been sent yet, or when deliveries
                    // remain and the first sent type is Entrega: every type is listed.
                    this.pickerTipoDocumento.Items.Clear();

                    foreach (var tipo in tipoDocumento)
                    {
                        this.pickerTipoDocumento.Items.Add(tipo.Nombre);

                    }
                }



            }


            // Rebuilds the delivery list when the document type still reads Entrega after the
            // refresh above.
            if ((pickerManifiestoFinalizado.SelectedIndex != -1) && (pickerTipoDocumento.SelectedItem != null && pickerTipoDocumento.SelectedItem.ToString() == "Entrega"))
            {
                if (pickerEntregaManifiestoFinalizado.SelectedItem != null || pickerEntregaManifiestoFinalizado.ItemsSource != null)
                    pickerEntregaManifiestoFinalizado.ItemsSource.Clear();

                var json = await _secureStorageService.GetAsync("manifiestosPorFinalizarListJson");
                var lista = JsonConvert.DeserializeObject<List<AppListaItem>>(json);

                foreach (var l in lista)
                {
                    if (item.Valor == l.Valor)
                    {
                        foreach (var entrega in l.Entrega)
                        {
                            // Each entry shows the remesa number and client name and carries the
                            // remesa number as Valor.
                            EntregasCollection.Add(new AppListaItem() { Nombre = entrega.NumeroRemesa.ToString() + " - " + entrega.NombreCliente, Valor = entrega.NumeroRemesa.ToString() });

                            pickerEntregaManifiestoFinalizado.ItemsSource = EntregasCollection;
                            pickerEntregaManifiestoFinalizado.ItemDisplayBinding = new Binding("Nombre");
                            pickerEntregaManifiestoFinalizado.IsVisible = true;
                        }
                    }
                }
            }
        }







        private async void ImageButton_ClickedNotificacion(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new InfoPopup("Los Adjuntos deben estar firmados y sellados. Formato permitido .jpg/.jpeg"));
        }
        private async void pickerTipoDocumento_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The sender cast shadows the pickerTipoDocumento field inside this handler.
            var pickerTipoDocumento = (sender as Picker);

            if (pickerTipoDocumento.SelectedItem?.ToString() == "Entrega")
            {
                if (pickerManifiestoFinalizado.SelectedItem != null)
                {
                    // Clears only when a delivery is selected; otherwise new entries are appended
                    // to whatever EntregasCollection already holds.
                    if (pickerEntregaManifiestoFinalizado.SelectedItem != null)
                        pickerEntregaManifiestoFinalizado.ItemsSource.Clear();

                    var item = (pickerManifiestoFinalizado.SelectedItem as AppListaItem);
                    var listaManifiestosPorFinalizar = await _secureStorageService.GetAsync("manifiestosPorFinalizarListJson");
                    // Deserialized afresh on each call, so removing entries below does not change
                    // the stored JSON.
                    var lista = JsonConvert.DeserializeObject<List<AppListaItem>>(listaManifiestosPorFinalizar);

                    foreach (var l in lista)
                    {
                        if (item.Valor == l.Valor)
                        {
                            List<RemesasPorNumeroTransporte> listaEntregas = l.Entrega;

                            // Drops deliveries whose documents were sent, as recorded by the
                            // manifest handler; each RemoveAll matches on NumeroRemesa.
                            foreach (var i in removerEntrega)
                            {
                                listaEntregas.RemoveAll(c => c.NumeroRemesa == i.NumeroRemesa);
                            }

                            foreach (var entrega in listaEntregas)
                            {
                                EntregasCollection.Add(new AppListaItem() { Nombre = entrega.NumeroRemesa.ToString() + " - " + entrega.NombreCliente, Valor = entrega.NumeroRemesa.ToString() });

                                pickerEntregaManifiestoFinalizado.ItemsSource = EntregasCollection;
                                pickerEntregaManifiestoFinalizado.ItemDisplayBinding = new Binding("Nombre");
                                pickerEntregaManifiestoFinalizado.IsVisible = true;

                            }
                        }
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new WarningPopup($"Debe seleccionar un numero manifiesto", false));
                    // The red title marks the manifest picker as the missing choice.
                    pickerManifiestoFinalizado.TitleColor = Color.Red;
                }

            }
            else
            {
                // Any other document type empties the delivery items, if there are any, and hides
                // the delivery picker.
                if (pickerEntregaManifiestoFinalizado.SelectedIndex != -1 || (pickerEntregaManifiestoFinalizado.ItemsSource != null && pickerEntregaManifiestoFinalizado.ItemsSource.Count > 0))
                    pickerEntregaManifiestoFinalizado.ItemsSource.Clear();
                pickerEntregaManifiestoFinalizado.IsVisible = false;
            }

        }

        /// <summary>
        /// Suggests sending delivery documents first when none of the attachments sent for the
        /// selected manifest is an Entrega that has a NumeroEntrega. It expects a document type to
        /// be selected, because that SelectedItem is read with ToString.
        /// </summary>
        public async void MensajeEntrega()
        {

            bool entregaEncontrada = false;

            var item = (pickerManifiestoFinalizado.SelectedItem as AppListaItem);
            var formularioBLL = new FormularioDinamicoService();

            if (item != null && pickerTipoDocumento.SelectedItem.ToString() != "")
            {
                var adjuntos = await formularioBLL.SeleccionarCierreCumplidoAdjuntosGDPorNumeroManifiesto(item.Valor);
                foreach (var d in adjuntos)
                {
                    if (d.TipoDocumento == "Entrega" && d.NumeroEntrega != null)
                    {
                        entregaEncontrada = true;
                        break;
                    }
                }


                if (!entregaEncontrada)
                    await PopupNavigation.Instance.PushAsync(new InfoPopup("Sr conductor, se le sugiere enviar primeramente los documentos de las entregas."));
            }
        }

        private async void ImageButton_Clicked_Scroll(object sender, EventArgs e)
        {
            // Scrolls the page back to the top with animation; the tap handler below does the
            // same.
            await scrollAction.ScrollToAsync(0, 0, true);
        }
        private async void TapGestureRecognizer_Tapped_Scroll(object sender, EventArgs e)
        {
            await scrollAction.ScrollToAsync(0, 0, true);
        }
    }
}
