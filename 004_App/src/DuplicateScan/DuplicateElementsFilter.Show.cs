/*
 * Shows a modal dialog for choosing which categories to scan for duplicates, with scope and delete
 * options, and turns the choices into scan options. The form keeps two structures apart from the
 * visible list: every category name in its original order, and the set of ticked names. The filter
 * box rebuilds the visible list from those names, taking ticks from the set, and each tick change
 * updates the set. On OK the ticked names are read from the set, so a category hidden by the
 * filter still counts.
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
    internal static partial class DuplicateElementsFilter
    {
        /// <summary>
        /// Opens the dialog over the model's category names, all ticked. Returns the scan options
        /// and whether the duplicates are to be deleted, or null when the dialog is cancelled.
        /// </summary>
        public static (DuplicateFinder.ScanOptions Options, bool Delete)? Show(IList<string> categoryNames)
        {
            var dialog = new DuplicateElementsForm(categoryNames);
            // The using block disposes the form once ShowDialog returns, whether the dialog was
            // confirmed or cancelled.
            using (dialog.OwnerForm)
            {
                // Result and DeleteDuplicates are set only by ConfirmSelection, which also sets
                // DialogResult.OK, so they are read only on that path.
                return dialog.OwnerForm.ShowDialog() == DialogResult.OK ? (dialog.Result, dialog.DeleteDuplicates) : null;
            }
        }

        private sealed partial class DuplicateElementsForm
        {
            public DuplicateFinder.ScanOptions Result;
            public bool DeleteDuplicates;
            private readonly List<string> _names;
            private readonly HashSet<string> _ticked;

            /// <summary>
            /// Lays the dialog out in one column: the category list with its filter box, the scope
            /// options (active view, and hidden links under it), the delete option with its summary,
            /// the status line and the buttons.
            /// </summary>
            public DuplicateElementsForm(IList<string> names)
            {
                _names = names.ToList();
                // All names start ticked, matching the true passed for each item when the list is
                // first filled.
                _ticked = new HashSet<string>(_names);
                OwnerForm = FilterDialogFrame.CreateForm(DuplicateElementsTitle);
                // The scale is the form's DPI over 96; at 144 DPI it is 1.5.
                PixelScale = OwnerForm.DeviceDpiOrDefault() / 96.0;

                FilterTextBox = new TextBox { Width = ToPixels(600), ForeColor = SystemColors.WindowText, BackColor = SystemColors.Window };
                ItemList = new CheckedListBox { CheckOnClick = true, IntegralHeight = false, Width = ToPixels(600), Height = ToPixels(220), ForeColor = SystemColors.WindowText, BackColor = SystemColors.Window };
                foreach (var name in _names) ItemList.Items.Add(name, true);
                var allButton = FilterDialogFrame.CreateButton("All");
                var noneButton = FilterDialogFrame.CreateButton("None");
                // The tolerance in the note is read from a freshly built ScanOptions, so it shows
                // the default value.
                NoteLabel = CreateNoteLabel($"Elements of one category standing within {new DuplicateFinder.ScanOptions().Tolerance} mm of each other are duplicates; loaded links are compared too.");
                ActiveViewOnlyCheckBox = new CheckBox { Text = "Only elements in the active view", AutoSize = true };
                // The left margin indents this option under the active-view option it belongs to.
                HiddenLinksCheckBox = new CheckBox { Text = "Include links hidden in the active view", AutoSize = true, Margin = new Padding(ToPixels(20), 0, 0, 0) };
                DeleteCheckBox = new CheckBox { Text = "Delete the duplicates", AutoSize = true };
                SummaryLabel = CreateIndentedLabel(20);
                StatusLabel = CreateIndentedLabel(0);
                var okButton = FilterDialogFrame.CreateButton("OK");
                var cancelButton = FilterDialogFrame.CreateButton("Cancel");

                ItemList.ItemCheck += HandleItemCheck;
                // Two handlers share ItemCheck; this one keeps the ticked set in step with the
                // list.
                ItemList.ItemCheck += TrackItemCheck;
                ItemList.SelectedIndexChanged += OnSelectionChanged;
                FilterTextBox.TextChanged += ApplyFilter;
                allButton.Click += (s, e) => CheckAllItems();
                noneButton.Click += (s, e) => UncheckAllItems();
                ActiveViewOnlyCheckBox.CheckedChanged += UpdateDependentControls;
                HiddenLinksCheckBox.CheckedChanged += OnOptionChanged;
                DeleteCheckBox.CheckedChanged += OnOptionChanged;
                okButton.Click += ConfirmSelection;
                cancelButton.Click += CancelDialog;

                var listButtons = new FlowLayoutPanel { AutoSize = true, Margin = new Padding(0) };
                listButtons.Controls.AddRange(new Control[] { allButton, noneButton });
                var dialogButtons = FilterDialogFrame.CreateDialogButtons(OwnerForm, okButton, cancelButton, ToPixels(10));
                var column = CreateColumnPanel(600,
                    CreateHeadingLabel("Categories"), FilterTextBox, ItemList, listButtons, NoteLabel,
                    CreateHeadingLabel("Options"), ActiveViewOnlyCheckBox, HiddenLinksCheckBox, DeleteCheckBox, SummaryLabel,
                    StatusLabel, dialogButtons);
                FilterDialogFrame.AddColumn(OwnerForm, column, ToPixels(14));
                // Runs the active-view handler once so the controls that depend on it start in
                // line with the initial state of that box.
                UpdateDependentControls(this, EventArgs.Empty);
                RefreshSummary();
            }

            /// <summary>
            /// The ticks are kept by name, so that a category hidden by the filter keeps its tick.
            /// </summary>
            internal void TrackItemCheck(object sender, ItemCheckEventArgs e)
            {
                // ItemCheck fires before the item's state changes, so the new state comes from
                // e.NewValue. e.Index counts visible items, which the filter may have narrowed, so
                // the name is read from the list itself.
                var name = ItemList.Items[e.Index].ToString();
                if (e.NewValue == CheckState.Checked) _ticked.Add(name);
                else _ticked.Remove(name);
            }

            /// <summary>Shows only the categories whose name holds the filter text.</summary>
            internal void ApplyFilter(object sender, EventArgs e)
            {
                // An empty or blank filter matches every name, because IndexOf with an empty
                // string returns 0. The match ignores case: "duct" shows "Ducts" and "Duct
                // Fittings".
                var text = FilterTextBox.Text.Trim();
                ItemList.BeginUpdate();
                // The visible items are rebuilt rather than hidden, and each re-added item takes
                // its tick from the set.
                ItemList.Items.Clear();
                foreach (var name in _names.Where(n => n.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    ItemList.Items.Add(name, _ticked.Contains(name));
                }
                ItemList.EndUpdate();
                RefreshSummary();
            }

            /// <summary>
            /// At least one category must be ticked. When every category is ticked, an empty list
            /// is passed, meaning "all".
            /// </summary>
            internal void ConfirmSelection(object sender, EventArgs e)
            {
                // Going through the full name list keeps the original order and includes ticked
                // categories the filter is hiding.
                var names = _names.Where(_ticked.Contains).ToList();
                if (names.Count == 0)
                {
                    ShowStatus(StringTable.GetNoItemsSelectedMessage());
                    return;
                }
                Result = new DuplicateFinder.ScanOptions
                {
                    CategoryNames = names.Count == _names.Count ? new List<string>() : names,
                    UseActiveView = ActiveViewOnlyCheckBox.Checked,
                    IncludeHiddenLinks = HiddenLinksCheckBox.Checked && ActiveViewOnlyCheckBox.Checked,
                };
                DeleteDuplicates = DeleteCheckBox.Checked;
                OwnerForm.DialogResult = DialogResult.OK;
                OwnerForm.Close();
            }
        }
    }
}
