/*
 * Drives the home screen: it shows the user's card, the workday button with its running clock, a
 * decorative canvas and the count of pending JSON event files. The constructor reads the user and
 * app state from the HomeViewModel already set as BindingContext and builds the user card, so the
 * XAML must supply that view model before GetUser runs. OnAppearing sets the clock from the button
 * text and the view model's InicioJornada, then StartTimer ticks it once per second. The jornada
 * button asks the user service to switch the workday state and, from the outcome, flips the
 * button, clock, background location reporting and JSON upload.
 */
using System;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelnoBex.Services;
using SkiaSharp.Views.Forms;
using MelnoBex.Models.Usuario;
using Acr.UserDialogs;
using MelnoBex.ViewModels;
using Rg.Plugins.Popup.Services;
using MelnoBex.Services.Usuarios;
using MelnoBex.Models.Operaciones;
using MelnoBex.Services.Dinamicos;
using MelnoBex.Views.Popups.NotificacionesApp;
using MelnoBex.Services.Folders;
using MelnoBex.Services.Common;
using MelnoBex.Views.Logistica;
using MelnoBex.Views.Notificaciones;
using Xamarin.Essentials;
using MelnoBex.Models.Dinamicos;
using System.IO;

namespace MelnoBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentPage
    {
        /// <summary>
        /// Folder scanned by ObtenerNumeroEventosPorSincronizar for the .json files counted as
        /// events awaiting sync.
        /// </summary>
        private static readonly string DEFAULTPATH = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        private readonly IHomeDinamicoService _dynamicHomeService;
        private readonly IUsuarioService _usuarioService;
        private readonly IAppDinamicaService _appDinamicaService;
        private readonly IFoldersCreation _foldersCreation;
        /// <summary>
        /// Clock parts shown in lblCronometro, plus a generation number that lets StartTimer retire
        /// old timer callbacks.
        /// </summary>
        private int horas, minutos, segundos, turnoTemporizador;
        private bool isJornadaLaboral = false, isTimerStart = false;
        private Usuario usuario;
        private Binding TiempoJornadaBinding, UsuarioBinding;
        private AppEstado appEstado;

        public HomeView()
        {
            InitializeComponent();
            _dynamicHomeService = DependencyService.Get<IHomeDinamicoService>();
            _usuarioService = DependencyService.Get<IUsuarioService>();
            _appDinamicaService = DependencyService.Get<IAppDinamicaService>();
            _foldersCreation = DependencyService.Get<IFoldersCreation>();
            // Both bindings capture BindingContext as it is at construction;
            // IniciarContadorJornadaLaboral later reads the view model through
            // TiempoJornadaBinding.Source.
            TiempoJornadaBinding = new Binding()
            {
                Path = "InicioJornada",
                Source = BindingContext
            };
            UsuarioBinding = new Binding
            {
                Path = "Usuario",
                Source = BindingContext
            };
            GetUser();
            ObtenerNumeroEventosPorSincronizar();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            IniciarJornadaLaboral();
            await _appDinamicaService.VerificarVersionAppDinamica();
            await _appDinamicaService.ActualizarEstadoAppAsync();
        }

        private void IniciarJornadaLaboral()
        {
            // The button text is the only record of an open workday here, so "Finalizar jornada"
            // on screen means one is in progress.
            if (btnJornada.Text.ToLower() == "finalizar jornada")
            {
                isJornadaLaboral = true;
                IniciarContadorJornadaLaboral();
                lblCronometro.IsVisible = isJornadaLaboral;
                StartTimer();
            }
            else
            {
                isJornadaLaboral = false;
                lblCronometro.IsVisible = isJornadaLaboral;
            }
        }

        private void IniciarContadorJornadaLaboral()
        {
            HomeViewModel _viewModel = TiempoJornadaBinding.Source as HomeViewModel;
            // Hours use TotalHours so a day or more is not lost, e.g. 1 day 2 h 3 min 4 s elapsed
            // gives 26:03:04.
            TimeSpan Tiempo = DateTime.Now - _viewModel.InicioJornada;
            horas = (int)Tiempo.TotalHours;
            minutos = Tiempo.Minutes;
            segundos = Tiempo.Seconds;
        }

        private void GetUser()
        {
            HomeViewModel _viewModel = BindingContext as HomeViewModel;
            this.usuario = _viewModel.Usuario;
            this.appEstado = _viewModel.Estado;
            // Each call adds another Label to slContentHome.
            this.InformacionConductor();
        }

        void canvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKSurface surface = e.Surface;
            SKCanvas canvas = surface.Canvas;

            using SKPaint paint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = Color.FromHex("#1f2639").ToSKColor()
            };

            using SKPaint lineasPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = Color.FromHex("#1f2639").ToSKColor(),
                StrokeWidth = 2
            };

            // Dividing by 1 puts the 100-pixel disc's centre on the bottom-right corner, so only a
            // quarter of it shows; the 112-pixel stroked ring around it uses the same centre.
            canvas.DrawCircle(info.Width / 1, info.Height / 1, 100, paint);
            // The smaller discs scale with the canvas, e.g. on 400×800 this centre is about (315,
            // 748) and the next about (370, 727).
            canvas.DrawCircle(info.Width / 1.27f, info.Height / 1.07f, 35, paint);
            canvas.DrawCircle(info.Width / 1.08f, info.Height / 1.10f, 16, paint);
            canvas.DrawCircle(info.Width / 1, info.Height / 1, 112, lineasPaint);
        }

        private void ImageButton_Clicked_Menu(object sender, EventArgs e)
        {
            App.Master.IsPresented = true;
        }

        public void StartTimer()
        {
            // isTimerStart keeps repeated OnAppearing calls from starting a second ticking timer
            // while one is active.
            if (!isTimerStart)
            {
                if (isJornadaLaboral)
                {
                    // Each new timer captures its own generation; once a later StartTimer bumps
                    // turnoTemporizador, this callback returns false and the platform stops it.
                    int turno = ++turnoTemporizador;
                    Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                    {
                        if (turno != turnoTemporizador)
                            return false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Counters change on the main thread because the label is updated in
                            // the same step, e.g. 00:59:59 carries to 01:00:00.
                            segundos++;
                            if (segundos > 59)
                            {
                                segundos = 0;
                                minutos++;

                                if (minutos > 59)
                                {
                                    minutos = 0;
                                    horas++;
                                }
                            }

                            lblCronometro.Text = string.Format("Tiempo en jornada: {0:00}:{1:00}:{2:00}", horas, minutos, segundos);
                        });
                        // Returning false once the workday is closed ends the repeating timer.
                        return isJornadaLaboral;
                    });
                }
                isTimerStart = true;
            }
        }

        public void InformacionConductor()
        {
            if (usuario.Cargo == "TERCEROS")
            {
                // Users whose Cargo is "TERCEROS" get no workday button.
                btnJornada.IsVisible = false;
            }
            urlImage.Source = usuario.Direccion;
            estado.Text = appEstado.NombreEstadoActual;
            FormattedString formatted = new FormattedString();

            formatted.Spans.Add(
                    new Span()
                    {
                        Text = usuario.NombreUsuario.ToUpper() + "\n",
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        TextColor = Color.FromHex("#234572"),
                        FontFamily = "ProximaNova_Bold"
                    }
                    );

            formatted.Spans.Add(
                    new Span()
                    {
                        Text = usuario.Cargo + "\n",
                        TextColor = Color.Gray,
                        FontFamily = "ProximaNova_Bold"
                    }
                );

            formatted.Spans.Add(
                    new Span()
                    {
                        Text = usuario.CorreoUsuario,
                        FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                        FontFamily = "ProximaNova_Regular"
                    }
                );

            Label label = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = formatted
            };

            slContentHome.Children.Add(label);
        }

        private async void Button_Clicked_Historial(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HistorialEventosView());
        }

        private async void Button_Clicked_Notificacion(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HistorialNotificacionesView());
        }

        private async void btnJornada_Clicked(object sender, EventArgs e)
        {
            // The button's own text fills the question and the confirm label, e.g. "Si, iniciar
            // jornada".
            var confirmado = await DisplayAlert("Advertencia", "Estas seguro de " + btnJornada.Text.ToLower(), "Si, " + btnJornada.Text.ToLower(), "Cancelar");

            if (confirmado)
            {
                UserDialogs.Instance.ShowLoading(message: "Guardando...");
                Button button = (Button)sender;
                // true means a workday is open now, and that flag is passed to
                // ModificarJornadaLaboral to close it; false asks to open one.
                isJornadaLaboral = button.Text == "Finalizar jornada" ? true : false;
                RespuestaProcesoEventoLogistico Resultado = await _usuarioService.ModificarJornadaLaboral(this.isJornadaLaboral);
                if (Resultado.ProcesadoCorrectamente)
                {
                    // Only a successful call flips the state. On failure the flag keeps the state
                    // read from the button, and the branch below redraws that same state.
                    isJornadaLaboral = !isJornadaLaboral;
                    await PopupNavigation.Instance.PushAsync(new SuccessPopup(Resultado.Respuesta));
                }
                else
                    await PopupNavigation.Instance.PushAsync(new WarningPopup(Resultado.Respuesta, false));
                // With the workday open, the button turns to "Finalizar jornada" and the clock
                // starts, counting on from the counters' current values.
                if (isJornadaLaboral)
                {
                    btnJornada.Text = "Finalizar jornada";
                    btnJornada.BackgroundColor = Color.FromHex("#e80080");
                    lblCronometro.IsVisible = isJornadaLaboral;
                    StartTimer();
                    // Background location reporting starts only when a non-empty "manifiesto"
                    // value is kept in secure storage.
                    if (!string.IsNullOrEmpty(await SecureStorage.GetAsync("manifiesto")))
                    {
                        DependencyService.Get<IUbicacionSegundoPlanoService>().IniciarReporteUbicacionAutomatica();
                    }
                }
                else
                {
                    btnJornada.Text = "Iniciar jornada";
                    btnJornada.BackgroundColor = Color.FromHex("#1f2639");
                    lblCronometro.IsVisible = isJornadaLaboral;
                    // Counters go back to zero and isTimerStart is cleared so the next opening
                    // starts a fresh timer. The old callback stops on its next tick because
                    // isJornadaLaboral is false.
                    this.horas = 0;
                    this.minutos = 0;
                    this.segundos = 0;
                    isTimerStart = false;
                    DependencyService.Get<IUbicacionSegundoPlanoService>().DetenerReporteUbicacionAutomatica();
                    // After location reporting stops, the pending JSON request is sent through the
                    // folders service.
                    await _foldersCreation.EnviarPeticionJson();
                }
                // The loading overlay is hidden on both branches, but only after the popup and the
                // awaited calls above finish.
                UserDialogs.Instance.HideLoading();
            }
        }

        public void ObtenerNumeroEventosPorSincronizar()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(DEFAULTPATH);
            // GetFiles with a pattern searches only the top folder, not subfolders. The label
            // shows the count followed by a line break.
            FileInfo[] Files = directoryInfo.GetFiles("*.json");
            lblEventosPorSincronizar.Text = Files.Length.ToString() + "\n";
        }
    }

}
