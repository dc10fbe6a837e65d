/*
 * A CheckBox subclass carrying five theme colours that are fixed once it is constructed.
 * OnAppearanceChanged calls Invalidate, so the control is repainted.
 */
using System.Drawing;
using System.Windows.Forms;

namespace App.Speech;

internal sealed class ThemedCheckBox : CheckBox
{
    private readonly Color _backColor;
    private readonly Color _borderColor;
    private readonly Color _checkColor;
    private readonly Color _textColor;
    private readonly Color _hoverColor;

    private void OnAppearanceChanged(object? sender, EventArgs e)
    {
        Invalidate();
    }
}
