/*
 * Supplies the control factories and handlers for a themed WinForms dialog built from drop-down
 * lists, a text box and checkboxes, with every size scaled through ToPixels. The drop-down lists
 * are filled by PopulateComboBoxes, which OnShown calls, rather than when the controls are
 * created. UpdateDependentControls ties FlexDuctsCheckBox to FittingsCheckBox and resets the
 * status text. ShowStatus reports messages, and CancelDialog closes OwnerForm with a Cancel
 * result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Speech;
using App.Strings;

namespace DuplicateScan
{
    internal static partial class DuctWeightFilter
    {
        public const string DuctWeightTitle = "Duct Weight";

        private sealed partial class DuctWeightForm
        {
            /// <summary>
            /// Multiplier applied by ToPixels to every design size; at its default of zero, every
            /// scaled size is 0 pixels.
            /// </summary>
            public double PixelScale;
            public ComboBox MaterialComboBox;
            public ComboBox GaugeComboBox;
            public ComboBox GroupingComboBox;
            public TextBox WasteTextBox;
            public Label HeaderLabel;
            public Label StatusLabel;
            public Form OwnerForm;

            /// <summary>
            /// Rounds the scaled value to the nearest integer; for example, 14 at scale 1.5 is
            /// exactly 21.
            /// </summary>
            internal int ToPixels(double value) => (int)Math.Round(value * PixelScale);

            internal Label CreateHeadingLabel(string text)
                => new Label
                {
                    Text = text,
                    AutoSize = true,
                    UseMnemonic = false,
                    ForeColor = ThemeColors.LinkColor,
                    Font = new Font(StringTable.GetString317(), 10.5f, FontStyle.Bold),
                    Margin = new Padding(0, ToPixels(14), 0, ToPixels(5)),
                };

            internal Label CreateNoteLabel(string text)
                => new Label
                {
                    Text = text,
                    AutoSize = true,
                    UseMnemonic = false,
                    ForeColor = ThemeColors.AccentBackColor,
                    Margin = new Padding(0, ToPixels(5), 0, ToPixels(2)),
                };

            /// <summary>
            /// Wrap width is 600 units minus the indent, so with indent 30 at scale 1.0 the text
            /// wraps at 570 pixels after a 30-pixel left margin.
            /// </summary>
            internal Label CreateIndentedLabel(int indent)
                => new Label
                {
                    AutoSize = true,
                    MaximumSize = new Size(ToPixels(600 - indent), 0),
                    UseMnemonic = false,
                    ForeColor = ThemeColors.AccentBackColor,
                    Margin = new Padding(ToPixels(indent), ToPixels(4), 0, ToPixels(2)),
                };

            /// <summary>
            /// DropDownList lets the user pick only listed entries. With IntegralHeight off, the
            /// drop-down keeps its 300-unit height instead of being trimmed to fit whole items.
            /// </summary>
            internal ComboBox CreateComboBox(int width)
                => new ComboBox
                {
                    DropDownStyle = ComboBoxStyle.DropDownList,
                    Width = ToPixels(width),
                    FlatStyle = FlatStyle.Flat,
                    BackColor = ThemeColors.PrimaryBackColor,
                    ForeColor = ThemeColors.AccentTextColor,
                    IntegralHeight = false,
                    DropDownHeight = ToPixels(300),
                    Margin = new Padding(0, 0, 0, ToPixels(4)),
                };

            /// <summary>
            /// Run as a Shown handler, this fills the lists after the window is first displayed, so
            /// the combo boxes stay empty until then.
            /// </summary>
            internal void OnShown(object sender, EventArgs e)
            {
                PopulateComboBoxes();
            }

            /// <summary>
            /// FlexDuctsCheckBox can be used only while FittingsCheckBox is ticked. Unticking
            /// fittings also clears it, so a disabled box is never left ticked, and the status
            /// label goes back to the StringTable.GetString113 text.
            /// </summary>
            internal void UpdateDependentControls(object sender, EventArgs e)
            {
                FlexDuctsCheckBox.Enabled = FittingsCheckBox.Checked;
                if (!FittingsCheckBox.Checked)
                {
                    FlexDuctsCheckBox.Checked = false;
                }
                StatusLabel.Text = StringTable.GetString113();
            }

            /// <summary>
            /// One fixed-width column with an auto-sized row per control, in argument order; width
            /// 300 at scale 2.0 gives a 600-pixel column.
            /// </summary>
            internal TableLayoutPanel CreateColumnPanel(int width, params Control[] controls)
            {
                var panel = new TableLayoutPanel
                {
                    ColumnCount = 1,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Dock = DockStyle.Top,
                    BackColor = Color.Transparent,
                    Margin = new Padding(0),
                };
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ToPixels(width)));
                panel.RowCount = controls.Length;
                for (var row = 0; row < controls.Length; row++)
                {
                    panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    panel.Controls.Add(controls[row], 0, row);
                }
                return panel;
            }

            /// <summary>
            /// The colour is set on every call, so each message appears in the same colour.
            /// </summary>
            internal void ShowStatus(string message)
            {
                StatusLabel.ForeColor = ThemeColors.DisabledColor;
                StatusLabel.Text = message;
            }

            /// <summary>
            /// Closes OwnerForm with Cancel without reading any control values.
            /// </summary>
            internal void CancelDialog(object sender, EventArgs e)
            {
                OwnerForm.DialogResult = DialogResult.Cancel;
                OwnerForm.Close();
            }
        }
    }
}
