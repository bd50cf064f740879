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
        public void SendClicked()
        {
            if (!IsEnabled) return;
            TextElementProps.Run(this);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Button : CommandView
    {
        public static readonly BindableProperty TextProperty = P.Make<Button, string>("Text");
        public static readonly BindableProperty TextColorProperty = TextElementProps.TextColorProperty;
        public static readonly BindableProperty FontFamilyProperty = TextElementProps.FontFamilyProperty;
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        [Obsolete] public int BorderRadius { get => CornerRadius; set => CornerRadius = value; }
    }

    public class ImageButton : CommandView
    {
        public static readonly BindableProperty SourceProperty = P.Make<ImageButton, ImageSource>("Source", changed: P.Child);
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = P.Make<Image, ImageSource>("Source", changed: P.Child);
        public static readonly BindableProperty AspectProperty = P.Make<Image, Aspect>("Aspect");
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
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
    }

    public class Span : Element
    {
        public static readonly BindableProperty TextProperty = P.Make<Span, string>("Text", "");
        public static readonly BindableProperty TextColorProperty = TextElementProps.TextColorProperty;
        public static readonly BindableProperty BackgroundColorProperty = P.Make<Span, Color>("BackgroundColor", Color.Default);
        public static readonly BindableProperty FontFamilyProperty = TextElementProps.FontFamilyProperty;
        public static readonly BindableProperty FontSizeProperty = TextElementProps.FontSizeProperty;
        public static readonly BindableProperty TextDecorationsProperty = Label.TextDecorationsProperty;
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
    }

    [ContentProperty("Spans")]
    public class FormattedString : Element
    {
        public FormattedString() { Spans = new ElementCollection<Span>(this); }
        public IList<Span> Spans { get; }
        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    public abstract class InputView : View
    {
        public static readonly BindableProperty TextProperty = P.Make<InputView, string>("Text", null, BindingMode.TwoWay, (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)n)));
        public static readonly BindableProperty KeyboardProperty = P.Make<InputView, Keyboard>("Keyboard", Keyboard.Default);
        public static readonly BindableProperty PlaceholderProperty = P.Make<InputView, string>("Placeholder");
        public static readonly BindableProperty PlaceholderColorProperty = P.Make<InputView, Color>("PlaceholderColor", Color.Default);
        public static readonly BindableProperty TextColorProperty = TextElementProps.TextColorProperty;
        public static readonly BindableProperty FontFamilyProperty = TextElementProps.FontFamilyProperty;
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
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
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }
        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
        public object ReturnCommandParameter { get => GetValue(ReturnCommandParameterProperty); set => SetValue(ReturnCommandParameterProperty, value); }
        public ClearButtonVisibility ClearButtonVisibility { get => (ClearButtonVisibility)GetValue(ClearButtonVisibilityProperty); set => SetValue(ClearButtonVisibilityProperty, value); }
        protected override void OnCompleted() { if (ReturnCommand?.CanExecute(ReturnCommandParameter) == true) ReturnCommand.Execute(ReturnCommandParameter); }
    }

    public class Editor : InputView
    {
    }

    public class Picker : View
    {
        bool _syncing;
        public static readonly BindableProperty TextColorProperty = TextElementProps.TextColorProperty;
        public static readonly BindableProperty TitleProperty = P.Make<Picker, string>("Title");
        public static readonly BindableProperty TitleColorProperty = P.Make<Picker, Color>("TitleColor", Color.Default);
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
        public static readonly BindableProperty FormatProperty = P.Make<DatePicker, string>("Format", "d");
        public static readonly BindableProperty DateProperty = BindableProperty.Create("Date", typeof(DateTime), typeof(DatePicker), null, BindingMode.TwoWay,
            coerceValue: (b, v) => ((DateTime)v).Date, propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)n)),
            defaultValueCreator: b => DateTime.Today);
        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public event EventHandler<DateChangedEventArgs> DateSelected;
    }

    public class TimePicker : View
    {
        /// <summary>
        /// Any TimeSpan is accepted here, including negative values or values of a day or longer;
        /// Xamarin.Forms rejects times outside the range from zero to just under 24 hours.
        /// </summary>
        public static readonly BindableProperty TimeProperty = P.Make<TimePicker, TimeSpan>("Time", TimeSpan.Zero, BindingMode.TwoWay);
        public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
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

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = P.Make<ScrollView, View>("Content", changed: P.Child);
        public static readonly BindableProperty OrientationProperty = P.Make<ScrollView, ScrollOrientation>("Orientation");
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = P.Make<ScrollView, ScrollBarVisibility>("VerticalScrollBarVisibility");
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        /// <summary>
        /// Returns a completed task and leaves the scroll position unchanged, ignoring x, y and
        /// animated; in Xamarin.Forms this call scrolls the content to the requested position.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated) => Task.CompletedTask;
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
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = P.Make<ColumnDefinition, GridLength>("Width", GridLength.Star);
        public ColumnDefinition() { }
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public sealed class RowDefinitionCollection : Collection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
        }

        sealed class GridList : ElementCollection<View>, IGridList<View>
        {
            public GridList(Element owner) : base(owner) { }
            public void Add(View view, int left, int top) { SetColumn(view, left); SetRow(view, top); Add(view); }
        }

        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);
        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public new IGridList<View> Children => (IGridList<View>)base.Children;
        internal override IList<View> CreateChildren() => new GridList(this);
    }

    public class FlexLayout : Layout<View>
    {
        public static readonly BindableProperty DirectionProperty = P.Make<FlexLayout, FlexDirection>("Direction", FlexDirection.Row);
        public static readonly BindableProperty OrderProperty = BindableProperty.CreateAttached("Order", typeof(int), typeof(FlexLayout), 0);
        public FlexDirection Direction { get => (FlexDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }
        public static void SetOrder(BindableObject bindable, int value) => bindable.SetValue(OrderProperty, value);
    }

    public class RefreshView : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = P.Make<RefreshView, bool>("IsRefreshing", false, BindingMode.TwoWay, (b, o, n) => ((RefreshView)b).OnRefreshingChanged((bool)n));
        public static readonly BindableProperty CommandProperty = P.Make<RefreshView, ICommand>("Command");
        public static readonly BindableProperty CommandParameterProperty = P.Make<RefreshView, object>("CommandParameter");
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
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
            Tapped?.Invoke(sender, new TappedEventArgs());
        }
    }

    public class ElementTemplate
    {
        internal Func<object> LoadTemplate { get; set; }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }
        public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();
        public new Func<object> LoadTemplate { get => base.LoadTemplate; set => base.LoadTemplate = value; }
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
        protected virtual void OnTapped() { }
        internal void SendTapped() => OnTapped();
    }

    public class MenuItem : Element
    {
        public event EventHandler Clicked;
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View _view;
        public View View { get => _view; set { if (_view == value) return; Release(_view); _view = value; Adopt(value); OnPropertyChanged(); } }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = P.Make<TextCell, string>("Text");
        public static readonly BindableProperty CommandProperty = P.Make<TextCell, ICommand>("Command");
        public static readonly BindableProperty CommandParameterProperty = P.Make<TextCell, object>("CommandParameter");
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        protected override void OnTapped() { base.OnTapped(); if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter); }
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
        public static readonly BindableProperty SelectedItemProperty = P.Make<ListView, object>("SelectedItem", null, BindingMode.TwoWay);
        public static readonly BindableProperty SelectionModeProperty = P.Make<ListView, ListViewSelectionMode>("SelectionMode", ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = P.Make<ListView, bool>("HasUnevenRows");
        public static readonly BindableProperty SeparatorVisibilityProperty = P.Make<ListView, SeparatorVisibility>("SeparatorVisibility");
        public static readonly BindableProperty IsGroupingEnabledProperty = P.Make<ListView, bool>("IsGroupingEnabled", changed: (b, o, n) => ((ListView)b).Realize());

        public ListView() { _realizer = new ItemRealizer(this, MakeCell); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public BindingBase GroupDisplayBinding { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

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
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
        }
    }

    public interface IItemsLayout : System.ComponentModel.INotifyPropertyChanged { }
    public abstract class ItemsLayout : BindableObject, IItemsLayout
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }
        public ItemsLayoutOrientation Orientation { get; }
    }
    public class LinearItemsLayout : ItemsLayout
    {
        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public static readonly IItemsLayout Vertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        public static readonly IItemsLayout Horizontal = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
    }
    public class GridItemsLayout : ItemsLayout
    {
        public GridItemsLayout(int span, ItemsLayoutOrientation orientation) : base(orientation) { Span = span; }
        /// <summary>
        /// Any value is accepted here, including zero and negatives; in Xamarin.Forms Span is a
        /// bindable property that rejects values below 1.
        /// </summary>
        public int Span { get; set; } = 1;
    }

    public abstract class ItemsView : View
    {
        internal readonly ItemRealizer Realizer;
        public static readonly BindableProperty ItemsSourceProperty = P.Make<ItemsView, IEnumerable>("ItemsSource", changed: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty ItemTemplateProperty = P.Make<ItemsView, DataTemplate>("ItemTemplate", changed: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty EmptyViewProperty = P.Make<ItemsView, object>("EmptyView");
        internal ItemsView() { Realizer = new ItemRealizer(this, MakeView); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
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

    public class StructuredItemsView : ItemsView
    {
        public static readonly BindableProperty ItemsLayoutProperty = P.Make<StructuredItemsView, IItemsLayout>("ItemsLayout", LinearItemsLayout.Vertical);
        public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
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
            var cur = n == null ? new List<object>() : new List<object> { n };
            if (SelectionMode == SelectionMode.Multiple) { if (n != null && !SelectedItems.Contains(n)) SelectedItems.Add(n); cur = SelectedItems.ToList(); }
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(cur));
            var cmd = SelectionChangedCommand;
            if (cmd != null && cmd.CanExecute(SelectionChangedCommandParameter)) cmd.Execute(SelectionChangedCommandParameter);
        }

        public void SendSelected(object item)
        {
            if (SelectionMode == SelectionMode.Multiple && item != null) // a tap toggles the item in SelectedItems
            {
                if (!SelectedItems.Remove(item)) SelectedItems.Add(item);
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(SelectedItems.ToList()));
                return;
            }
            SelectedItem = item;
        }
    }

    public class GroupableItemsView : SelectableItemsView
    {
        public static readonly BindableProperty IsGroupedProperty = P.Make<GroupableItemsView, bool>("IsGrouped");
        public bool IsGrouped { get => (bool)GetValue(IsGroupedProperty); set => SetValue(IsGroupedProperty, value); }
        internal override bool Grouped => IsGrouped;
    }

    public class CollectionView : GroupableItemsView
    {
    }

    public static class ViewExtensions
    {
        /// <summary>
        /// Sets Opacity immediately and returns a finished task, ignoring length and easing;
        /// Xamarin.Forms animates the change over length milliseconds before the task completes.
        /// </summary>
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) { view.Opacity = opacity; return Task.FromResult(false); }
    }
}
