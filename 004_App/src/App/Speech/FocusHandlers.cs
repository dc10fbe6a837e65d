/*
 * Asks the user for one line of text in a modal dialog built in code: a prompt, a text box and OK
 * and Cancel buttons stacked top to bottom. Sizes are scaled by the screen's horizontal DPI over
 * 96. The nested FocusSelector holds that factor and the text box; its ScaleValue is passed to
 * ButtonFactory, and its Shown handler moves focus into the box and selects the initial text.
 */
using System;
using System.Windows.Forms;

namespace App.Speech;

internal static class FocusHandlers
{
    /// <summary>Asks for one line of text, starting from initial and all selected; Cancel or closing gives null.</summary>
    public static string AskText(IWin32Window owner, string title, string prompt, string initial)
    {
        using var form = new Form
        {
            Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
            MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            BackColor = ThemeColors.PrimaryTextColor,
        };
        using var graphics = form.CreateGraphics();
        // At 120 DPI the factor is 1.25, so the 320-unit box becomes 400 pixels wide.
        var selector = new FocusSelector { ScaleFactor = graphics.DpiX / 96.0 };
        selector.InputBox = new TextBox { Text = initial, Width = selector.ScaleValue(320) };
        var ok = ButtonFactory.CreateButton(DialogResult.OK.ToString(), true, selector.ScaleValue);
        ok.DialogResult = DialogResult.OK;
        var cancel = ButtonFactory.CreateButton(DialogResult.Cancel.ToString(), false, selector.ScaleValue);
        cancel.DialogResult = DialogResult.Cancel;
        var buttons = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
        buttons.Controls.AddRange([ok, cancel]);
        var stack = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(selector.ScaleValue(12)) };
        stack.Controls.AddRange([new Label { Text = prompt, AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.AccentBackColor }, selector.InputBox, buttons]);
        form.Controls.Add(stack);
        // Enter then acts as OK and Escape as Cancel, each closing the dialog with its result.
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        // Done on Shown because a control takes focus only once the form is visible.
        form.Shown += selector.SelectAllOnFocus;
        return form.ShowDialog(owner) == DialogResult.OK ? selector.InputBox.Text : null;
    }

    private sealed class FocusSelector
    {
        public double ScaleFactor;
        public TextBox InputBox;

        internal int ScaleValue(double value)
        {
            return (int)Math.Round(value * ScaleFactor);
        }

        internal void SelectAllOnFocus(object? sender, EventArgs e)
        {
            InputBox.Focus();
            InputBox.SelectAll();
        }
    }
}
