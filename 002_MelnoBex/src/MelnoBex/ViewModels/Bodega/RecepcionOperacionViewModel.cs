/*
 * Records photo evidence for a warehouse reception. The user enters a delivery number and picks a
 * photo type. Then they take or select photos, and each photo's file path is added to
 * EvidenciasPahtsList. A carousel is shown whenever that list has at least one path. Taking a
 * photo, selecting one and saving all go through ValidarBotones first; it turns missing fields red
 * and stops the action. Saving also requires an internet connection and at least one photo. A
 * separate command looks up the delivery number through the API and opens a document-loading popup
 * with the matching records.
 */
using MelnoBex.Models.Operaciones;
using MelnoBex.Services.Common;
using MelnoBex.Services.Operaciones;
using MelnoBex.Views.Popups;
using MelnoBex.Views.Popups.NotificacionesApp;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using MelnoBex.ViewModels.Base;



namespace MelnoBex.ViewModels.Bodega
{
    public class RecepcionOperacionViewModel : BaseViewModel
    {
        private bool _isVisibleEvidenciasCarrusel;
        private readonly ICamaraService _camaraService;
        private readonly IApiService _apiService;
        private string _entryNumeroEntrega;
        private string _pickerTiposFoto;
        private Color _colorEntryEntrega;
        private Color _colorPickerFoto;
        /// <summary>
        /// Holds a DatePicker control, not a date value.
        /// </summary>
        private DatePicker _fechaInicio;
        private TimeSpan _horaInicio;
        private string _entryDescripcion;

        /// <summary>
        /// Holds plain file paths. The list can hold the same path twice, and removing a path takes
        /// out only its first occurrence.
        /// </summary>
        public ObservableCollection<string> EvidenciasPahtsList { get; set; }
        public bool IsVisibleEvidenciasCarrusel
        {
            get => _isVisibleEvidenciasCarrusel; set
            {
                _isVisibleEvidenciasCarrusel = value;
                OnPropertyChanged(nameof(IsVisibleEvidenciasCarrusel));
            }
        }
        public string EntryNumeroEntrega
        {
            get { return _entryNumeroEntrega; }
            set
            {
                _entryNumeroEntrega = value;
                OnPropertyChanged(nameof(EntryNumeroEntrega));
            }
        }
        public string PickerTiposFoto
        {
            get { return _pickerTiposFoto; }
            set
            {
                _pickerTiposFoto = value;
                OnPropertyChanged(nameof(PickerTiposFoto));
            }
        }
        public Color ColorEntryEntrega
        {
            get { return _colorEntryEntrega; }
            set
            {
                _colorEntryEntrega = value;
                OnPropertyChanged(nameof(ColorEntryEntrega));
            }
        }
        public Color ColorPickerFoto
        {
            get { return _colorPickerFoto; }
            set
            {
                _colorPickerFoto = value;
                OnPropertyChanged(nameof(ColorPickerFoto));
            }
        }
        public DatePicker FechaInicio
        {
            get { return _fechaInicio; }
            set
            {
                _fechaInicio = value;
                OnPropertyChanged(nameof(FechaInicio));
            }
        }
        public TimeSpan HoraInicio
        {
            get { return _horaInicio; }
            set
            {
                _horaInicio = value;
                OnPropertyChanged(nameof(HoraInicio));
            }
        }
        public string EntryDescripcion
        {
            get { return _entryDescripcion; }
            set
            {
                _entryDescripcion = value;
                OnPropertyChanged(nameof(EntryDescripcion));
            }
        }
        public IAsyncCommand TomarFotoCommand { get; private set; }
        public IAsyncCommand SeleccionarEvidenciaCommand { get; private set; }
        /// <summary>
        /// The command's parameter is the file path of the photo to remove.
        /// </summary>
        public ICommand EliminarEvidenciaCommand { get; set; }
        /// <summary>
        /// Bound to ValidarSelect: it validates the form and connectivity and then shows the result
        /// popup.
        /// </summary>
        public IAsyncCommand GuardarAdjuntosBodega { get; private set; }
        public IAsyncCommand FinalizarEventoBodega { get; private set; }
        public IAsyncCommand CosultarDetalleRecepcionEntregaCommand { get; private set; }

        public RecepcionOperacionViewModel()
        {
            _camaraService = DependencyService.Get<ICamaraService>();
            _apiService = DependencyService.Get<IApiService>();

            // Runs Iniciar on the thread pool and blocks until it finishes, so the commands are
            // created only after the camera service has started. A failure in Iniciar comes out of
            // Wait as an AggregateException and aborts construction.
            Task.Run(async () => { await _camaraService.Iniciar(); }).Wait();

            GuardarAdjuntosBodega = new AsyncCommand(ValidarSelect);
            CosultarDetalleRecepcionEntregaCommand = new AsyncCommand(CosultarDetalleRecepcionEntrega);
            TomarFotoCommand = new AsyncCommand(TomarFoto);
            SeleccionarEvidenciaCommand = new AsyncCommand(SeleccionarFoto);
            EliminarEvidenciaCommand = new Command<string>((path) => { EliminarEvidencia(path); });
            EvidenciasPahtsList = new ObservableCollection<string>();
        }

        /// <summary>
        /// If the path is not in the list, nothing changes. The carousel visibility is recalculated
        /// either way, so it hides once the last photo is removed.
        /// </summary>
        private void EliminarEvidencia(string path)
        {
            EvidenciasPahtsList.Remove(path);
            IsVisibleEvidenciasCarrusel = EvidenciasPahtsList.Count > 0;
        }

        /// <summary>
        /// Opens the picker only after the required fields pass. A null media file leaves the list
        /// and the carousel unchanged.
        /// </summary>
        private async Task SeleccionarFoto()
        {
            if (await ValidarBotones())
            {
                var mediaFile = await _camaraService.SeleccionarFotoAsync();
                if (mediaFile != null)
                {
                    EvidenciasPahtsList.Add(mediaFile.Path);
                    IsVisibleEvidenciasCarrusel = EvidenciasPahtsList.Count > 0;
                }
            }
        }

        /// <summary>
        /// Same flow as SeleccionarFoto, but the photo comes from the camera instead of the picker.
        /// </summary>
        private async Task TomarFoto()
        {
            if (await ValidarBotones())
            {
                var mediaFile = await _camaraService.CapturarFotoAsync();
                if (mediaFile != null)
                {
                    EvidenciasPahtsList.Add(mediaFile.Path);
                    IsVisibleEvidenciasCarrusel = EvidenciasPahtsList.Count > 0;
                }
            }

        }

        /// <summary>
        /// Checks for null only, so an empty delivery number such as "" still passes. Colors are
        /// set to red on failure and are not changed on success. Example: with a photo type chosen
        /// and no delivery number, only the entry turns red and false is returned.
        /// </summary>
        public async Task<bool> ValidarBotones()
        {
            if (EntryNumeroEntrega == null && PickerTiposFoto == null)
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar los campos requeridos"));
                ColorEntryEntrega = Color.Red;
                ColorPickerFoto = Color.Red;
                return false;
            }
            else if (EntryNumeroEntrega == null)
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar una entrega"));
                ColorEntryEntrega = Color.Red;
                return false;
            }
            else if (PickerTiposFoto == null)
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un tipo fotografia"));
                ColorPickerFoto = Color.Red;
                return false;
            }
            return true;
        }

        private async Task ValidarSelect()
        {
            if (await ValidarBotones())
            {
                // Connectivity is checked only after the fields pass. Without internet the warning
                // is shown and the page is closed.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // An empty evidence list blocks the save with a warning; one or more paths
                    // leads to the success popup.
                    if (EvidenciasPahtsList.Count == 0)
                    {
                        await PopupNavigation.Instance.PushAsync(new WarningPopup("Debe seleccionar un comprobante"));
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new SuccessPopup());
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new WarningPopup("En este momento no cuenta con una conexión a internet estable, por favor intente más tarde"));
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            }
        }

        private async Task CosultarDetalleRecepcionEntrega()
        {
            // Unlike ValidarBotones, this check rejects both null and empty numbers.
            if (!string.IsNullOrEmpty(EntryNumeroEntrega))
            {
                // The number is URL-escaped before it is appended to the query, so "A 1" is sent
                // as "A%201".
                var data = await _apiService.GetAsync<List<RemesasPorNumeroEntrega>>("Evento/SeleccionarRemesaPorNumeroEntrega?numeroEntrega=" + Uri.EscapeDataString(EntryNumeroEntrega));
                if (data.Count > 0)
                {
                    // The popup receives the whole list returned for the delivery number.
                    await PopupNavigation.Instance.PushAsync(new CargueDocumentoPopup(data));
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new WarningPopup("El número de entrega no existe"));
                }
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("El número de entrega no es valido"));
                ColorEntryEntrega = Color.Red;
            }
        }
    }
}
