using System;
using System.Windows.Forms;

namespace App.Speech;

/// <summary>
/// The frame the option dialogs share: the fixed themed form, the themed check box, the OK and
/// Cancel row and the top-down column that holds the rows.
/// </summary>
internal static class DialogFrame
{
    internal static Form CreateForm(string caption) => new Form
    {
        Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
        MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
        BackColor = ThemeColors.AccentTextColor,
    };

    internal static CheckBox CreateCheck(string text, bool on, EventHandler changed)
    {
        var box = new CheckBox { Text = text, Checked = on, AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.LinkColor };
        box.CheckedChanged += changed;
        return box;
    }

    /// <summary>OK and Cancel wired to the handlers, made the form's accept and cancel buttons.</summary>
    internal static FlowLayoutPanel CreateOkCancelRow(Form form, Func<double, int> scale, EventHandler onOk, EventHandler onCancel)
    {
        var ok = ButtonFactory.CreateButton(DialogResult.OK.ToString(), true, scale);
        ok.Click += onOk;
        var cancel = ButtonFactory.CreateButton(DialogResult.Cancel.ToString(), false, scale);
        cancel.Click += onCancel;
        var buttons = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0, scale(10), 0, 0) };
        buttons.Controls.AddRange([ok, cancel]);
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        return buttons;
    }

    internal static void AddStack(Form form, Func<double, int> scale, params Control[] rows)
    {
        var stack = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(scale(12)) };
        stack.Controls.AddRange(rows);
        form.Controls.Add(stack);
    }
}
