/*
 * Lets the user tick items in a CheckedListBox and set option checkboxes, then turns that choice
 * into an ExportSettings stored in Result. A single tick refreshes the selection summary later
 * through BeginInvoke, and the bulk tick methods refresh it directly. UpdateDependentControls
 * keeps IncludeHostFamiliesCheckBox disabled and cleared while IncludeNestedTallyCheckBox is off.
 * ConfirmSelection checks the choice: on failure it shows a status message and keeps the dialog
 * open, and on success it sets Result and closes OwnerForm with OK. CancelDialog closes it with
 * Cancel instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Speech;
using App.Strings;

namespace DuplicateScan
{
    internal static partial class NestedFamiliesFilter
    {
        public const string NestedFamiliesTitle = "Nested Families";

        private sealed partial class NestedFamiliesForm
        {
            /// <summary>
            /// Multiplier used by ToPixels for every width, height and margin this form builds.
            /// </summary>
            public double PixelScale;
            public CheckedListBox ItemList;
            public Label NoteLabel;
            public Label StatusLabel;
            public Form OwnerForm;

            /// <summary>
            /// For example, 14 at scale 1.75 is 24.5, which rounds to the even 24.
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
            /// ItemCheck is raised before the list applies the new tick, which is why the summary
            /// update is deferred.
            /// </summary>
            internal void HandleItemCheck(object sender, ItemCheckEventArgs e)
            {
                // Update after it has been processed.
                ItemList.BeginInvoke(new Action(() => UpdateSelectionSummary()));
            }

            /// <summary>
            /// Ticks every index and then updates the summary once directly, so it is current on
            /// return; an empty list only triggers the update.
            /// </summary>
            internal void CheckAllItems()
            {
                for (var index = 0; index < ItemList.Items.Count; index++)
                {
                    ItemList.SetItemChecked(index, true);
                }
                UpdateSelectionSummary();
            }

            /// <summary>
            /// Clears every tick, then updates the summary once.
            /// </summary>
            internal void UncheckAllItems()
            {
                for (var index = 0; index < ItemList.Items.Count; index++)
                {
                    ItemList.SetItemChecked(index, false);
                }
                UpdateSelectionSummary();
            }

            /// <summary>
            /// Host families only go with the nested tally. Turning the tally off also clears them, so a
            /// hidden stale tick cannot be returned.
            /// </summary>
            internal void UpdateDependentControls(object sender, EventArgs e)
            {
                IncludeHostFamiliesCheckBox.Enabled = IncludeNestedTallyCheckBox.Checked;
                if (!IncludeNestedTallyCheckBox.Checked)
                {
                    IncludeHostFamiliesCheckBox.Checked = false;
                }
                StatusLabel.Text = StringTable.GetString113();
            }

            /// <summary>
            /// Builds one fixed-width column and adds each control in its own auto-sized row, in
            /// argument order.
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
            /// Sets colour and text together so a message always looks the same.
            /// </summary>
            internal void ShowStatus(string message)
            {
                StatusLabel.ForeColor = ThemeColors.DisabledColor;
                StatusLabel.Text = message;
            }

            /// <summary>
            /// Checks run in order and stop at the first failure, leaving Result unset and the
            /// dialog open. The first check is that at least one item is ticked; the second is that
            /// IncludeNestedTallyCheckBox or IncludeFamiliesInUseCheckBox is ticked.
            /// </summary>
            internal void ConfirmSelection(object sender, EventArgs e)
            {
                // Takes the text of each ticked item, using the StringTable.GetString113 text when
                // ToString returns null.
                var checkedNames = ItemList.CheckedItems.Cast<object>().Select(item => item.ToString() ?? StringTable.GetString113()).ToList();
                if (checkedNames.Count == 0)
                {
                    ShowStatus(StringTable.GetNoItemsSelectedMessage());
                    return;
                }

                if (!IncludeNestedTallyCheckBox.Checked && !IncludeFamiliesInUseCheckBox.Checked)
                {
                    ShowStatus(StringTable.GetNoOptionSelectedMessage());
                    return;
                }

                var settings = new ExportSettings();
                // When every item is ticked, an empty list is passed instead of the names. For
                // example, 4 of 4 ticked gives an empty list, while 3 of 4 gives those three
                // names.
                settings.SetCategoryNames(checkedNames.Count == ItemList.Items.Count ? new List<string>() : checkedNames);
                settings.SetIncludeLinks(IncludeLinksCheckBox.Checked);
                settings.SetIncludeAnnotationFamilies(IncludeAnnotationFamiliesCheckBox.Checked);
                settings.SetIncludeNestedTally(IncludeNestedTallyCheckBox.Checked);
                settings.SetIncludeFamiliesInUse(IncludeFamiliesInUseCheckBox.Checked);
                // Host families are ANDed with the tally again, so they cannot be true without it even if the
                // checkbox state was changed elsewhere.
                settings.SetIncludeHostFamilies(IncludeHostFamiliesCheckBox.Checked && IncludeNestedTallyCheckBox.Checked);
                // Result is assigned before DialogResult and Close, so it is already in place when
                // the caller reads it after the dialog returns.
                Result = settings;
                OwnerForm.DialogResult = DialogResult.OK;
                OwnerForm.Close();
            }

            /// <summary>
            /// Closes with Cancel and does not assign Result.
            /// </summary>
            internal void CancelDialog(object sender, EventArgs e)
            {
                OwnerForm.DialogResult = DialogResult.Cancel;
                OwnerForm.Close();
            }
        }
    }
}
