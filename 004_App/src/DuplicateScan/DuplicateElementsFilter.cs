/*
 * Supplies the controls and handlers of a themed WinForms dialog built around a CheckedListBox of
 * items and a few option checkboxes. Single ticks, bulk ticks, selection changes and option
 * changes all lead to RefreshSummary, which chooses the summary text from DeleteCheckBox and
 * resets the status label. A single tick is handled one message later through BeginInvoke, so the
 * list state is final when the summary runs. UpdateDependentControls ties HiddenLinksCheckBox to
 * ActiveViewOnlyCheckBox, and CancelDialog closes OwnerForm with a Cancel result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Speech;
using App.Strings;

namespace DuplicateScan
{
    internal static partial class DuplicateElementsFilter
    {
        public const string DuplicateElementsTitle = "Duplicate Elements";

        private sealed partial class DuplicateElementsForm
        {
            /// <summary>
            /// Multiplier that ToPixels applies to every design size. It must be set before the
            /// Create methods are used.
            /// </summary>
            public double PixelScale;
            public CheckedListBox ItemList;
            public Label NoteLabel;
            public Label SummaryLabel;
            public Label StatusLabel;
            public TextBox FilterTextBox;
            public CheckBox ActiveViewOnlyCheckBox;
            public CheckBox HiddenLinksCheckBox;
            public CheckBox DeleteCheckBox;
            public Form OwnerForm;

            /// <summary>
            /// For example, 5 at scale 1.25 is 6.25, which rounds to 6 pixels.
            /// </summary>
            internal int ToPixels(double value) => (int)Math.Round(value * PixelScale);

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

            internal Label CreateIndentedLabel(int indent) => new Label
            {
                AutoSize = true,
                // Cap the wrap width so a long result line does not grow the dialog to screen width.
                MaximumSize = new Size(ToPixels(600 - indent), 0),
                UseMnemonic = false,
                ForeColor = ThemeColors.AccentBackColor,
                Margin = new Padding(ToPixels(indent), ToPixels(4), 0, ToPixels(2)),
            };

            /// <summary>
            /// ItemCheck is raised before the list applies the new tick, so RefreshSummary is
            /// queued with BeginInvoke to run after the change has taken effect. Calling it
            /// directly here would still see the old ticks.
            /// </summary>
            internal void HandleItemCheck(object sender, ItemCheckEventArgs e)
            {
                ItemList.BeginInvoke(new Action(() => RefreshSummary()));
            }

            /// <summary>
            /// Ticks each index in turn and then refreshes the summary directly, so it is current
            /// when the method returns. With an empty list, only the refresh runs.
            /// </summary>
            internal void CheckAllItems()
            {
                for (var index = 0; index < ItemList.Items.Count; index++)
                {
                    ItemList.SetItemChecked(index, true);
                }
                RefreshSummary();
            }

            /// <summary>
            /// Mirror of CheckAllItems that clears every tick and then refreshes the summary once.
            /// </summary>
            internal void UncheckAllItems()
            {
                for (var index = 0; index < ItemList.Items.Count; index++)
                {
                    ItemList.SetItemChecked(index, false);
                }
                RefreshSummary();
            }

            /// <summary>
            /// The summary depends only on DeleteCheckBox, not on how many items are ticked. The
            /// status label is reset here, so any change clears an earlier ShowStatus message.
            /// </summary>
            internal void RefreshSummary()
            {
                SummaryLabel.Text = DeleteCheckBox.Checked ? StringTable.GetSummaryEnabledText() : StringTable.GetSummaryDisabledText();
                StatusLabel.Text = StringTable.GetString113();
            }

            internal void OnSelectionChanged(object sender, EventArgs e)
            {
                RefreshSummary();
            }

            internal void OnOptionChanged(object sender, EventArgs e)
            {
                RefreshSummary();
            }

            /// <summary>
            /// HiddenLinksCheckBox can be used only while ActiveViewOnlyCheckBox is ticked.
            /// Unticking the latter also clears it, so no disabled tick is left behind.
            /// </summary>
            internal void UpdateDependentControls(object sender, EventArgs e)
            {
                HiddenLinksCheckBox.Enabled = ActiveViewOnlyCheckBox.Checked;
                if (!ActiveViewOnlyCheckBox.Checked)
                {
                    HiddenLinksCheckBox.Checked = false;
                }
                StatusLabel.Text = StringTable.GetString113();
            }

            /// <summary>
            /// Stacks the controls in one absolute-width column with one auto-sized row each; an
            /// empty argument list gives zero rows.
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
            /// Sets the colour along with the text, so status messages share one look.
            /// </summary>
            internal void ShowStatus(string message)
            {
                StatusLabel.ForeColor = ThemeColors.DisabledColor;
                StatusLabel.Text = message;
            }

            /// <summary>
            /// Closes OwnerForm with Cancel and reads nothing from the list or checkboxes.
            /// </summary>
            internal void CancelDialog(object sender, EventArgs e)
            {
                OwnerForm.DialogResult = DialogResult.Cancel;
                OwnerForm.Close();
            }
        }
    }
}
