// Stand-in for Xamarin.Forms: controls, layouts, cells, templates, gestures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    static class P
    {
        public static BindableProperty Make<TOwner, T>(string name, T def = default, BindingMode mode = BindingMode.OneWay, BindableProperty.BindingPropertyChangedDelegate changed = null)
            => BindableProperty.Create(name, typeof(T), typeof(TOwner), def, mode, propertyChanged: changed);
        public static void Child(BindableObject b, object o, object n) { var p = (Element)b; p.Release(o as Element); p.Adopt(n as Element); }
    }

    public static class TextElementProps
    {
        public static readonly BindableProperty TextColorProperty = P.Make<VisualElement, Color>("TextColor", Color.Default);
        public static readonly BindableProperty FontFamilyProperty = P.Make<VisualElement, string>("FontFamily");
        public static readonly BindableProperty FontSizeProperty = P.Make<VisualElement, double>("FontSize", -1d);
        public static readonly BindableProperty FontAttributesProperty = P.Make<VisualElement, FontAttributes>("FontAttributes");
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(View), null, propertyChanged: CommandChanged);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(View), null, propertyChanged: (b, o, n) => Refresh(b));
        public static readonly BindableProperty PaddingProperty = P.Make<View, Thickness>("Padding");
        public static readonly BindableProperty CornerRadiusProperty = P.Make<View, int>("CornerRadius", -1);
        public static readonly BindableProperty BorderColorProperty = P.Make<View, Color>("BorderColor", Color.Default);
        public static readonly BindableProperty BorderWidthProperty = P.Make<View, double>("BorderWidth", -1d);

        static void CommandChanged(BindableObject b, object o, object n)
        {
            if (o is ICommand oc) oc.CanExecuteChanged -= ((ICommandHost)b).OnCanExecuteChanged;
            if (n is ICommand nc) nc.CanExecuteChanged += ((ICommandHost)b).OnCanExecuteChanged;
            Refresh(b);
        }
        internal static void Refresh(BindableObject b) => ((ICommandHost)b).OnCanExecuteChanged(b, EventArgs.Empty);
        internal static bool CanRun(BindableObject b) => !(b.GetValue(CommandProperty) is ICommand c) || c.CanExecute(b.GetValue(CommandParameterProperty));
        internal static void Run(BindableObject b)
        {
            if (b.GetValue(CommandProperty) is ICommand c) { var p = b.GetValue(CommandParameterProperty); if (c.CanExecute(p)) c.Execute(p); }
        }
    }

    internal interface ICommandHost { void OnCanExecuteChanged(object sender, EventArgs e); }

    public abstract class CommandView : View, ICommandHost
    {
        bool _canExecute = true;
        public static readonly BindableProperty CommandProperty = TextElementProps.CommandProperty;
        public static readonly BindableProperty CommandParameterProperty = TextElementProps.CommandParameterProperty;
        public static readonly BindableProperty CornerRadiusProperty = TextElementProps.CornerRadiusProperty;
        public static readonly BindableProperty BorderColorProperty = TextElementProps.BorderColorProperty;
        public static readonly BindableProperty BorderWidthProperty = TextElementProps.BorderWidthProperty;
        public static readonly BindableProperty PaddingProperty = TextElementProps.PaddingProperty;
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        protected override bool IsEnabledCore => _canExecute;
        void ICommandHost.OnCanExecuteChanged(object sender, EventArgs e) { _canExecute = TextElementProps.CanRun(this); OnPropertyChanged(nameof(IsEnabled)); }
        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;
        public void SendClicked()
        {
            if (!IsEnabled) return;
            TextElementProps.Run(this);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
        public void SendPressed() => Pressed?.Invoke(this, EventArgs.Empty);
        public void SendReleased() => Released?.Invoke(this, EventArgs.Empty);
    }

    public class Button : CommandView
    {
        public static readonly BindableProperty TextProperty = P.Make<Button, string>("Text");
        public static readonly BindableProperty TextColorProperty = TextElementProps.TextColorProperty;
        public static readonly BindableProperty FontFamilyProperty = TextElementProps.FontFamilyProperty;
        public static readonly BindableProperty FontSizeProperty = TextElementProps.FontSizeProperty;
        public static readonly BindableProperty FontAttributesProperty = TextElementProps.FontAttributesProperty;
        public static readonly BindableProperty ImageSourceProperty = P.Make<Button, ImageSource>("ImageSource");
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        [Obsolete] public int BorderRadius { get => CornerRadius; set => CornerRadius = value; }
    }

    public class ImageButton : CommandView
    {
        public static readonly BindableProperty SourceProperty = P.Make<ImageButton, ImageSource>("Source", changed: P.Child);
        public static readonly BindableProperty AspectProperty = P.Make<ImageButton, Aspect>("Aspect");
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = P.Make<Image, ImageSource>("Source", changed: P.Child);
        public static readonly BindableProperty AspectProperty = P.Make<Image, Aspect>("Aspect");
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public bool IsLoading => false;
        public bool IsOpaque { get; set; }
    }

    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = P.Make<Label, string>("Text");
        public static readonly BindableProperty FormattedTextProperty = P.Make<Label, FormattedString>("FormattedText", changed: P.Child);
        public static readonly BindableProperty TextColorProperty = TextElementProps.TextColorProperty;
        public static readonly BindableProperty FontFamilyProperty = TextElementProps.FontFamilyProperty;
        public static readonly BindableProperty FontSizeProperty = TextElementProps.FontSizeProperty;
        public static readonly BindableProperty FontAttributesProperty = TextElementProps.FontAttributesProperty;
        public static readonly BindableProperty PaddingProperty = TextElementProps.PaddingProperty;
        public static readonly BindableProperty LineBreakModeProperty = P.Make<Label, LineBreakMode>("LineBreakMode", LineBreakMode.WordWrap);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = P.Make<Label, TextAlignment>("HorizontalTextAlignment");
        public static readonly BindableProperty VerticalTextAlignmentProperty = P.Make<Label, TextAlignment>("VerticalTextAlignment");
        public static readonly BindableProperty TextDecorationsProperty = P.Make<Label, TextDecorations>("TextDecorations");
        public static readonly BindableProperty MaxLinesProperty = P.Make<Label, int>("MaxLines", -1);
        public static readonly BindableProperty LineHeightProperty = P.Make<Label, double>("LineHeight", -1d);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
        public double LineHeight { get => (double)GetValue(LineHeightProperty); set => SetValue(LineHeightProperty, value); }
    }

    public class Span : Element
    {
        ElementCollection<IGestureRecognizer> _gestures;
        public static readonly BindableProperty TextProperty = P.Make<Span, string>("Text", "");
        public static readonly BindableProperty TextColorProperty = TextElementProps.TextColorProperty;
        public static readonly BindableProperty BackgroundColorProperty = P.Make<Span, Color>("BackgroundColor", Color.Default);
        public static readonly BindableProperty FontFamilyProperty = TextElementProps.FontFamilyProperty;
        public static readonly BindableProperty FontSizeProperty = TextElementProps.FontSizeProperty;
        public static readonly BindableProperty FontAttributesProperty = TextElementProps.FontAttributesProperty;
        public static readonly BindableProperty TextDecorationsProperty = Label.TextDecorationsProperty;
        public static readonly BindableProperty StyleProperty = NavigableElement.StyleProperty;
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => _gestures ??= new ElementCollection<IGestureRecognizer>(this);
    }

    [ContentProperty("Spans")]
    public class FormattedString : Element
    {
        public FormattedString() { Spans = new ElementCollection<Span>(this); }
        public IList<Span> Spans { get; }
        public static implicit operator FormattedString(string text) => new FormattedString { Spans = { new Span { Text = text } } };
        public static explicit operator string(FormattedString formatted) => formatted?.ToString();
        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    public abstract class InputView : View
    {
        public static readonly BindableProperty TextProperty = P.Make<InputView, string>("Text", null, BindingMode.TwoWay, (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty KeyboardProperty = P.Make<InputView, Keyboard>("Keyboard", Keyboard.Default);
        public static readonly BindableProperty PlaceholderProperty = P.Make<InputView, string>("Placeholder");
        public static readonly BindableProperty PlaceholderColorProperty = P.Make<InputView, Color>("PlaceholderColor", Color.Default);
        public static readonly BindableProperty TextColorProperty = TextElementProps.TextColorProperty;
        public static readonly BindableProperty FontFamilyProperty = TextElementProps.FontFamilyProperty;
        public static readonly BindableProperty FontSizeProperty = TextElementProps.FontSizeProperty;
        public static readonly BindableProperty FontAttributesProperty = TextElementProps.FontAttributesProperty;
        public static readonly BindableProperty MaxLengthProperty = P.Make<InputView, int>("MaxLength", int.MaxValue);
        public static readonly BindableProperty IsReadOnlyProperty = P.Make<InputView, bool>("IsReadOnly");
        public static readonly BindableProperty IsSpellCheckEnabledProperty = P.Make<InputView, bool>("IsSpellCheckEnabled", true);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public bool IsSpellCheckEnabled { get => (bool)GetValue(IsSpellCheckEnabledProperty); set => SetValue(IsSpellCheckEnabledProperty, value); }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Completed;
        public void SendCompleted() { OnCompleted(); Completed?.Invoke(this, EventArgs.Empty); }
        protected virtual void OnCompleted() { }
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = P.Make<Entry, bool>("IsPassword");
        public static readonly BindableProperty ReturnTypeProperty = P.Make<Entry, ReturnType>("ReturnType");
        public static readonly BindableProperty ReturnCommandProperty = P.Make<Entry, ICommand>("ReturnCommand");
        public static readonly BindableProperty ReturnCommandParameterProperty = P.Make<Entry, object>("ReturnCommandParameter");
        public static readonly BindableProperty ClearButtonVisibilityProperty = P.Make<Entry, ClearButtonVisibility>("ClearButtonVisibility");
        public static readonly BindableProperty HorizontalTextAlignmentProperty = P.Make<Entry, TextAlignment>("HorizontalTextAlignment");
        public static readonly BindableProperty VerticalTextAlignmentProperty = P.Make<Entry, TextAlignment>("VerticalTextAlignment", TextAlignment.Center);
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }
        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
        public object ReturnCommandParameter { get => GetValue(ReturnCommandParameterProperty); set => SetValue(ReturnCommandParameterProperty, value); }
        public ClearButtonVisibility ClearButtonVisibility { get => (ClearButtonVisibility)GetValue(ClearButtonVisibilityProperty); set => SetValue(ClearButtonVisibilityProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        protected override void OnCompleted() { if (ReturnCommand?.CanExecute(ReturnCommandParameter) == true) ReturnCommand.Execute(ReturnCommandParameter); }
    }

    public class Editor : InputView
    {
        public EditorAutoSizeOption AutoSize { get; set; }
    }
    public enum EditorAutoSizeOption { Disabled, TextChanges }


    public class Picker : View
    {
        bool _syncing;
        public static readonly BindableProperty TextColorProperty = TextElementProps.TextColorProperty;
        public static readonly BindableProperty FontFamilyProperty = TextElementProps.FontFamilyProperty;
        public static readonly BindableProperty FontSizeProperty = TextElementProps.FontSizeProperty;
        public static readonly BindableProperty FontAttributesProperty = TextElementProps.FontAttributesProperty;
        public static readonly BindableProperty TitleProperty = P.Make<Picker, string>("Title");
        public static readonly BindableProperty TitleColorProperty = P.Make<Picker, Color>("TitleColor", Color.Default);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = P.Make<Picker, TextAlignment>("HorizontalTextAlignment");
        public static readonly BindableProperty ItemsSourceProperty = P.Make<Picker, IList>("ItemsSource", changed: (b, o, n) => ((Picker)b).OnItemsSourceChanged((IList)o, (IList)n));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
            coerceValue: (b, v) => Math.Max(-1, Math.Min((int)v, ((Picker)b).Count - 1)), propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged());
        public static readonly BindableProperty SelectedItemProperty = P.Make<Picker, object>("SelectedItem", null, BindingMode.TwoWay, (b, o, n) => ((Picker)b).OnSelectedItemChanged(n));
        BindingBase _display;

        public Picker()
        {
            var items = new ObservableCollection<string>();
            items.CollectionChanged += (s, e) => { if (!_syncing) ClampIndex(); };
            Items = items;
        }

        public IList<string> Items { get; }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TitleColor { get => (Color)GetValue(TitleColorProperty); set => SetValue(TitleColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public BindingBase ItemDisplayBinding { get => _display; set { _display = value; RebuildItems(); } }
        public event EventHandler SelectedIndexChanged;

        void OnItemsSourceChanged(IList o, IList n)
        {
            if (o is INotifyCollectionChanged oc) oc.CollectionChanged -= OnSourceCollectionChanged;
            if (n is INotifyCollectionChanged nc) nc.CollectionChanged += OnSourceCollectionChanged;
            if (n == null) Items.Clear(); else RebuildItems();
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => RebuildItems();

        string Display(object item)
        {
            if (item == null) return "";
            if (_display is Binding b) { var v = Binding.Evaluate(item, b.Path, out var ok); return ok ? v?.ToString() ?? "" : item.ToString(); }
            return item.ToString();
        }

        void RebuildItems()
        {
            if (ItemsSource == null) { if (_display == null) { } return; }
            _syncing = true;
            try { Items.Clear(); foreach (var it in ItemsSource) Items.Add(Display(it)); }
            finally { _syncing = false; }
            ClampIndex();
        }

        void ClampIndex()
        {
            if (SelectedIndex >= Count) SelectedIndex = Count - 1;
            else if (SelectedItem != null && ItemsSource != null && ItemsSource.IndexOf(SelectedItem) is int i && i >= 0 && i != SelectedIndex) SelectedIndex = i;
            else SyncItem();
        }

        void SyncItem()
        {
            int i = SelectedIndex;
            object item = i < 0 ? null : ItemsSource != null ? (i < ItemsSource.Count ? ItemsSource[i] : null) : (i < Items.Count ? Items[i] : null);
            if (!Equals(SelectedItem, item)) SelectedItem = item;
        }

        int Count => ItemsSource?.Count ?? Items.Count;

        void OnSelectedIndexChanged()
        {
            SyncItem();
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void OnSelectedItemChanged(object item)
        {
            int i = item == null ? -1 : ItemsSource != null ? ItemsSource.IndexOf(item) : Items.IndexOf(item as string);
            if (i != SelectedIndex) SelectedIndex = i;
        }
    }

    public class DatePicker : View
    {
        public static readonly BindableProperty TextColorProperty = TextElementProps.TextColorProperty;
        public static readonly BindableProperty FontFamilyProperty = TextElementProps.FontFamilyProperty;
        public static readonly BindableProperty FontSizeProperty = TextElementProps.FontSizeProperty;
        public static readonly BindableProperty FormatProperty = P.Make<DatePicker, string>("Format", "d");
        public static readonly BindableProperty DateProperty = BindableProperty.Create("Date", typeof(DateTime), typeof(DatePicker), null, BindingMode.TwoWay,
            coerceValue: (b, v) => ((DateTime)v).Date, propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)o, (DateTime)n)),
            defaultValueCreator: b => DateTime.Today);
        public static readonly BindableProperty MinimumDateProperty = P.Make<DatePicker, DateTime>("MinimumDate", new DateTime(1900, 1, 1));
        public static readonly BindableProperty MaximumDateProperty = P.Make<DatePicker, DateTime>("MaximumDate", new DateTime(2100, 12, 31));
        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public event EventHandler<DateChangedEventArgs> DateSelected;
    }

    public class TimePicker : View
    {
        public static readonly BindableProperty TextColorProperty = TextElementProps.TextColorProperty;
        public static readonly BindableProperty FontFamilyProperty = TextElementProps.FontFamilyProperty;
        public static readonly BindableProperty FontSizeProperty = TextElementProps.FontSizeProperty;
        public static readonly BindableProperty FormatProperty = P.Make<TimePicker, string>("Format", "t");
        public static readonly BindableProperty TimeProperty = P.Make<TimePicker, TimeSpan>("Time", TimeSpan.Zero, BindingMode.TwoWay);
        public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = P.Make<CheckBox, bool>("IsChecked", false, BindingMode.TwoWay, (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));
        public static readonly BindableProperty ColorProperty = P.Make<CheckBox, Color>("Color", Color.Default);
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }




    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = P.Make<BoxView, Color>("Color", Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = P.Make<Frame, Color>("BorderColor", Color.Default);
        public static readonly BindableProperty HasShadowProperty = P.Make<Frame, bool>("HasShadow", true);
        public static readonly BindableProperty CornerRadiusProperty = P.Make<Frame, float>("CornerRadius", -1f);
        public Frame() { Padding = new Thickness(20); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public enum ScrollToPosition { MakeVisible, Start, Center, End }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = P.Make<ScrollView, View>("Content", changed: P.Child);
        public static readonly BindableProperty OrientationProperty = P.Make<ScrollView, ScrollOrientation>("Orientation");
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = P.Make<ScrollView, ScrollBarVisibility>("HorizontalScrollBarVisibility");
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = P.Make<ScrollView, ScrollBarVisibility>("VerticalScrollBarVisibility");
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public double ScrollX { get; private set; }
        public double ScrollY { get; private set; }
        public event EventHandler<ScrolledEventArgs> Scrolled;
        public Task ScrollToAsync(double x, double y, bool animated) { ScrollX = x; ScrollY = y; Scrolled?.Invoke(this, new ScrolledEventArgs(x, y)); return Task.CompletedTask; }
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) => Task.CompletedTask;
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = P.Make<StackLayout, StackOrientation>("Orientation");
        public static readonly BindableProperty SpacingProperty = P.Make<StackLayout, double>("Spacing", 6d);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = P.Make<RowDefinition, GridLength>("Height", GridLength.Star);
        public RowDefinition() { }
        public RowDefinition(GridLength height) { Height = height; }
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = P.Make<ColumnDefinition, GridLength>("Width", GridLength.Star);
        public ColumnDefinition() { }
        public ColumnDefinition(GridLength width) { Width = width; }
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public sealed class RowDefinitionCollection : Collection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
            void Add(View view, int left, int right, int top, int bottom);
            void AddHorizontal(View view);
            void AddVertical(View view);
        }

        sealed class GridList : ElementCollection<View>, IGridList<View>
        {
            public GridList(Element owner) : base(owner) { }
            public void Add(View view, int left, int top) { SetColumn(view, left); SetRow(view, top); Add(view); }
            public void Add(View view, int left, int right, int top, int bottom) { SetColumn(view, left); SetRow(view, top); SetColumnSpan(view, Math.Max(1, right - left)); SetRowSpan(view, Math.Max(1, bottom - top)); Add(view); }
            public void AddHorizontal(View view) { SetColumn(view, Count == 0 ? 0 : this.Max(GetColumn) + 1); Add(view); }
            public void AddVertical(View view) { SetRow(view, Count == 0 ? 0 : this.Max(GetRow) + 1); Add(view); }
        }

        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = P.Make<Grid, double>("RowSpacing", 6d);
        public static readonly BindableProperty ColumnSpacingProperty = P.Make<Grid, double>("ColumnSpacing", 6d);
        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);
        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
        public new IGridList<View> Children => (IGridList<View>)base.Children;
        internal override IList<View> CreateChildren() => new GridList(this);
    }

    public class FlexLayout : Layout<View>
    {
        public static readonly BindableProperty DirectionProperty = P.Make<FlexLayout, FlexDirection>("Direction", FlexDirection.Row);
        public static readonly BindableProperty WrapProperty = P.Make<FlexLayout, FlexWrap>("Wrap");
        public static readonly BindableProperty JustifyContentProperty = P.Make<FlexLayout, FlexJustify>("JustifyContent", FlexJustify.Start);
        public static readonly BindableProperty OrderProperty = BindableProperty.CreateAttached("Order", typeof(int), typeof(FlexLayout), 0);
        public static readonly BindableProperty GrowProperty = BindableProperty.CreateAttached("Grow", typeof(float), typeof(FlexLayout), 0f);
        public static readonly BindableProperty ShrinkProperty = BindableProperty.CreateAttached("Shrink", typeof(float), typeof(FlexLayout), 1f);
        public FlexDirection Direction { get => (FlexDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }
        public FlexWrap Wrap { get => (FlexWrap)GetValue(WrapProperty); set => SetValue(WrapProperty, value); }
        public FlexJustify JustifyContent { get => (FlexJustify)GetValue(JustifyContentProperty); set => SetValue(JustifyContentProperty, value); }
        public static void SetOrder(BindableObject bindable, int value) => bindable.SetValue(OrderProperty, value);
    }

    public class RefreshView : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = P.Make<RefreshView, bool>("IsRefreshing", false, BindingMode.TwoWay, (b, o, n) => ((RefreshView)b).OnRefreshingChanged((bool)n));
        public static readonly BindableProperty CommandProperty = P.Make<RefreshView, ICommand>("Command");
        public static readonly BindableProperty CommandParameterProperty = P.Make<RefreshView, object>("CommandParameter");
        public static readonly BindableProperty RefreshColorProperty = P.Make<RefreshView, Color>("RefreshColor", Color.Default);
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Color RefreshColor { get => (Color)GetValue(RefreshColorProperty); set => SetValue(RefreshColorProperty, value); }
        public event EventHandler Refreshing;
        void OnRefreshingChanged(bool on)
        {
            if (!on) return;
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
            Refreshing?.Invoke(this, EventArgs.Empty);
        }
    }

    public interface IGestureRecognizer : System.ComponentModel.INotifyPropertyChanged { }
    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = P.Make<TapGestureRecognizer, ICommand>("Command");
        public static readonly BindableProperty CommandParameterProperty = P.Make<TapGestureRecognizer, object>("CommandParameter");
        public static readonly BindableProperty NumberOfTapsRequiredProperty = P.Make<TapGestureRecognizer, int>("NumberOfTapsRequired", 1);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
        public event EventHandler Tapped;
        public void SendTapped(View sender)
        {
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public class ElementTemplate
    {
        internal Func<object> LoadTemplate { get; set; }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) { LoadTemplate = () => Activator.CreateInstance(type); }
        public DataTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }
        public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();
        public new Func<object> LoadTemplate { get => base.LoadTemplate; set => base.LoadTemplate = value; }
        public void SetBinding(BindableProperty property, BindingBase binding) { Values.Remove(property); Bindings[property] = binding; }
        public void SetValue(BindableProperty property, object value) { Bindings.Remove(property); Values[property] = value; }
        public object CreateContent()
        {
            if (LoadTemplate == null) throw new InvalidOperationException("LoadTemplate should not be null");
            if (this is DataTemplateSelector) throw new InvalidOperationException("Cannot call CreateContent directly on a DataTemplateSelector");
            var o = LoadTemplate();
            if (o is BindableObject b)
            {
                foreach (var kv in Values) b.SetValue(kv.Key, kv.Value);
                foreach (var kv in Bindings) b.SetBinding(kv.Key, kv.Value);
            }
            return o;
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var t = OnSelectTemplate(item, container);
            if (t is DataTemplateSelector) throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return t;
        }
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = P.Make<Cell, bool>("IsEnabled", true);
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get; set; } = -1;
        public event EventHandler Tapped;
        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        internal void SendTapped() => OnTapped();
        internal void SendAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        internal void SendDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
    }

    public class MenuItem : Element
    {
        public string Text { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public bool IsDestructive { get; set; }
        public event EventHandler Clicked;
        public void Activate() { if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter); Clicked?.Invoke(this, EventArgs.Empty); }
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View _view;
        public View View { get => _view; set { if (_view == value) return; OnPropertyChanging(); Release(_view); _view = value; Adopt(value); OnPropertyChanged(); } }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = P.Make<TextCell, string>("Text");
        public static readonly BindableProperty DetailProperty = P.Make<TextCell, string>("Detail");
        public static readonly BindableProperty TextColorProperty = P.Make<TextCell, Color>("TextColor", Color.Default);
        public static readonly BindableProperty DetailColorProperty = P.Make<TextCell, Color>("DetailColor", Color.Default);
        public static readonly BindableProperty CommandProperty = P.Make<TextCell, ICommand>("Command");
        public static readonly BindableProperty CommandParameterProperty = P.Make<TextCell, object>("CommandParameter");
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color DetailColor { get => (Color)GetValue(DetailColorProperty); set => SetValue(DetailColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        protected override void OnTapped() { base.OnTapped(); if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter); }
    }

    public class ImageCell : TextCell
    {
        public static readonly BindableProperty ImageSourceProperty = P.Make<ImageCell, ImageSource>("ImageSource");
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
    }

    internal sealed class ItemRealizer
    {
        readonly Element _owner; readonly Func<object, Element> _make;
        INotifyCollectionChanged _watched;
        public readonly List<Element> Views = new List<Element>();
        public readonly List<object> Items = new List<object>();
        public ItemRealizer(Element owner, Func<object, Element> make) { _owner = owner; _make = make; }

        public void Rebuild(IEnumerable source, bool flattenGroups)
        {
            if (_watched != null) _watched.CollectionChanged -= OnChanged;
            _watched = source as INotifyCollectionChanged;
            if (_watched != null) _watched.CollectionChanged += OnChanged;
            _source = source; _flatten = flattenGroups;
            Refresh();
        }

        IEnumerable _source; bool _flatten;
        void OnChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            if (UiThread.IsInstalled && !UiThread.IsUiThread) UiThread.Post(Refresh); else Refresh();
        }

        void Refresh()
        {
            foreach (var v in Views) _owner.Release(v);
            Views.Clear(); Items.Clear();
            if (_source == null) return;
            foreach (var it in _source.Cast<object>().ToList())
            {
                if (_flatten && it is IEnumerable g && !(it is string)) foreach (var x in g) Add(x);
                else Add(it);
            }
        }

        void Add(object item)
        {
            var v = _make(item);
            v.BindingContext = item;
            Items.Add(item); Views.Add(v);
            _owner.Adopt(v);
        }
    }

    public class ListView : View
    {
        readonly ItemRealizer _realizer;
        public static readonly BindableProperty ItemsSourceProperty = P.Make<ListView, IEnumerable>("ItemsSource", changed: (b, o, n) => ((ListView)b).Realize());
        public static readonly BindableProperty ItemTemplateProperty = P.Make<ListView, DataTemplate>("ItemTemplate", changed: (b, o, n) => ((ListView)b).Realize());
        public static readonly BindableProperty SelectedItemProperty = P.Make<ListView, object>("SelectedItem", null, BindingMode.TwoWay,
            (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, ((ListView)b)._realizer.Items.IndexOf(n))));
        public static readonly BindableProperty SelectionModeProperty = P.Make<ListView, ListViewSelectionMode>("SelectionMode", ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = P.Make<ListView, bool>("HasUnevenRows");
        public static readonly BindableProperty RowHeightProperty = P.Make<ListView, int>("RowHeight", -1);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = P.Make<ListView, bool>("IsPullToRefreshEnabled");
        public static readonly BindableProperty IsRefreshingProperty = P.Make<ListView, bool>("IsRefreshing", false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = P.Make<ListView, ICommand>("RefreshCommand");
        public static readonly BindableProperty SeparatorVisibilityProperty = P.Make<ListView, SeparatorVisibility>("SeparatorVisibility");
        public static readonly BindableProperty SeparatorColorProperty = P.Make<ListView, Color>("SeparatorColor", Color.Default);
        public static readonly BindableProperty IsGroupingEnabledProperty = P.Make<ListView, bool>("IsGroupingEnabled", changed: (b, o, n) => ((ListView)b).Realize());
        public static readonly BindableProperty HeaderProperty = P.Make<ListView, object>("Header");
        public static readonly BindableProperty FooterProperty = P.Make<ListView, object>("Footer");

        public ListView() { _realizer = new ItemRealizer(this, MakeCell); }
        public ListView(ListViewCachingStrategy cachingStrategy) : this() { CachingStrategy = cachingStrategy; }
        public ListViewCachingStrategy CachingStrategy { get; }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public BindingBase GroupDisplayBinding { get; set; }
        public DataTemplate GroupHeaderTemplate { get; set; }
        public IReadOnlyList<Cell> Cells => _realizer.Views.Cast<Cell>().ToList();
        public IReadOnlyList<object> Items => _realizer.Items;

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler Refreshing;
        public event EventHandler<ScrolledEventArgs> Scrolled;

        void Realize() => _realizer.Rebuild(ItemsSource, IsGroupingEnabled);

        Element MakeCell(object item)
        {
            var t = ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, this) : ItemTemplate;
            if (t == null) return new TextCell { Text = item?.ToString() };
            var c = t.CreateContent();
            return c as Cell ?? new ViewCell { View = (View)c };
        }

        public void SendItemTapped(object item)
        {
            int i = _realizer.Items.IndexOf(item);
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
            if (i >= 0 && _realizer.Views[i] is Cell c) c.SendTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, i));
        }

        public void SendRefreshing()
        {
            IsRefreshing = true;
            if (RefreshCommand?.CanExecute(null) == true) RefreshCommand.Execute(null);
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }
        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated) { }
    }

    public class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item, int itemIndex) { Item = item; ItemIndex = itemIndex; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public interface IItemsLayout : System.ComponentModel.INotifyPropertyChanged { }
    public abstract class ItemsLayout : BindableObject, IItemsLayout
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }
        public ItemsLayoutOrientation Orientation { get; }
        public SnapPointsAlignment SnapPointsAlignment { get; set; }
        public SnapPointsType SnapPointsType { get; set; }
    }
    public enum SnapPointsAlignment { Start, Center, End }
    public enum SnapPointsType { None, Mandatory, MandatorySingle }
    public class LinearItemsLayout : ItemsLayout
    {
        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public static readonly IItemsLayout Vertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        public static readonly IItemsLayout Horizontal = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
        public double ItemSpacing { get; set; }
    }
    public class GridItemsLayout : ItemsLayout
    {
        public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public GridItemsLayout(int span, ItemsLayoutOrientation orientation) : base(orientation) { Span = span; }
        public int Span { get; set; } = 1;
        public double VerticalItemSpacing { get; set; }
        public double HorizontalItemSpacing { get; set; }
    }

    public abstract class ItemsView : View
    {
        internal readonly ItemRealizer Realizer;
        public static readonly BindableProperty ItemsSourceProperty = P.Make<ItemsView, IEnumerable>("ItemsSource", changed: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty ItemTemplateProperty = P.Make<ItemsView, DataTemplate>("ItemTemplate", changed: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty EmptyViewProperty = P.Make<ItemsView, object>("EmptyView");
        public static readonly BindableProperty EmptyViewTemplateProperty = P.Make<ItemsView, DataTemplate>("EmptyViewTemplate");
        public static readonly BindableProperty RemainingItemsThresholdProperty = P.Make<ItemsView, int>("RemainingItemsThreshold", -1);
        public static readonly BindableProperty RemainingItemsThresholdReachedCommandProperty = P.Make<ItemsView, ICommand>("RemainingItemsThresholdReachedCommand");
        internal ItemsView() { Realizer = new ItemRealizer(this, MakeView); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
        public DataTemplate EmptyViewTemplate { get => (DataTemplate)GetValue(EmptyViewTemplateProperty); set => SetValue(EmptyViewTemplateProperty, value); }
        public int RemainingItemsThreshold { get => (int)GetValue(RemainingItemsThresholdProperty); set => SetValue(RemainingItemsThresholdProperty, value); }
        public ICommand RemainingItemsThresholdReachedCommand { get => (ICommand)GetValue(RemainingItemsThresholdReachedCommandProperty); set => SetValue(RemainingItemsThresholdReachedCommandProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public IReadOnlyList<View> ItemViews => Realizer.Views.Cast<View>().ToList();
        public IReadOnlyList<object> Items => Realizer.Items;
        public event EventHandler<ItemsViewScrolledEventArgs> Scrolled;
        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }
        public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }
        internal virtual bool Grouped => false;
        void Realize() => Realizer.Rebuild(ItemsSource, Grouped);
        Element MakeView(object item)
        {
            var t = ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, this) : ItemTemplate;
            if (t == null) return new Label { Text = item?.ToString() };
            var c = t.CreateContent();
            return c as View ?? (c as ViewCell)?.View ?? throw new InvalidOperationException("ItemTemplate must produce a View");
        }
    }

    public class ItemsViewScrolledEventArgs : EventArgs
    {
        public double HorizontalDelta { get; set; }
        public double VerticalDelta { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public int FirstVisibleItemIndex { get; set; }
        public int CenterItemIndex { get; set; }
        public int LastVisibleItemIndex { get; set; }
    }

    public class StructuredItemsView : ItemsView
    {
        public static readonly BindableProperty ItemsLayoutProperty = P.Make<StructuredItemsView, IItemsLayout>("ItemsLayout", LinearItemsLayout.Vertical);
        public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public object Header { get; set; }
        public object Footer { get; set; }
    }

    public class SelectableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = P.Make<SelectableItemsView, SelectionMode>("SelectionMode");
        public static readonly BindableProperty SelectedItemProperty = P.Make<SelectableItemsView, object>("SelectedItem", null, BindingMode.TwoWay, (b, o, n) => ((SelectableItemsView)b).OnSelected(o, n));
        public static readonly BindableProperty SelectionChangedCommandProperty = P.Make<SelectableItemsView, ICommand>("SelectionChangedCommand");
        public static readonly BindableProperty SelectionChangedCommandParameterProperty = P.Make<SelectableItemsView, object>("SelectionChangedCommandParameter");
        public SelectableItemsView()
        {
            var items = new ObservableCollection<object>();
            SelectedItems = items;
        }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList<object> SelectedItems { get; set; }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void OnSelected(object o, object n)
        {
            var prev = o == null ? new List<object>() : new List<object> { o };
            var cur = n == null ? new List<object>() : new List<object> { n };
            if (SelectionMode == SelectionMode.Multiple) { prev = SelectedItems.ToList(); if (n != null && !SelectedItems.Contains(n)) SelectedItems.Add(n); cur = SelectedItems.ToList(); }
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(prev, cur));
            var cmd = SelectionChangedCommand;
            if (cmd != null && cmd.CanExecute(SelectionChangedCommandParameter)) cmd.Execute(SelectionChangedCommandParameter);
        }

        public void SendSelected(object item)
        {
            if (SelectionMode == SelectionMode.Multiple && item != null) // a tap toggles the item in SelectedItems
            {
                var prev = SelectedItems.ToList(); if (!SelectedItems.Remove(item)) SelectedItems.Add(item);
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(prev, SelectedItems.ToList()));
                return;
            }
            SelectedItem = item;
        }
    }

    public class GroupableItemsView : SelectableItemsView
    {
        public static readonly BindableProperty IsGroupedProperty = P.Make<GroupableItemsView, bool>("IsGrouped");
        public bool IsGrouped { get => (bool)GetValue(IsGroupedProperty); set => SetValue(IsGroupedProperty, value); }
        public DataTemplate GroupHeaderTemplate { get; set; }
        internal override bool Grouped => IsGrouped;
    }

    public class CollectionView : GroupableItemsView
    {
        public ItemSizingStrategy ItemSizingStrategy { get; set; }
    }
    public enum ItemSizingStrategy { MeasureAllItems, MeasureFirstItem }

    public static class ViewExtensions
    {
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) { view.Opacity = opacity; return Task.FromResult(false); }
    }
}
