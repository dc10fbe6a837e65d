/*
 * Parts of the model-survey dialog: DPI-scaled label and column-panel factories, and handlers that
 * keep detail controls in step with check boxes. The option and section toggle handlers both run
 * ToggleDetailVisibility. It ties the distance labels, box and hint to the nearest-room box and
 * the height hint to the room-height box. The dependency handler keeps the overwrite box disabled
 * and unchecked unless write-values is checked. Each of these handlers clears the message label.
 * OnCancel closes the owner form with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Strings;

namespace App.Speech;

internal static partial class ModelSurveyDialog
{
    public const string ModelSurveyCaption = "Model Survey";

    private sealed partial class ModelSurveyForm
    {
        public double ScaleFactor;
        public Label WithinLabel;
        public Label DistanceUnitLabel;
        public TextBox DistanceBox;
        public Label NearestHint;
        public Label HeightHint;
        public Label MessageLabel;
        public Form OwnerForm;
        public CheckBox NearestRoomCheck;
        public CheckBox RoomHeightCheck;
        public CheckBox WriteValuesCheck;
        public CheckBox OverwriteCheck;

        internal int ScaleValue(double value)
        {
            // Halves round to even: with ScaleFactor 1.25, 14 gives 17.5 and so 18.
            return (int)Math.Round(value * ScaleFactor);
        }

        internal Label CreateHeadingLabel(string text)
        {
            return new Label
            {
                Text = text, AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.LinkColor,
                Font = new Font(StringTable.GetString317(), 10.5f, FontStyle.Bold),
                Margin = new Padding(0, ScaleValue(14), 0, ScaleValue(5))
            };
        }

        internal Label CreateBodyLabel(string text)
        {
            return new Label { Text = text, AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.AccentBackColor, Margin = new Padding(0, ScaleValue(5), 0, ScaleValue(2)) };
        }

        internal Label CreateIndentedLabel(int indent)
        {
            // The wrap width is 580 units less the indent, so indent 30 wraps at 550 units.
            return new Label { AutoSize = true, MaximumSize = new Size(ScaleValue(580 - indent), 0), UseMnemonic = false, ForeColor = ThemeColors.AccentBackColor, Margin = new Padding(ScaleValue(indent), ScaleValue(4), 0, ScaleValue(2)) };
        }

        internal void ToggleDetailVisibility()
        {
            // The two labels, the input box and the hint are shown or hidden together with the
            // nearest-room box. Hiding them keeps any text already typed in the input.
            foreach (Control section in new Control[] { WithinLabel, DistanceUnitLabel, DistanceBox, NearestHint }) section.Visible = NearestRoomCheck.Checked;
            // The height hint follows its own check box, independently of the nearest-room group above.
            HeightHint.Visible = RoomHeightCheck.Checked;
            // Any message shown earlier is cleared whenever visibility changes.
            MessageLabel.Text = StringTable.GetString113();
        }

        internal void OnOptionToggled(object? sender, EventArgs e)
        {
            ToggleDetailVisibility();
        }

        internal void OnSectionToggled(object? sender, EventArgs e)
        {
            ToggleDetailVisibility();
        }

        internal void OnDependencyToggled(object? sender, EventArgs e)
        {
            OverwriteCheck.Enabled = WriteValuesCheck.Checked;
            // Unchecking write-values also clears overwrite, so overwrite is never checked while
            // write-values is off.
            if (!WriteValuesCheck.Checked) OverwriteCheck.Checked = false;
            MessageLabel.Text = StringTable.GetString113();
        }

        internal TableLayoutPanel CreateColumnPanel(int width, params Control[] controls)
        {
            TableLayoutPanel row = new() { ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Top, BackColor = Color.Transparent, Margin = new Padding(0) };
            // The single column has the given fixed width, scaled.
            row.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ScaleValue(width)));
            row.RowCount = controls.Length;
            for (int i = 0; i < controls.Length; i++)
            {
                row.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                // Each control gets its own auto-sized row, in the order given.
                row.Controls.Add(controls[i], 0, i);
            }
            return row;
        }

        internal void ShowMessage(string message)
        {
            // The colour set here is kept when later handlers clear the text.
            MessageLabel.ForeColor = ThemeColors.DisabledColor;
            MessageLabel.Text = message;
        }

        internal void OnCancel(object? sender, EventArgs e)
        {
            // Setting DialogResult before Close lets the caller of ShowDialog see Cancel.
            OwnerForm.DialogResult = DialogResult.Cancel;
            OwnerForm.Close();
        }
    }
}
