/*
 * Supplies the control factories and event handlers for a themed WinForms dialog, with every size
 * scaled to device pixels through ToPixels. The Create methods return labels, text boxes and
 * single-column panels with theme colours and scaled margins, and the rest of the form arranges
 * them. RefreshVisibility works out what is shown and enabled from TitleCheckBox and
 * SuffixCheckBox, and both change handlers go through it. ShowStatus writes messages to
 * StatusLabel, and CancelDialog closes OwnerForm with a Cancel result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Speech;
using App.Strings;

namespace DuplicateScan
{
    internal static partial class ConnectorRescueFilter
    {
        public const string ConnectorRescueTitle = "Connector Rescue";

        private sealed partial class ConnectorRescueForm
        {
            /// <summary>
            /// Multiplier from design units to device pixels. It has to be set before any Create
            /// method runs, because every width and margin passes through ToPixels; left at zero,
            /// every scaled size comes out as 0 pixels.
            /// </summary>
            public double PixelScale;
            public TextBox TitleTextBox;
            public Label TitleNote;
            public TextBox PrefixTextBox;
            public TextBox SuffixTextBox;
            public Label SuffixNote;
            public Label TitleHeading;
            public CheckBox TitleCheckBox;
            public CheckBox SuffixCheckBox;
            public Label StatusLabel;
            public int ModeIndex;
            public TextBox DistanceTextBox;
            public TextBox SecondValueBox;
            public TextBox ThirdValueBox;
            /// <summary>
            /// The window these controls sit in. CancelDialog sets its DialogResult and closes it.
            /// </summary>
            public Form OwnerForm;

            /// <summary>
            /// Uses Math.Round's default rounding, which sends halves to the even neighbour. For
            /// example, 110 at scale 1.25 is 137.5, which becomes 138.
            /// </summary>
            internal int ToPixels(double value) => (int)Math.Round(value * PixelScale);

            /// <summary>
            /// Bold 10.5-point heading in the font family named by StringTable.GetString317.
            /// UseMnemonic is off so an ampersand in the text is shown as typed, not as an
            /// access-key marker.
            /// </summary>
            internal Label CreateHeadingLabel(string text) => new Label
            {
                Text = text,
                AutoSize = true,
                UseMnemonic = false,
                ForeColor = ThemeColors.LinkColor,
                Font = new Font(StringTable.GetString317(), 10.5f, FontStyle.Bold),
                Margin = new Padding(0, ToPixels(14), 0, ToPixels(5)),
            };

            internal Label CreateNoteLabel(string text) => new Label
            {
                Text = text,
                AutoSize = true,
                UseMnemonic = false,
                ForeColor = ThemeColors.AccentBackColor,
                Margin = new Padding(0, ToPixels(5), 0, ToPixels(2)),
            };

            /// <summary>
            /// The indent becomes the left margin and is taken off the 600-unit wrap width, so the
            /// label still ends at the same right edge as unindented content. For example, indent
            /// 20 at scale 1.0 gives a 20-pixel margin and a 580-pixel maximum width, and the zero
            /// height leaves the height unlimited.
            /// </summary>
            internal Label CreateIndentedLabel(int indent) => new Label
            {
                AutoSize = true,
                // Cap the wrap width so a long result line does not grow the dialog to screen width.
                MaximumSize = new Size(ToPixels(600 - indent), 0),
                UseMnemonic = false,
                ForeColor = ThemeColors.AccentBackColor,
                Margin = new Padding(ToPixels(indent), ToPixels(4), 0, ToPixels(2)),
            };

            internal TextBox CreateTextBox(string text)
            {
                var textBox = new TextBox { Width = ToPixels(110), Text = text };
                textBox.BorderStyle = BorderStyle.FixedSingle;
                textBox.BackColor = ThemeColors.SecondaryTextColor;
                textBox.ForeColor = ThemeColors.AccentTextColor;
                textBox.Margin = new Padding(0, 0, 0, ToPixels(4));
                return textBox;
            }

            /// <summary>
            /// Stacks the controls top to bottom in one fixed-width column, with one auto-sized row
            /// per control in argument order. For example, width 600 at scale 1.5 gives a 900-pixel
            /// column, and an empty argument list gives a panel with no rows.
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
            /// Rebuilds the visibility and enabled state from the checkboxes alone, so calling it
            /// any number of times gives the same result. The title group is shown and hidden as a
            /// unit, and the prefix box is always enabled.
            /// </summary>
            internal void RefreshVisibility()
            {
                TitleHeading.Visible = TitleCheckBox.Checked;
                TitleTextBox.Visible = TitleCheckBox.Checked;
                TitleNote.Visible = TitleCheckBox.Checked;
                PrefixTextBox.Enabled = true;
                SuffixTextBox.Enabled = SuffixCheckBox.Checked;
                // The suffix note's colour follows the suffix box's enabled state, so that it looks
                // greyed out together with that box.
                SuffixNote.ForeColor = SuffixCheckBox.Checked ? ThemeColors.AccentBackColor : ThemeColors.BorderColor;
            }

            /// <summary>
            /// Ignores the sender and event data and only re-runs RefreshVisibility, the same as
            /// OnToggleChanged.
            /// </summary>
            internal void OnOptionChanged(object sender, EventArgs e)
            {
                RefreshVisibility();
            }

            internal void OnToggleChanged(object sender, EventArgs e)
            {
                RefreshVisibility();
            }

            /// <summary>
            /// Sets the colour as well as the text, so a message looks the same whatever colour the
            /// label had before.
            /// </summary>
            internal void ShowStatus(string message)
            {
                StatusLabel.ForeColor = ThemeColors.DisabledColor;
                StatusLabel.Text = message;
            }

            /// <summary>
            /// Reads no values from the controls. The Cancel result lets the code that showed
            /// OwnerForm tell this outcome apart from the others.
            /// </summary>
            internal void CancelDialog(object sender, EventArgs e)
            {
                OwnerForm.DialogResult = DialogResult.Cancel;
                OwnerForm.Close();
            }
        }
    }
}
