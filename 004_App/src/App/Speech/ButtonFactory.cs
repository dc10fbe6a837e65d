/*
 * Builds flat WinForms buttons and link labels coloured from ThemeColors, so callers get matching
 * controls from one place. CreateButton switches colours, font, border and horizontal padding on
 * the primary flag, and passes every padding value through the caller's dp function.
 * CreateLinkLabel wires the caller's action to clicks.
 */
using System.Drawing;
using System.Windows.Forms;

namespace App.Speech;

/// <summary>
/// Small factory methods for consistent buttons / link labels across the plugin's
/// WinForms surface.
/// </summary>
internal static class ButtonFactory
{
    /// <summary>
    /// Flat-styled button. <paramref name="primary"/> selects the filled
    /// call-to-action style; otherwise the outlined secondary style.
    /// </summary>
    public static Button CreateButton(string text, bool primary, Func<double, int> dp)
    {
        // Mnemonics are off, so an ampersand in the text shows as itself instead of underlining
        // the next letter. With primary set, the padding is dp(18) left and right and dp(3) top
        // and bottom; otherwise dp(10) replaces dp(18).
        var b = new Button
        {
            Text      = text,
            AutoSize  = true,
            FlatStyle = FlatStyle.Flat,
            Cursor    = Cursors.Hand,
            UseMnemonic = false,
            BackColor = primary ? ThemeColors.LinkColor : ThemeColors.PrimaryBackColor,
            ForeColor = primary ? ThemeColors.HoverTextColor : ThemeColors.AccentTextColor,
            Font      = primary
                ? new Font("Microsoft Sans Serif", 9.5f, FontStyle.Bold)
                : new Font("Segoe UI", 9.5f),
            Padding   = new Padding(dp(primary ? 18 : 10), dp(3), dp(primary ? 18 : 10), dp(3)),
        };
        // Primary buttons get no border; secondary ones get a one-pixel border in BorderColor.
        b.FlatAppearance.BorderSize      = primary ? 0 : 1;
        b.FlatAppearance.BorderColor     = ThemeColors.BorderColor;
        b.FlatAppearance.MouseOverBackColor = primary
            ? ColorTranslator.FromHtml("#343131")
            : ColorTranslator.FromHtml("#f2f2f2");
        return b;
    }

    /// <summary>LinkLabel styled for secondary actions.</summary>
    public static LinkLabel CreateLinkLabel(string text, Action onClick)
    {
        var l = new LinkLabel
        {
            Text              = text,
            AutoSize          = true,
            LinkColor         = ThemeColors.LinkColor,
            ActiveLinkColor   = ThemeColors.AccentTextColor,
            VisitedLinkColor  = ThemeColors.LinkColor,
            LinkBehavior      = LinkBehavior.HoverUnderline,
            BackColor         = Color.Transparent,
            UseMnemonic       = false,
        };
        // The handler discards the sender and event arguments and calls onClick on every click.
        l.LinkClicked += (_, _) => onClick();
        return l;
    }
}
