using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using App.Strings;

namespace App.Speech;

/// <summary>
/// Holds the caption and the layout helpers for the section-naming dialog.
/// </summary>
internal static class SectionMakerDialog
{
    public const string SectionMakerCaption = "Section Maker";

    /// <summary>
    /// What the dialog was confirmed with: the index of the chosen section type in the list it was
    /// shown, the name the sections get (each followed by a number) and the depth in millimetres.
    /// </summary>
    public sealed record SectionSettings(int TypeIndex, string Name, double DepthMillimeters);

    /// <summary>
    /// Shows the dialog for the picked elements, offering the section type names; returns what it was
    /// confirmed with, or null when it is cancelled or closed.
    /// </summary>
    public static SectionSettings Show(IWin32Window owner, IList<string> typeNames, int elementCount)
    {
        using var form = DialogFrame.CreateForm(SectionMakerCaption);
        using var graphics = form.CreateGraphics();
        var dialog = new SectionMakerForm { ScaleFactor = graphics.DpiX / 96.0, OwnerForm = form };
        dialog.TypeCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = dialog.ScaleValue(320) };
        dialog.TypeCombo.Items.AddRange(typeNames.Cast<object>().ToArray());
        if (typeNames.Count > 0) dialog.TypeCombo.SelectedIndex = 0;
        dialog.NameBox = new TextBox { Text = StringTable.SectionLabel(), Width = dialog.ScaleValue(320) };
        dialog.DepthBox = new TextBox { Text = "1000", Width = dialog.ScaleValue(120) };
        dialog.MessageLabel = dialog.CreateBodyLabel($"{elementCount} element(s) picked: one section along each.");
        var buttons = DialogFrame.CreateOkCancelRow(form, dialog.ScaleValue, dialog.OnConfirm, dialog.OnCancel);
        DialogFrame.AddStack(form, dialog.ScaleValue,
            dialog.CreateHeadingLabel("Section type"), dialog.TypeCombo,
            dialog.CreateHeadingLabel("Name"), dialog.CreateBodyLabel("Each section is named with this text and a number."), dialog.NameBox,
            dialog.CreateHeadingLabel("Depth (mm)"), dialog.CreateBodyLabel("How far behind the cut along the element the section sees."), dialog.DepthBox,
            dialog.MessageLabel, buttons);
        form.ShowDialog(owner);
        return dialog.Result;
    }

    private sealed class SectionMakerForm
    {
        public double ScaleFactor;
        public Label MessageLabel;
        public ComboBox TypeCombo;
        public int SelectedIndex;
        public TextBox NameBox;
        public TextBox DepthBox;
        public Form OwnerForm;
        public SectionSettings Result;

        internal int ScaleValue(double value)
        {
            // Converts a design-size value to pixels. For example, 10 at a ScaleFactor of 2 gives
            // 20.
            return (int)Math.Round(value * ScaleFactor);
        }

        internal Label CreateHeadingLabel(string text)
        {
            return new Label { Text = text, AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.LinkColor, Font = new Font(StringTable.GetString317(), 10.5f, FontStyle.Bold), Margin = new Padding(0, ScaleValue(14), 0, ScaleValue(5)) };
        }

        internal Label CreateBodyLabel(string text)
        {
            return new Label { Text = text, AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.AccentBackColor, Margin = new Padding(0, ScaleValue(5), 0, ScaleValue(2)) };
        }

        internal Label CreateIndentedLabel(int indent)
        {
            // The label wraps at 600 units minus its indent, so indented text shares the right
            // edge of unindented text.
            return new Label { AutoSize = true, MaximumSize = new Size(ScaleValue(600 - indent), 0), UseMnemonic = false, ForeColor = ThemeColors.AccentBackColor, Margin = new Padding(ScaleValue(indent), ScaleValue(4), 0, ScaleValue(2)) };
        }

        internal TableLayoutPanel CreateColumnPanel(int width, params Control[] controls)
        {
            TableLayoutPanel row = new() { ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Top, BackColor = Color.Transparent, Margin = new Padding(0) };
            // The single column has the given fixed width, scaled, and every control is
            // placed in its own auto-sized row.
            row.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ScaleValue(width)));
            row.RowCount = controls.Length;
            for (int i = 0; i < controls.Length; i++)
            {
                row.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                row.Controls.Add(controls[i], 0, i);
            }
            return row;
        }

        internal void ShowMessage(string message)
        {
            // Messages use the disabled color. Code elsewhere that clears the message sets only
            // the text, so this color stays until something changes it.
            MessageLabel.ForeColor = ThemeColors.DisabledColor;
            MessageLabel.Text = message;
        }

        internal void OnConfirm(object? sender, EventArgs e)
        {
            SelectedIndex = TypeCombo.SelectedIndex;
            // The dialog stays open with a message until a type is chosen, a name given and the
            // depth reads as a number above zero.
            if (SelectedIndex < 0) { ShowMessage("The model has no section view type to choose."); return; }
            if (string.IsNullOrWhiteSpace(NameBox.Text)) { ShowMessage("Enter the name the sections get."); return; }
            if (!double.TryParse(DepthBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double depth) || depth <= 0)
            {
                ShowMessage("Enter the depth in millimetres, above zero.");
                return;
            }
            Result = new SectionSettings(SelectedIndex, NameBox.Text.Trim(), depth);
            OwnerForm.DialogResult = DialogResult.OK;
            OwnerForm.Close();
        }

        internal void OnCancel(object? sender, EventArgs e)
        {
            // Cancel closes the dialog with a Cancel result and leaves Result unset.
            OwnerForm.DialogResult = DialogResult.Cancel;
            OwnerForm.Close();
        }
    }
}
