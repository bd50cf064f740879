/*
 * Builds a data-entry page at run time from the AppFormularioDinamico exposed by its
 * FormularioDinamicoViewModel. Each field definition of a known type becomes an input control, and
 * each button definition becomes a tappable card bound to a view-model command. The inputs write
 * into one list of DatoDinamico key/value pairs, found by each control's ClassId. That list is
 * seeded with the current and next event ids and is handed to the http buttons as the data of
 * their PeticionDinamica. The first OnAppearing builds the form through GetForm and
 * ArmarFormulario, and later appearances skip the rebuild. A connectivity badge, chosen by the
 * registraOffline flag, fades in and out and explains on tap whether the event works offline.
 */
using Acr.UserDialogs;
using MelnoBex.Models.Comercial;
using MelnoBex.Models.Dinamicos;
using MelnoBex.Resources.Fonts;
using MelnoBex.Services.Common;
using MelnoBex.ViewModels.Dinamicos;
using MelnoBex.Views.Popups.NotificacionesApp;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Dinamicos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormularioDinamicoView : ContentPage
    {
        /// <summary>
        /// Key/value pairs the form submits. Indexes 0 and 1 hold the ids seeded in the
        /// constructor, and ArmarFormulario then appends one entry per field in CamposFormulario
        /// list order. The change handlers find an entry by linear scan on Key and stop at the
        /// first match, so field names are expected to be unique.
        /// </summary>
        private List<DatoDinamico> dynamicDatas;
        private AppFormularioDinamico formularioDinamico;
        /// <summary>
        /// Used only to carry the page's view model as its Source; GetForm reads the view model
        /// back from it rather than from BindingContext.
        /// </summary>
        private Binding formularioBinding;
        private MaterialDesignIcons materialDesignIcons;
        /// <summary>
        /// Set on the first OnDisappearing and never cleared. OnAppearing checks it, so the form is
        /// built only once per page instance even when popups, the camera or the gallery hide and
        /// reshow the page.
        /// </summary>
        private bool FormularioMinimizado;
        /// <summary>
        /// Public fields of MaterialDesignIcons, read once by IniciarIconos; ObtenerCodigoIcono
        /// needs this array filled before any button is built.
        /// </summary>
        private FieldInfo[] iconos;

        /// <summary>
        /// Resolved through DependencyService in the constructor; Editor_Unfocused reads the
        /// expected trailer plate from it.
        /// </summary>
        private readonly ISecureStorageService _secureStorageService;
        /// <summary>
        /// idMenu both selects the menu in the view model and is stored as "IdProximoEvento".
        /// idEstadoTransicionActual is stored as "IdEventoActual". registraOffline picks the badge
        /// state: "1" means offline and "0" means online. Any other value leaves the badge as
        /// defined in XAML, with no animation.
        /// </summary>
        public FormularioDinamicoView(int idMenu, int idEstadoTransicionActual, string registraOffline)
        {
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
            InitializeComponent();

            // The view model is created before formularioBinding so that the binding's Source
            // points at it.
            BindingContext = new FormularioDinamicoViewModel(idMenu);
            formularioDinamico = new AppFormularioDinamico();
            dynamicDatas = new List<DatoDinamico>();
            materialDesignIcons = new MaterialDesignIcons();

            // The path "AppFormularioDinamico" is never applied to a target. Only the Source is
            // used, so the form data is read once in GetForm rather than tracked.
            formularioBinding = new Binding("AppFormularioDinamico")
            {
                Source = BindingContext
            };

            // These two seeded entries occupy indexes 0 and 1 of dynamicDatas. They have no
            // Requerido flag and are sent with every http button's request data.
            dynamicDatas.Add(new DatoDinamico
            {
                Key = "IdEventoActual",
                Value = idEstadoTransicionActual.ToString()
            });
            dynamicDatas.Add(new DatoDinamico
            {
                Key = "IdProximoEvento",
                Value = idMenu.ToString()
            });

            //Logica para mostrar si acciones y/o formulario se registraran en estado offline.
            IniciarIconos();
            // ClassId stores the chosen state so ImageButton_ClickedNotificacionOffline can choose
            // its message later. Opacity starts at 0 so LoopAnimacionIconoOffline fades the badge
            // in from invisible.
            if (registraOffline == "1")
            {
                btnNotificacionOffline.ClassId = "offline";
                btnNotificacionOffline.IsVisible = true;
                btnNotificacionOffline.Opacity = 0;

                isconexion.Glyph = "\U000F0164";
                isconexion.Color = Color.FromHex("9e9e9e");

                // Not awaited, because it is an async void started from the constructor. The
                // fading runs on its own while the page finishes loading.
                LoopAnimacionIconoOffline();
            }
            else if (registraOffline == "0")
            {
                btnNotificacionOffline.ClassId = "online";
                btnNotificacionOffline.IsVisible = true;
                btnNotificacionOffline.Opacity = 0;

                isconexion.Glyph = "\U000F0160";
                isconexion.Color = Color.FromHex("34a853");

                LoopAnimacionIconoOffline();
            }
        }

        /// <summary>
        /// The form is built only when FormularioMinimizado is still false. ArmarFormulario appends
        /// to dynamicDatas without clearing it, so a second build would add duplicate keys. The
        /// handlers would then keep updating the first, stale entries.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!FormularioMinimizado)
            {
                GetForm();
            }
        }

        /// <summary>
        /// Marks the form as already built so that returning to the page keeps the controls and the
        /// values the user entered.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            FormularioMinimizado = true;
        }

        /// <summary>
        /// Reflection runs once here, so ObtenerCodigoIcono can scan a cached array instead of
        /// calling GetFields for every button.
        /// </summary>
        private void IniciarIconos()
        {
            iconos = typeof(MaterialDesignIcons).GetFields();
        }

        /// <summary>
        /// Compares the requested name with each public field name of MaterialDesignIcons and
        /// returns the value of the matching field as a string. The loop does not stop at a match.
        /// If the name matches no field, including a null name, the fallback glyph is returned.
        /// </summary>
        private string ObtenerCodigoIcono(string nombreIcono)
        {
            // Fallback glyph returned when no field name matches.
            string codeicon = "\U000F0020"; //icono de ejemplo
            foreach (var icon in iconos)
            {
                if (nombreIcono == icon.Name)
                {
                    codeicon = icon.GetValue(materialDesignIcons).ToString();
                }
            }
            return codeicon;
        }

        /// <summary>
        /// Shows a loading dialog while the form is assembled and hides it afterwards. If the view
        /// model has no AppFormularioDinamico, nothing is built and the page keeps only its XAML
        /// content.
        /// </summary>
        private void GetForm()
        {
            //Tomamos los datos del menu que se envia por BindingService
            UserDialogs.Instance.ShowLoading("Consultando");
            // The as-cast yields the view model created in the constructor, because
            // formularioBinding.Source was set to that same BindingContext.
            FormularioDinamicoViewModel formularioDinamicoViewModel = formularioBinding.Source as FormularioDinamicoViewModel;
            formularioDinamico = formularioDinamicoViewModel.AppFormularioDinamico;

            //Comienza a armar el formulario, añadiendo los Campos y Botones que lo conforman
            if (formularioDinamico != null)
            {
                ArmarFormulario();
            }
            //Finalmente Ocultamos Dialog de Carga
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Metodo para armar el Layout del formulario (Agregar Campos y Botones que conforman el formulario dinamico)
        /// </summary>
        private void ArmarFormulario()
        {
            //Titulo del Menu.
            lblTituloFormulario.Text = formularioDinamico.Titulo;

            //Vacia el contenido formulario dinamico
            slContent.Children.Clear();

            //Recorre los campos del formulario dinamico si existen y los anexa
            FlexLayout containerCampos = new FlexLayout
            {
                Direction = FlexDirection.Column,
                Margin = new Thickness(0, 0, 0, 10)
            };

            // orden is reused for fields and then for buttons and is reset from each definition's
            // Orden. count is reset inside the delivery case before each use.
            int orden = 0;
            int count = 0;
            // Controls are appended in list order, but FlexLayout.SetOrder with the definition's
            // Orden decides where they appear on screen. Each control's ClassId is set to the
            // field's Nombre, which is the key the change handlers later look up in dynamicDatas.
            foreach (var campoFormulario in formularioDinamico.CamposFormulario)
            {
                orden = campoFormulario.Orden;
                switch (campoFormulario.TipoDato)
                {
                    case "number":
                        // Numeric field. It uses the Label as placeholder and offers the numeric
                        // keyboard.
                        Entry entryField = new Entry
                        {
                            Placeholder = campoFormulario.Label,
                            Keyboard = Keyboard.Numeric,
                            ClassId = campoFormulario.Nombre,
                            PlaceholderColor = Color.Gray
                        };

                        FlexLayout.SetOrder(entryField, orden);
                        entryField.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#f8f9f9"), Color.Black);
                        entryField.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.Gray);

                        // Number and text entries share Entry_TextChanged. The seeded Value below
                        // is Convert.ToInt32 of the entry's initial Text. After the first
                        // keystroke the handler overwrites it with the raw string, so the stored
                        // type changes from int to string.
                        entryField.TextChanged += Entry_TextChanged;

                        //Inicializamos para no pasar nulo
                        dynamicDatas.Add(new DatoDinamico
                        {
                            Key = campoFormulario.Nombre,
                            Value = Convert.ToInt32(entryField.Text),
                            Requerido = campoFormulario.Requerido
                        });

                        //Añadimos el campo al Flex
                        containerCampos.Children.Add(entryField);

                        break;


                    // Free-text single-line field. Its seed value is the entry's initial Text, and
                    // Entry_TextChanged keeps it current.
                    case "text":
                        Entry entry = new Entry();
                        FlexLayout.SetOrder(entry, orden);
                        entry.Placeholder = campoFormulario.Label;
                        entry.PlaceholderColor = Color.Gray;
                        ///al poner sets con app theme se eliminan los colores por defecto de manera que nos obliga a colocar uno solo para ios y otro aparte para android o uwp
                        entry.SetAppThemeColor(Entry.BackgroundColorProperty, Color.FromHex("#f8f9f9"), Color.Black);
                        entry.SetAppThemeColor(Entry.TextColorProperty, Color.Black, Color.Gray);
                        entry.Keyboard = Keyboard.Text;
                        entry.TextChanged += Entry_TextChanged;
                        entry.ClassId = campoFormulario.Nombre;

                        //Inicializamos para no pasar nulo
                        dynamicDatas.Add(new DatoDinamico
                        {
                            Key = campoFormulario.Nombre,
                            Value = entry.Text,
                            Requerido = campoFormulario.Requerido
                        });

                        //Añadimos el campo al Flex
                        containerCampos.Children.Add(entry);
                        break;

                    // Checkbox with its label beside it in a horizontal StackLayout. The order is
                    // set on the wrapper, because the wrapper is the FlexLayout child. The value
                    // is stored as a bool, starting from IsChecked.
                    case "checkbox":
                        StackLayout previewCheckBox = new StackLayout();
                        FlexLayout.SetOrder(previewCheckBox, orden);

                        previewCheckBox.Orientation = StackOrientation.Horizontal;

                        var checkBox = new CheckBox();
                        checkBox.CheckedChanged += Checkbox_CheckChanged;
                        checkBox.ClassId = campoFormulario.Nombre;
                        checkBox.Color = Color.Gray;

                        dynamicDatas.Add(new DatoDinamico
                        {
                            Key = campoFormulario.Nombre,
                            Value = checkBox.IsChecked,
                            Requerido = campoFormulario.Requerido
                        });

                        previewCheckBox.Children.Add(checkBox);
                        previewCheckBox.Children.Add(
                            new Label
                            {
                                Text = campoFormulario.Label,
                                TextColor = Color.FromHex("234572"),
                            });

                        //Añadimos el campo al Flex
                        containerCampos.Children.Add(previewCheckBox);
                        break;

                    // The label sits above the picker in a zero-spacing StackLayout, and the
                    // wrapper carries the flex order.
                    case "date":
                        StackLayout previewDtPicker = new StackLayout
                        {
                            Spacing = 0
                        };
                        FlexLayout.SetOrder(previewDtPicker, orden);

                        previewDtPicker.Children.Add(
                            new Label
                            {
                                Text = campoFormulario.Label,
                                TextColor = Color.FromHex("234572"),
                            });

                        var dtPicker = new DatePicker();
                        dtPicker.DateSelected += DatePicker_DateSelected;
                        dtPicker.ClassId = campoFormulario.Nombre;
                        dtPicker.SetAppThemeColor(DatePicker.BackgroundColorProperty, Color.FromHex("#f8f9f9"), Color.Black);
                        dtPicker.SetAppThemeColor(Editor.TextColorProperty, Color.Black, Color.Gray);

                        // Dates are stored as strings in the round-trip "O" format, both here and
                        // in DatePicker_DateSelected, so the seed and later selections have the
                        // same shape.
                        dynamicDatas.Add(new DatoDinamico
                        {
                            Key = campoFormulario.Nombre,
                            Value = dtPicker.Date.ToString("O"),
                            Requerido = campoFormulario.Requerido
                        });
                        previewDtPicker.Children.Add(dtPicker);

                        //Añadimos el campo al Flex
                        containerCampos.Children.Add(previewDtPicker);
                        break;

                    // Picker filled with the Nombre of each list item. The seed value is
                    // SelectedItem, so nothing is stored until the user picks an item. After that,
                    // Picker_SelectedIndexChanged stores only the text before the first '-'.
                    case "select":
                        Picker picker = new Picker();
                        FlexLayout.SetOrder(picker, orden);

                        // Lista and its items must be present for select fields; each item
                        // contributes only its Nombre text to the picker.
                        foreach (var item in campoFormulario.Lista.items)
                        {
                            picker.Items.Add(item.Nombre);
                        }

                        picker.SelectedIndexChanged += Picker_SelectedIndexChanged;
                        picker.Title = campoFormulario.Label;
                        picker.TitleColor = Color.Gray;
                        picker.SetAppThemeColor(Picker.BackgroundColorProperty, Color.FromHex("#f8f9f9"), Color.Black);
                        picker.SetAppThemeColor(Picker.TextColorProperty, Color.Black, Color.Gray);
                        picker.ClassId = campoFormulario.Nombre;

                        dynamicDatas.Add(new DatoDinamico
                        {
                            Key = campoFormulario.Nombre,
                            Value = picker.SelectedItem,
                            Requerido = campoFormulario.Requerido
                        });

                        //Añadimos el campo al Flex
                        containerCampos.Children.Add(picker);
                        break;

                    // Time field with its label above it. Both the control and the stored value
                    // start at the current hour and minute with seconds set to zero. For example,
                    // at 14:37:52 both hold 14:37:00.
                    case "timePicker":
                        StackLayout previewTimePicker = new StackLayout
                        {
                            Spacing = 0
                        };
                        FlexLayout.SetOrder(previewTimePicker, orden);

                        previewTimePicker.Children.Add(
                            new Label
                            {
                                Text = campoFormulario.Label,
                                TextColor = Color.FromHex("234572")
                            });

                        var timePicker = new TimePicker();
                        timePicker.Time = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 00);
                        timePicker.SetAppThemeColor(Picker.BackgroundColorProperty, Color.FromHex("#f8f9f9"), Color.Black);
                        timePicker.SetAppThemeColor(Editor.TextColorProperty, Color.Black, Color.Gray);
                        timePicker.ClassId = campoFormulario.Nombre;

                        dynamicDatas.Add(new DatoDinamico
                        {
                            Key = campoFormulario.Nombre,
                            Value = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 00),
                            Requerido = campoFormulario.Requerido
                        });

                        previewTimePicker.Children.Add(timePicker);
                        // The stored value is refreshed only when the picker loses focus, through
                        // TimePicker_Unfocused, not on each change of Time.
                        timePicker.Unfocused += TimePicker_Unfocused;

                        //Añadimos el campo al Flex
                        containerCampos.Children.Add(previewTimePicker);
                        break;

                    // Multi-line text field. Editor_TextChanged keeps its value current on every
                    // edit, and Editor_Unfocused runs the trailer-plate check when the editor
                    // loses focus.
                    case "editor":
                        Editor editor = new Editor();
                        FlexLayout.SetOrder(editor, orden);
                        editor.TextChanged += Editor_TextChanged;
                        editor.Placeholder = campoFormulario.Label;
                        editor.PlaceholderColor = Color.Gray;
                        editor.SetAppThemeColor(Editor.BackgroundColorProperty, Color.FromHex("#f8f9f9"), Color.Black);
                        editor.SetAppThemeColor(Editor.TextColorProperty, Color.Black, Color.Gray);
                        editor.ClassId = campoFormulario.Nombre;
                        // Wired for every editor, but Editor_Unfocused acts only on the one whose
                        // ClassId is "Trailer" in events of type "2".
                        editor.Unfocused += Editor_Unfocused;

                        dynamicDatas.Add(new DatoDinamico
                        {
                            Key = campoFormulario.Nombre,
                            Value = editor.Text,
                            Requerido = campoFormulario.Requerido
                        });

                        //Añadimos el campo al Flex
                        containerCampos.Children.Add(editor);
                        break;
                    // Built the same way as "select": item names fill the picker, and the same
                    // handler stores the text before the first '-'.
                    case "dynamic_select":
                        Picker picker_select = new Picker();
                        FlexLayout.SetOrder(picker_select, orden);
                        foreach (var item in campoFormulario.Lista.items)
                        {
                            picker_select.Items.Add(item.Nombre);
                        }
                        picker_select.SelectedIndexChanged += Picker_SelectedIndexChanged;
                        picker_select.Title = campoFormulario.Label;
                        picker_select.TitleColor = Color.Gray;
                        picker_select.SetAppThemeColor(Picker.BackgroundColorProperty, Color.FromHex("#f8f9f9"), Color.Black);
                        picker_select.SetAppThemeColor(Picker.TextColorProperty, Color.Black, Color.Gray);
                        picker_select.ClassId = campoFormulario.Nombre;

                        dynamicDatas.Add(new DatoDinamico
                        {
                            Key = campoFormulario.Nombre,
                            Value = picker_select.SelectedItem,
                            Requerido = campoFormulario.Requerido
                        });

                        //Añadimos el campo al Flex
                        containerCampos.Children.Add(picker_select);
                        break;

                    // Multi-select list of deliveries. It shows a header with the label and a
                    // round badge holding the item count. Below are a selectable CollectionView,
                    // an arrow when more than one item exists, and a separator.
                    case "dynamic_select_entrega":
                        StackLayout previewDynamicEntrega = new StackLayout
                        {
                            Spacing = 0
                        };
                        FlexLayout.SetOrder(previewDynamicEntrega, orden);

                        //Logica para el conteo de los seleccionables que llegan desde el pedidos
                        count = 0;
                        // Counts Lista.items one by one. The badge and the arrow depend on this
                        // count, while the CollectionView itself shows EntregasCollection from the
                        // view model.
                        foreach (var entrega in campoFormulario.Lista.items)
                        {
                            count++;
                        }

                        StackLayout countSelectpreview = new()
                        {
                            Orientation = StackOrientation.Horizontal,
                        };
                        countSelectpreview.Children.Add(
                            new Label
                            {
                                Text = campoFormulario.Label,
                                TextColor = Color.FromHex("234572")
                            });

                        countSelectpreview.Children.Add(
                            new Frame
                            {
                                HasShadow = true,
                                Padding = 2,
                                Margin = 2,
                                CornerRadius = 50,
                                HeightRequest = 16,
                                WidthRequest = 16,
                                BackgroundColor = Color.FromHex("234572"),
                                Content = new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center,
                                    Children =
                                    {
                                        new Label
                                        {
                                            // Captured when the form is built; the badge does not
                                            // update if the list changes afterwards.
                                            Text = count.ToString(),
                                            TextColor = Color.White,
                                            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                                        }
                                    }
                                }
                            });

                        //Logica de seleccion multiple a travpes de un collectionview con datos obtenidos desde mobile en campos dinamicos
                        Label downArrow = new Label
                        {
                            Text = "\U000F0140",
                            FontFamily = "MaterialDesignIcons",
                            TextColor = Color.FromHex("234572"),
                            HorizontalOptions = LayoutOptions.CenterAndExpand
                        };

                        BoxView separatorEntregas = new BoxView
                        {
                            HeightRequest = 1,
                            Color = Color.DarkGray
                        };

                        // ClassId links this view to its dynamicDatas entry.
                        // SelectionMode.Multiple lets CVRemesas_SelectionChanged receive several
                        // Entrega items at once.
                        CollectionView CVRemesas = new CollectionView
                        {
                            SelectionMode = SelectionMode.Multiple,
                            HeightRequest = 80,
                            EmptyView = "Not Items",
                            ClassId = campoFormulario.Nombre,
                            BackgroundColor = Color.FromHex("#f8f9f9")
                        };

                        // The path is given without a Source, so it resolves against the
                        // BindingContext the view inherits once it is added to the page, which is
                        // the page's view model.
                        CVRemesas.SetBinding(ItemsView.ItemsSourceProperty, "EntregasCollection");
                        CVRemesas.SelectionChanged += CVRemesas_SelectionChanged;
                        // Each row puts an image in column 0 and the item's NombreCliente in
                        // column 1. Items of EntregasCollection therefore need a NombreCliente
                        // property, and CVRemesas_SelectionChanged casts them to Entrega.
                        CVRemesas.ItemTemplate = new DataTemplate(() =>
                        {
                            Grid grid = new Grid
                            {
                                Padding = 10
                            };
                            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                            Label nombreCliente = new Label()
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                FontFamily = "ProximaNova_Bold",
                                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label))
                            };
                            nombreCliente.SetAppThemeColor(Label.TextColorProperty, Color.Default, Color.FromHex("#202020"));
                            nombreCliente.SetBinding(Label.TextProperty, "NombreCliente");

                            Image image = new Image
                            {
                                Source = "cheque.png",
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                WidthRequest = 24,
                                HeightRequest = 24
                            };

                            grid.Children.Add(nombreCliente, 1, 0);
                            grid.Children.Add(image, 0, 0);

                            return grid;
                        });

                        previewDynamicEntrega.Children.Add(countSelectpreview);
                        previewDynamicEntrega.Children.Add(CVRemesas);
                        // The down arrow is added only when the delivery list has two or more
                        // items. With 0 or 1 item it is omitted.
                        if (count > 1)
                            previewDynamicEntrega.Children.Add(downArrow);
                        previewDynamicEntrega.Children.Add(separatorEntregas);

                        // The seed value is the view's SelectedItems collection itself.
                        // CVRemesas_SelectionChanged replaces it with delivery numbers or null
                        // once the selection changes.
                        dynamicDatas.Add(new DatoDinamico
                        {
                            Key = campoFormulario.Nombre,
                            Value = CVRemesas.SelectedItems,
                            Requerido = campoFormulario.Requerido
                        });

                        //Añadimos el campo al Flex
                        containerCampos.Children.Add(previewDynamicEntrega);
                        break;
                    // A field with an unrecognised TipoDato gets no control and no dynamicDatas
                    // entry.
                    default:
                        break;
                }
            }

            //Añadimos el flex de Campos dinamicos al ContentLayout
            slContent.Children.Add(containerCampos);

            //Bindeamos collectionview de Imagenes adjuntas desde galeria 
            Binding bindingImagenes = new Binding("ImagenesPahtsList")
            {
                Source = BindingContext
            };

            // Both bindings set Source to the view model explicitly. The carousel shows
            // ImagenesPahtsList and is visible only while IsVisibleAdjuntosCarrusel is true.
            Binding bindingAdjuntos = new Binding("IsVisibleAdjuntosCarrusel")
            {
                Source = BindingContext
            };

            // Horizontal, fixed-height carousel placed between the fields and the buttons,
            // following the order of the Children.Add calls on slContent.
            CollectionView collectionViewAdjuntos = new CollectionView
            {
                ItemsLayout = LinearItemsLayout.Horizontal,
                HeightRequest = 200
            };

            //Añadimos el carrusel si existen imagenes en vfoto o galeria
            collectionViewAdjuntos.SetBinding(ItemsView.ItemsSourceProperty, bindingImagenes);
            collectionViewAdjuntos.SetBinding(VisualElement.IsVisibleProperty, bindingAdjuntos);

            collectionViewAdjuntos.ItemTemplate = new DataTemplate(() =>
            {
                StackLayout sl = new StackLayout
                {
                    Margin = new Thickness(10, 0),
                    WidthRequest = 200,
                };

                var image = new Image
                {
                    Margin = new Thickness(10, 0),
                    Aspect = Aspect.AspectFit
                };
                // The path "." binds the Image to the list item itself, so each item must be
                // something Image.Source can convert, such as a file path.
                image.SetBinding(Image.SourceProperty, ".");

                var EliminarAdjunto = new Button
                {
                    Text = " 🗑 Eliminar",
                    Margin = new Thickness(10, 5)
                };

                // Inside the template the BindingContext is the attachment item, so the command
                // must name the page's view model as Source to be found.
                EliminarAdjunto.SetBinding(Button.CommandProperty, new Binding("EliminarAdjuntoCommand")
                {
                    Source = BindingContext
                });
                // Passes the attachment item itself to EliminarAdjuntoCommand, so the view model
                // knows which entry to remove.
                EliminarAdjunto.SetBinding(Button.CommandParameterProperty, ".");

                sl.Children.Add(EliminarAdjunto);
                sl.Children.Add(image);

                return sl;
            });

            slContent.Children.Add(collectionViewAdjuntos);

            //Flex de Los botones/acciones del formulario
            FlexLayout containerButtons = new FlexLayout
            {
                Direction = FlexDirection.Column,
                Margin = new Thickness(0, 5, 0, 0)
            };

            //Añadir el número o la posición del campo como Order del Frame
            foreach (var botonFormulario in formularioDinamico.BotonesFormulario)
            {
                // Button cards get their flex order from the definition's Orden. Only the action
                // types "http", "cancelar", "tomarFoto" and "seleccionarFoto" produce a card; any
                // other TipoAccion is skipped.
                orden = botonFormulario.Orden;
                //Formamos los botones de la consulta con la url que nos llega en el endpoint
                if (botonFormulario.TipoAccion == "http")
                {
                    // HTTP action. The card shows the name in bold and the description under it.
                    // Tapping either the icon or the card runs EnviarPeticionCommand with the
                    // endpoint path, the verb and dynamicDatas.
                    var boldTitle = new Span
                    {
                        Text = botonFormulario.Nombre + "\n",
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        TextColor = Color.FromHex("234572"),
                        FontFamily = "ProximaNova_Bold"
                    };

                    var description = new Span
                    {
                        Text = botonFormulario.Descripcion,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        TextColor = Color.Gray,
                        FontFamily = "ProximaNova_Regular"
                    };

                    var textoBoton = new FormattedString();
                    textoBoton.Spans.Add(boldTitle);
                    textoBoton.Spans.Add(description);

                    //Colocamos las propiedades del botón
                    var imagenBoton = new ImageButton
                    {
                        Source = new FontImageSource
                        {
                            Glyph = ObtenerCodigoIcono(botonFormulario.Icono),
                            FontFamily = "MaterialDesignIcons",
                            Size = 45,
                            Color = Color.FromHex("234572")
                        },
                        Margin = new Thickness(8, 8, 5, 8),
                        CornerRadius = 10
                    };

                    // Source is set to BindingContext explicitly because these controls are built
                    // in code and are added to the page only at the end of ArmarFormulario.
                    imagenBoton.SetBinding(ImageButton.CommandProperty, new Binding("EnviarPeticionCommand")
                    {
                        Source = BindingContext
                    });
                    // A separate PeticionDinamica is built for the icon and for the card tap. Both
                    // take their Path and HttpAction from the button definition, and both have
                    // their Data set to the dynamicDatas field itself.
                    imagenBoton.CommandParameter = new PeticionDinamica()
                    {
                        Path = botonFormulario.WsUrl,
                        HttpAction = botonFormulario.WsVerbo,
                        Data = dynamicDatas
                    };
                    imagenBoton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#f5f2f4"), Color.FromHex("#121212"));

                    var frameBoton = new Frame
                    {
                        HasShadow = true,
                        Padding = 0,
                        CornerRadius = 10,
                        Margin = new Thickness(0, 0, 0, 8),
                        Content = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                imagenBoton,
                                new Label
                                {
                                    FormattedText = textoBoton,
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center,
                                },
                                new Label
                                {
                                    Text = "\U000F0142",
                                    TextColor = Color.FromHex("#ededed"),
                                    FontSize = 45,
                                    FontFamily = "MaterialDesignIcons",
                                    HorizontalOptions = LayoutOptions.EndAndExpand,
                                    VerticalOptions = LayoutOptions.Center
                                }
                            }
                        }
                    };

                    FlexLayout.SetOrder(frameBoton, orden);

                    // Makes the whole card tappable, not only the icon, with the same command and
                    // the same kind of parameter as the ImageButton.
                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("EnviarPeticionCommand")
                    {
                        Source = BindingContext
                    });

                    tap.CommandParameter = new PeticionDinamica()
                    {
                        Path = botonFormulario.WsUrl,
                        HttpAction = botonFormulario.WsVerbo,
                        Data = dynamicDatas
                    };

                    frameBoton.GestureRecognizers.Add(tap);

                    //Añadimos el campo al Flex
                    containerButtons.Children.Add(frameBoton);
                }
                else if (botonFormulario.TipoAccion == "cancelar")
                {
                    // Cancel action. It has no view-model command; both the icon and the card only
                    // push a ConfirmacionPopup.
                    var boldTitle = new Span
                    {
                        Text = botonFormulario.Nombre + "\n",
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        TextColor = Color.FromHex("234572"),
                        FontFamily = "ProximaNova_Bold"
                    };

                    var description = new Span
                    {
                        Text = botonFormulario.Descripcion,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        TextColor = Color.Gray,
                        FontFamily = "ProximaNova_Regular"
                    };

                    var textoBoton = new FormattedString();
                    textoBoton.Spans.Add(boldTitle);
                    textoBoton.Spans.Add(description);

                    //Colocamos las propiedades del botón
                    var imagenBoton = new ImageButton
                    {
                        Source = new FontImageSource
                        {
                            Glyph = ObtenerCodigoIcono(botonFormulario.Icono),
                            FontFamily = "MaterialDesignIcons",
                            Size = 45,
                            Color = Color.FromHex("234572")
                        },
                        Margin = new Thickness(8, 8, 5, 8),
                        CornerRadius = 10
                    };

                    imagenBoton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#f5f2f4"), Color.FromHex("#121212"));
                    // The icon uses the Clicked event, while the card uses its own inline Command
                    // below; both routes open a confirmation popup.
                    imagenBoton.Clicked += CancelarButton_Clicked;
                    var frameBoton = new Frame
                    {
                        HasShadow = true,
                        Padding = 0,
                        CornerRadius = 10,
                        Margin = new Thickness(0, 0, 0, 8),
                        Content = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                imagenBoton,
                                new Label
                                {
                                    FormattedText = textoBoton,
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center,
                                },
                                new Label
                                {
                                    Text = "\U000F0142",
                                    TextColor = Color.FromHex("#ededed"),
                                    FontSize = 45,
                                    FontFamily = "MaterialDesignIcons",
                                    HorizontalOptions = LayoutOptions.EndAndExpand,
                                    VerticalOptions = LayoutOptions.Center
                                }
                            }
                        }
                    };

                    FlexLayout.SetOrder(frameBoton, orden);

                    // The lambda is async so it can await PushAsync of the popup; nothing else
                    // happens after the popup is pushed.
                    frameBoton.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () =>
                        {
                            await PopupNavigation.Instance.PushAsync(new ConfirmacionPopup("¿Estas seguro que quieres cancelar la accion?", "Aceptar", "Cancelar"));
                        })
                    });

                    //Añadimos el campo al Flex
                    containerButtons.Children.Add(frameBoton);
                }
                else if (botonFormulario.TipoAccion == "tomarFoto")
                {
                    // Photo-capture action. Both the icon and the card are bound to
                    // TomarFotoCommand with no parameter.
                    var boldTitle = new Span
                    {
                        Text = botonFormulario.Nombre + "\n",
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        TextColor = Color.FromHex("234572"),
                        FontFamily = "ProximaNova_Bold"
                    };

                    var description = new Span
                    {
                        Text = botonFormulario.Descripcion,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        TextColor = Color.Gray,
                        FontFamily = "ProximaNova_Regular"
                    };

                    var textoBoton = new FormattedString();
                    textoBoton.Spans.Add(boldTitle);
                    textoBoton.Spans.Add(description);

                    //Colocamos las propiedades del botón
                    var imagenBoton = new ImageButton
                    {
                        Source = new FontImageSource
                        {
                            Glyph = ObtenerCodigoIcono(botonFormulario.Icono),
                            FontFamily = "MaterialDesignIcons",
                            Size = 45,
                            Color = Color.FromHex("234572")
                        },
                        Margin = new Thickness(8, 8, 5, 8),
                        CornerRadius = 10
                    };
                    imagenBoton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#f5f2f4"), Color.FromHex("#121212"));
                    // Without an explicit Source, the binding would not find the command before
                    // the card is attached to the page.
                    imagenBoton.SetBinding(ImageButton.CommandProperty, new Binding("TomarFotoCommand")
                    {
                        Source = BindingContext
                    });

                    var frameBoton = new Frame
                    {
                        HasShadow = true,
                        Padding = 0,
                        CornerRadius = 10,
                        Margin = new Thickness(0, 0, 0, 8),
                        Content = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                imagenBoton,
                                new Label
                                {
                                    FormattedText = textoBoton,
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center,
                                },
                                new Label
                                {
                                    Text = "\U000F0142",
                                    TextColor = Color.FromHex("#ededed"),
                                    FontSize = 45,
                                    FontFamily = "MaterialDesignIcons",
                                    HorizontalOptions = LayoutOptions.EndAndExpand,
                                    VerticalOptions = LayoutOptions.Center
                                }
                            }
                        }
                    };

                    FlexLayout.SetOrder(frameBoton, orden);

                    TapGestureRecognizer tap = new TapGestureRecognizer();

                    tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TomarFotoCommand")
                    {
                        Source = BindingContext
                    });

                    frameBoton.GestureRecognizers.Add(tap);

                    //Añadimos el campo al Flex
                    containerButtons.Children.Add(frameBoton);
                }
                else if (botonFormulario.TipoAccion == "seleccionarFoto")
                {
                    // Gallery action. It is built the same way as "tomarFoto" but is bound to
                    // SeleccionarFotoCommand.
                    var boldTitle = new Span
                    {
                        Text = botonFormulario.Nombre + "\n",
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        TextColor = Color.FromHex("234572"),
                        FontFamily = "ProximaNova_Bold"
                    };

                    var description = new Span
                    {
                        Text = botonFormulario.Descripcion,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        TextColor = Color.Gray,
                        FontFamily = "ProximaNova_Regular"
                    };

                    var textoBoton = new FormattedString();
                    textoBoton.Spans.Add(boldTitle);
                    textoBoton.Spans.Add(description);

                    //Colocamos las propiedades del botón
                    var imagenBoton = new ImageButton
                    {
                        Source = new FontImageSource
                        {
                            Glyph = ObtenerCodigoIcono(botonFormulario.Icono),
                            FontFamily = "MaterialDesignIcons",
                            Size = 45,
                            Color = Color.FromHex("234572")
                        },
                        Margin = new Thickness(8, 8, 5, 8),
                        CornerRadius = 10
                    };

                    imagenBoton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#f5f2f4"), Color.FromHex("#121212"));
                    // Binding for the icon; the card tap below is bound to the same command so
                    // both targets respond.
                    imagenBoton.SetBinding(ImageButton.CommandProperty, new Binding("SeleccionarFotoCommand")
                    {
                        Source = BindingContext
                    });

                    var frameBoton = new Frame
                    {
                        HasShadow = true,
                        Padding = 0,
                        CornerRadius = 10,
                        Margin = new Thickness(0, 0, 0, 8),
                        Content = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                imagenBoton,
                                new Label
                                {
                                    FormattedText = textoBoton,
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center,
                                },
                                new Label
                                {
                                    Text = "\U000F0142",
                                    TextColor = Color.FromHex("#ededed"),
                                    FontSize = 45,
                                    FontFamily = "MaterialDesignIcons",
                                    HorizontalOptions = LayoutOptions.EndAndExpand,
                                    VerticalOptions = LayoutOptions.Center
                                }
                            }
                        }
                    };

                    FlexLayout.SetOrder(frameBoton, orden);

                    TapGestureRecognizer tap = new TapGestureRecognizer();

                    tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SeleccionarFotoCommand")
                    {
                        Source = BindingContext
                    });

                    frameBoton.GestureRecognizers.Add(tap);

                    //Añadimos el campo al Flex
                    containerButtons.Children.Add(frameBoton);
                }
            }

            //Añadimos el flex de botones/acciones del ContentLayout
            slContent.Children.Add(containerButtons);
        }

        /// <summary>
        /// Validates the trailer plate once the user leaves the editor. The check only warns; the
        /// typed text stays in dynamicDatas through Editor_TextChanged.
        /// </summary>
        private async void Editor_Unfocused(object sender, FocusEventArgs e)
        {
            var editor = sender as Editor;
            // Applies only when the form's IdTipoEvento is "2" and the editor's ClassId, the field
            // Nombre, is exactly "Trailer".
            if (formularioDinamico.IdTipoEvento == "2" && editor.ClassId == "Trailer")
            {
                string placaTrailer = await _secureStorageService.GetAsync("placaTrailer");

                // Comparison ignores surrounding spaces and letter case. For example, " abc123 "
                // and "ABC123" count as equal. A null editor text skips the warning.
                if (editor.Text != null && placaTrailer.Trim().ToLower() != editor.Text.Trim().ToLower())
                {
                    await PopupNavigation.Instance.PushAsync(new WarningPopup("La placa del tráiler que has ingresado no corresponde con la asignada para este viaje. Por favor verifica de nuevo que corresponda con la siguiente  " + placaTrailer, false));
                }
            }
        }

        /// <summary>
        /// Finds the field's entry by the picker's ClassId and stores the chosen Time as a
        /// TimeSpan, the same type as the seed.
        /// </summary>
        private void TimePicker_Unfocused(object sender, FocusEventArgs e)
        {
            var timePicker = sender as TimePicker;
            int i = 0;
            foreach (var item in dynamicDatas)
            {
                if (item.Key == timePicker.ClassId)
                {
                    break;
                }

                i++;
            }
            // Relies on ArmarFormulario having registered an entry whose Key equals this ClassId.
            dynamicDatas[i].Value = timePicker.Time;
        }

        /// <summary>
        /// Same lookup as the other handlers. It stores the editor's new text on every change, so
        /// the value is current even before focus leaves.
        /// </summary>
        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            var editor = sender as Editor;
            int i = 0;
            foreach (var item in dynamicDatas)
            {
                if (item.Key == editor.ClassId)
                {
                    break;
                }

                i++;
            }

            dynamicDatas[i].Value = e.NewTextValue;
        }

        /// <summary>
        /// Shared by "select" and "dynamic_select". It finds the entry by the picker's ClassId,
        /// then keeps only the part of the chosen item before the first '-'.
        /// </summary>
        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            int i = 0;
            foreach (var item in dynamicDatas)
            {
                if (item.Key == picker.ClassId)
                {
                    break;
                }

                i++;
            }

            //Partimos el string dependiendo del separador
            string[] partesSeleccion = picker.SelectedItem.ToString().Split('-');

            // For example, an item "12 - Norte" is stored as "12". An item with no '-' is stored
            // whole, with spaces trimmed.
            dynamicDatas[i].Value = partesSeleccion[0].Trim();
        }

        /// <summary>
        /// Turns the current delivery selection into the stored value. The index search works like
        /// the other handlers: with fields A and B registered after the two seeded ids, B's control
        /// finds i = 3.
        /// </summary>
        private void CVRemesas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var collectionView = sender as CollectionView;
            int i = 0;
            foreach (var item in dynamicDatas)
            {
                if (item.Key == collectionView.ClassId)
                {
                    break;
                }

                i++;
            }

            //Validacion para seleccion multiple, sacamos los numeros de entrega a nivel mobile con un separador en caso de mas de 1
            var selectionMulti = e.CurrentSelection;
            // With several selections, the value is rebuilt as the delivery numbers each followed
            // by '-', in CurrentSelection order. Selecting 101 and then 205 gives "101-205-".
            if (selectionMulti.Count > 1)
            {
                // Cleared first so that string concatenation starts from nothing instead of
                // appending to the previous value.
                dynamicDatas[i].Value = null;
                foreach (Entrega item in selectionMulti.Cast<Entrega>())
                {
                    dynamicDatas[i].Value += item.NumeroEntrega.ToString() + "-";
                }
            }
            else if (selectionMulti.Count == 1)
            {
                // A single selection is stored as its NumeroEntrega text with no separator, for
                // example "101".
                Entrega entregaItem = selectionMulti.FirstOrDefault() as Entrega;

                //Con este value podemos mostrar los datos seleccionados del CollectionView, y el value se almacena cuando enviamos los datos.
                dynamicDatas[i].Value = entregaItem.NumeroEntrega.ToString();

            }
            else
            {
                // An empty selection stores null.
                dynamicDatas[i].Value = null;
            }
        }

        /// <summary>
        /// Stores the newly selected date in the round-trip "O" format, matching the seed written
        /// in ArmarFormulario.
        /// </summary>
        private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            var picker = sender as DatePicker;
            int i = 0;
            foreach (var item in dynamicDatas)
            {
                if (item.Key == picker.ClassId)
                {
                    break;
                }

                i++;
            }

            dynamicDatas[i].Value = e.NewDate.ToString("O");
        }

        /// <summary>
        /// Shared by the number and text entries. It always stores the new text as a string, even
        /// for numeric fields.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            int i = 0;
            foreach (var item in dynamicDatas)
            {
                if (item.Key == entry.ClassId)
                {
                    break;
                }

                i++;
            }

            dynamicDatas[i].Value = args.NewTextValue;
        }

        /// <summary>
        /// Stores the new checked state as a bool, under the entry whose Key equals the checkbox's
        /// ClassId.
        /// </summary>
        private void Checkbox_CheckChanged(object sender, CheckedChangedEventArgs args)
        {
            var checkBox = sender as CheckBox;
            int i = 0;
            foreach (var item in dynamicDatas)
            {
                if (item.Key == checkBox.ClassId)
                {
                    break;
                }

                i++;
            }

            dynamicDatas[i].Value = args.Value;
        }

        /// <summary>
        /// Handler for the cancel action's ImageButton; it only pushes the confirmation popup.
        /// </summary>
        private async void CancelarButton_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new ConfirmacionPopup("¿Estas seguro que quieres cancelar la acción?", "Aceptar", "Cancelar"));
        }

        /// <summary>
        /// Removes this page from the navigation stack and returns to the previous page.
        /// </summary>
        private async void ImageButton_Clicked_Menu_Form(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        //Click en el Icono del estado de conexion del formulario.
        async void ImageButton_ClickedNotificacionOffline(System.Object sender, System.EventArgs e)
        {
            // ClassId was set in the constructor from registraOffline. A button whose ClassId is
            // neither "online" nor "offline" shows nothing.
            var btn = sender as Xamarin.Forms.ImageButton;
            if (btn.ClassId == "online")
            {
                await PopupNavigation.Instance.PushAsync(new InfoPopup("Este evento requiere conexión estable de internet para ser procesado"));
            }
            else if (btn.ClassId == "offline")
            {
                await PopupNavigation.Instance.PushAsync(new InfoPopup("Este evento funciona en estado offline"));
            }
        }

        //Animacion constante para el icono de conexion del formulario.
        async void LoopAnimacionIconoOffline()
        {
            // Runs five cycles (i = 0 to 4), each fading to full opacity and back to 0.1 over 2000
            // ms per step. A final fade leaves the badge fully visible. In total 5 × 4000 + 2000 =
            // 22000 ms.
            for (int i = 0; i <= 4; i++)
            {
                await btnNotificacionOffline.FadeTo(1, 2000, Easing.CubicIn);
                await btnNotificacionOffline.FadeTo(0.1, 2000, Easing.CubicIn);
            }
            await btnNotificacionOffline.FadeTo(1, 2000, Easing.CubicIn);
        }
    }
}
