// Stand-in for Xamarin.Forms: value types, enums, image sources, event args.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public struct Color : IEquatable<Color>
    {
        readonly bool _set;
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public Color(double r, double g, double b, double a) { R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a); _set = true; }
        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;
        public bool IsDefault => !_set;
        public static Color Default => default;
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromHex(string hex)
        {
            hex = (hex ?? "").Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length != 6 && hex.Length != 8) return Default;
            uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (hex.Length == 6) v |= 0xFF000000;
            return FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, (int)(v >> 24) & 255);
        }
        public string ToHex() => IsDefault ? "" : $"#{(int)Math.Round(A * 255):X2}{(int)Math.Round(R * 255):X2}{(int)Math.Round(G * 255):X2}{(int)Math.Round(B * 255):X2}";
        internal static bool TryFromName(string name, out Color c)
        {
            var p = typeof(Color).GetProperty(name.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p != null && p.PropertyType == typeof(Color)) { c = (Color)p.GetValue(null); return true; }
            c = Default; return false;
        }
        public static Color Parse(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#")) return FromHex(s);
            if (TryFromName(s, out var c)) return c;
            throw new FormatException("Cannot convert \"" + s + "\" into Xamarin.Forms.Color");
        }
        /// <summary>
        /// Only these ten named colors exist here, so Parse and XAML color names other than these
        /// throw; Xamarin.Forms defines the full set of named web colors.
        /// </summary>
        public static Color Transparent => FromRgba(255, 255, 255, 0);
        public static Color Black => FromHex("000000");
        public static Color White => FromHex("FFFFFF");
        public static Color Red => FromHex("FF0000");
        public static Color Green => FromHex("008000");
        public static Color Gray => FromHex("808080");
        public static Color LightGray => FromHex("D3D3D3");
        public static Color DarkGray => FromHex("A9A9A9");
        public static Color WhiteSmoke => FromHex("F5F5F5");
        public static Color Orange => FromHex("FFA500");
        public bool Equals(Color o) => _set == o._set && R == o.R && G == o.G && B == o.B && A == o.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(_set, R, G, B, A);
        public override string ToString() => IsDefault ? "[Color: Default]" : ToHex();
    }

    public struct Thickness : IEquatable<Thickness>
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public static Thickness Parse(string s)
        {
            var p = s.Split(',').Select(x => double.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
            return p.Length switch
            {
                1 => new Thickness(p[0]),
                2 => new Thickness(p[0], p[1]),
                4 => new Thickness(p[0], p[1], p[2], p[3]),
                _ => throw new FormatException("Cannot convert \"" + s + "\" into Xamarin.Forms.Thickness")
            };
        }
        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
    }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point(double x, double y) { X = x; Y = y; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1}}}", X, Y);
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
        public static LayoutOptions Parse(string s)
        {
            var f = typeof(LayoutOptions).GetField(s.Trim().Replace("LayoutOptions.", ""), BindingFlags.Public | BindingFlags.Static);
            if (f == null) throw new FormatException("Cannot convert \"" + s + "\" into Xamarin.Forms.LayoutOptions");
            return (LayoutOptions)f.GetValue(null);
        }
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public static GridLength Parse(string s)
        {
            s = s.Trim();
            if (s.Equals("auto", StringComparison.OrdinalIgnoreCase)) return Auto;
            if (s == "*") return Star;
            if (s.EndsWith("*")) return new GridLength(double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
        }
    }

    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    /// <summary>
    /// FontAttributes has only Bold here, without the None and Italic members of Xamarin.Forms, so
    /// Italic in XAML fails to parse.
    /// </summary>
    [Flags] public enum FontAttributes { Bold = 1 }
    [Flags] public enum TextDecorations { Underline = 1 }
    /// <summary>
    /// TextAlignment lacks End and LineBreakMode has only WordWrap, unlike Xamarin.Forms, so other
    /// values from XAML fail to parse.
    /// </summary>
    public enum TextAlignment { Start, Center }
    public enum LineBreakMode { WordWrap }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical }
    public enum ScrollBarVisibility { Always }
    public enum Aspect { AspectFit, AspectFill }
    public enum ReturnType { Search }
    public enum ClearButtonVisibility { WhileEditing }
    public enum SeparatorVisibility { None }
    public enum ListViewSelectionMode { None, Single }
    public enum SelectionMode { None, Single, Multiple }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum FlexDirection { Column, Row }

    public class Keyboard
    {
        readonly string _name;
        Keyboard(string name) { _name = name; }
        /// <summary>
        /// Only Default, Text and Numeric exist, whereas Xamarin.Forms also offers Chat, Email,
        /// Plain, Telephone and Url; any other name fails when converted from XAML.
        /// </summary>
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public override string ToString() => _name;
    }

    public interface IVisual { }
    public static class VisualMarker
    {
        sealed class Marker : IVisual { public string Name; public override string ToString() => Name; }
        /// <summary>
        /// VisualMarker here has no Default member, which Xamarin.Forms provides alongside Material
        /// and MatchParent.
        /// </summary>
        public static IVisual Material { get; } = new Marker { Name = "Material" };
        public static IVisual MatchParent { get; } = new Marker { Name = "MatchParent" };
    }

    public class Easing
    {
        readonly Func<double, double> _f;
        public Easing(Func<double, double> easingFunc) { _f = easingFunc; }
        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing CubicIn = new Easing(x => x * x * x);
        public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1.0, 3.0) + 1.0);
        /// <summary>
        /// BounceIn is the identity curve here, whereas in Xamarin.Forms it bounces; only four
        /// easings exist, so other names such as SinIn or SpringOut fail Parse.
        /// </summary>
        public static readonly Easing BounceIn = new Easing(x => x);
        public static Easing Parse(string s)
        {
            var f = typeof(Easing).GetField(s.Trim().Replace("Easing.", ""), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f == null) throw new FormatException("Cannot convert \"" + s + "\" into Xamarin.Forms.Easing");
            return (Easing)f.GetValue(null);
        }
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        public static implicit operator ImageSource(string source) =>
            source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out var u) && u.Scheme.StartsWith("http") ? FromUri(u) : FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource));
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
    }

    public class StreamImageSource : ImageSource
    {
        public static readonly BindableProperty StreamProperty = BindableProperty.Create(nameof(Stream), typeof(Func<CancellationToken, Task<Stream>>), typeof(StreamImageSource));
        public virtual Func<CancellationToken, Task<Stream>> Stream { get => (Func<CancellationToken, Task<Stream>>)GetValue(StreamProperty); set => SetValue(StreamProperty, value); }
    }

    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource));
        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
    }

    public class FontImageSource : ImageSource
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(FontImageSource), Color.Default);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(FontImageSource));
        public static readonly BindableProperty GlyphProperty = BindableProperty.Create(nameof(Glyph), typeof(string), typeof(FontImageSource));
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(double), typeof(FontImageSource), 30d);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public double Size { get => (double)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
    }

    public class TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Only the new text is carried; the Xamarin.Forms TextChangedEventArgs also has
        /// OldTextValue.
        /// </summary>
        public TextChangedEventArgs(string newTextValue) { NewTextValue = newTextValue; }
        public string NewTextValue { get; }
    }
    public class CheckedChangedEventArgs : EventArgs { public CheckedChangedEventArgs(bool value) { Value = value; } public bool Value { get; } }
    public class DateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Xamarin.Forms also passes OldDate; this stub keeps only NewDate.
        /// </summary>
        public DateChangedEventArgs(DateTime newDate) { NewDate = newDate; }
        public DateTime NewDate { get; }
    }
    public class FocusEventArgs : EventArgs { }
    public class ItemTappedEventArgs : EventArgs
    {
        /// <summary>
        /// Xamarin.Forms also supplies Group and ItemIndex; only Item is kept here.
        /// </summary>
        public ItemTappedEventArgs(object item) { Item = item; }
        public object Item { get; }
    }
    public class SelectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// This stub has no PreviousSelection, which Xamarin.Forms provides next to
        /// CurrentSelection.
        /// </summary>
        public SelectionChangedEventArgs(IReadOnlyList<object> currentSelection) { CurrentSelection = currentSelection; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }
    public class TappedEventArgs : EventArgs { }
}
