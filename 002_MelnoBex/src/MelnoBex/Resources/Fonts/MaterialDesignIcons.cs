/*
 * String constants, one glyph each, written as \U escapes above U+FFFF. In a .NET string each one
 * is a UTF-16 surrogate pair, so its Length is 2, not 1. Because they are compile-time constants,
 * callers embed the values when they compile, and a changed value reaches a caller only after it
 * is rebuilt.
 */
namespace MelnoBex.Resources.Fonts
{
    // Glifos de la fuente MaterialDesignIcons; AppMenu.Icono y AppBotonesFormulario.Icono nombran estos campos.
    public class MaterialDesignIcons
    {
        public const string Bell = "\U000F009F";
        public const string Camera = "\U000F0100";
        public const string Cash = "\U000F0114";
        public const string Cellphone = "\U000F011C";
        public const string ClipboardText = "\U000F0147";
        public const string ClockOutline = "\U000F0150";
        public const string Close = "\U000F0156";
        public const string FileDocument = "\U000F0219";
        public const string FormatListBulleted = "\U000F0279";
        public const string GasStation = "\U000F0298";
        public const string Image = "\U000F02E9";
        public const string MapMarker = "\U000F034E";
        public const string Send = "\U000F048A";
        public const string Star = "\U000F04CE";
        public const string Truck = "\U000F053D";
        public const string Wrench = "\U000F05B7";
        public const string Warehouse = "\U000F0F81";
    }
}
