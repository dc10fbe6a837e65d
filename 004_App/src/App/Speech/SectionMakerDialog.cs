using System;
using System.Drawing;
using System.Windows.Forms;
using App.Strings;

namespace App.Speech;

/// <summary>
/// Holds the caption and the layout helpers for the section-naming dialog.
/// </summary>
internal static class SectionMakerDialog
{
    public const string SectionMakerCaption = "Section Maker";

    private sealed class SectionMakerForm
    {
        public double ScaleFactor;
        public Label MessageLabel;
        public ComboBox SectionCombo;
        public int SelectedIndex;
        public TextBox NameBox;
        public TextBox ValueBox;
        public Form OwnerForm;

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

        internal TableLayoutPanel CreateColumnPanel(int indent, params Control[] controls)
        {
            TableLayoutPanel row = new() { ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Top, BackColor = Color.Transparent, Margin = new Padding(0) };
            // The single column has a fixed width equal to the scaled indent, and every control is
            // placed in its own auto-sized row.
            row.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ScaleValue(indent)));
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

        internal void OnCancel(object? sender, EventArgs e)
        {
            // Cancel closes the dialog with a Cancel result and leaves Result unset.
            OwnerForm.DialogResult = DialogResult.Cancel;
            OwnerForm.Close();
        }
    }
}
