using System.Drawing;
using System.Windows.Forms;
using App.Speech;

namespace DuplicateScan;

/// <summary>
/// The frame the filter dialogs share: the fixed themed form, the plain system buttons, the OK and
/// Cancel row and the padded column that sizes the form.
/// </summary>
internal static class FilterDialogFrame
{
    internal static Form CreateForm(string title) => new Form
    {
        Text = title,
        StartPosition = FormStartPosition.CenterScreen,
        FormBorderStyle = FormBorderStyle.FixedDialog,
        MaximizeBox = false,
        MinimizeBox = false,
        ShowInTaskbar = false,
        BackColor = ThemeColors.AccentTextColor,
        ForeColor = ThemeColors.LinkColor,
    };

    internal static Button CreateButton(string text) =>
        new Button { Text = text, AutoSize = true, ForeColor = SystemColors.ControlText, BackColor = SystemColors.Control };

    /// <summary>A right-aligned row of the two buttons, made the form's accept and cancel buttons.</summary>
    internal static FlowLayoutPanel CreateDialogButtons(Form form, Button ok, Button cancel, int topMargin)
    {
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        var row = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right, Margin = new Padding(0, topMargin, 0, 0) };
        row.Controls.AddRange(new Control[] { ok, cancel });
        return row;
    }

    internal static void AddColumn(Form form, TableLayoutPanel column, int padding)
    {
        column.Padding = new Padding(padding);
        form.Controls.Add(column);
        // A docked panel does not size its form, so the form takes the column's size.
        form.ClientSize = column.GetPreferredSize(Size.Empty);
    }
}
