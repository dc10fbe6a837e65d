/*
 * Holds the static palette read by ButtonFactory. Primary buttons are filled with LinkColor and
 * lettered with HoverTextColor, while secondary buttons use PrimaryBackColor and AccentTextColor.
 */
using System.Drawing;

namespace App.Speech;

/// <summary>
/// Colour palette shared by the plugin's WinForms surface.
/// </summary>
internal static class ThemeColors
{
    /// <summary>
    /// Each {n:x2} prints the integer as two lowercase hex digits, so 15, 118 and 110 give
    /// "#0f766e".
    /// </summary>
    public static readonly Color PrimaryTextColor   = ColorTranslator.FromHtml($"#{15:x2}{118:x2}{110:x2}");
    public static readonly Color PrimaryBackColor   = ColorTranslator.FromHtml($"#{15:x2}{110:x2}{110:x2}");
    public static readonly Color SecondaryTextColor = ColorTranslator.FromHtml("#756d6d");
    public static readonly Color AccentTextColor    = ColorTranslator.FromHtml($"#{17:x2}{24:x2}{39:x2}");
    public static readonly Color AccentBackColor    = ColorTranslator.FromHtml($"#{100:x2}{116:x2}{139:x2}");
    public static readonly Color BorderColor        = ColorTranslator.FromHtml("#f5f7fc");
    public static readonly Color LinkColor          = ColorTranslator.FromHtml("#dfe5f2");
    public static readonly Color HoverTextColor     = ColorTranslator.FromHtml("#059669");
    /// <summary>
    /// WarningColor repeats SecondaryTextColor's value.
    /// </summary>
    public static readonly Color WarningColor       = ColorTranslator.FromHtml("#756d6d");
    public static readonly Color DisabledColor      = ColorTranslator.FromHtml("#dc2626");
}
