using System;
using System.Windows.Forms;

namespace App.Speech;

internal static class FocusHandlers
{
    private sealed class FocusSelector
    {
        public double ScaleFactor;
        public TextBox InputBox;

        internal int ScaleValue(double value)
        {
            return (int)Math.Round(value * ScaleFactor);
        }

        /// <summary>
        /// Focusing the box before selecting all makes the whole text selected once the box has
        /// focus, so typing replaces it.
        /// </summary>
        internal void SelectAllOnFocus(object? sender, EventArgs e)
        {
            InputBox.Focus();
            InputBox.SelectAll();
        }
    }
}
