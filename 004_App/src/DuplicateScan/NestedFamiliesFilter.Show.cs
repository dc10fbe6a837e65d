/*
 * Builds and runs the category filter dialog for the nested families report. It offers a ticked
 * list of family categories with All and None buttons, five report options (two of them indented
 * under the option they depend on), a status line and OK and Cancel. Show builds the form, runs it
 * modally and returns the Result only on OK. The constructor wires the list and the checkbox
 * events, then runs the dependent-control and summary updates once so the dialog opens in a
 * consistent state.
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
        /// <summary>
        /// Opens the dialog over the model's family categories, all ticked. Returns the chosen
        /// settings, or null when the dialog is cancelled.
        /// </summary>
        public static ExportSettings Show(IList<string> categoryNames)
        {
            var dialog = new NestedFamiliesForm(categoryNames);
            // Disposing the form when the modal loop ends frees it whether the dialog is accepted
            // or cancelled.
            using (dialog.OwnerForm)
            {
                // On cancel or close, Result is never read and the caller gets null.
                return dialog.OwnerForm.ShowDialog() == DialogResult.OK ? dialog.Result : null;
            }
        }

        private sealed partial class NestedFamiliesForm
        {
            public ExportSettings Result;
            public CheckBox IncludeNestedTallyCheckBox;
            public CheckBox IncludeHostFamiliesCheckBox;
            public CheckBox IncludeFamiliesInUseCheckBox;
            public CheckBox IncludeAnnotationFamiliesCheckBox;
            public CheckBox IncludeLinksCheckBox;

            /// <summary>
            /// Lays the dialog out in one column: the category list with its summary, the report
            /// options (the nested tally, and its host families under it; the family list, and its
            /// annotation and detail families), the linked models option, the status line and the
            /// buttons. The options start from the settings' defaults.
            /// </summary>
            public NestedFamiliesForm(IList<string> names)
            {
                // A fresh settings object supplies the initial tick of each report option.
                var defaults = new ExportSettings();
                OwnerForm = FilterDialogFrame.CreateForm(NestedFamiliesTitle);
                // Device DPI over 96: a 144 DPI screen gives 1.5, and 96 gives 1.
                PixelScale = OwnerForm.DeviceDpiOrDefault() / 96.0;

                // Without IntegralHeight, the list keeps its exact height instead of snapping to
                // whole rows. CheckOnClick toggles an item on its first click.
                ItemList = new CheckedListBox { CheckOnClick = true, IntegralHeight = false, Width = ToPixels(600), Height = ToPixels(180), ForeColor = SystemColors.WindowText, BackColor = SystemColors.Window };
                // Every category starts ticked.
                foreach (var name in names) ItemList.Items.Add(name, true);
                var allButton = FilterDialogFrame.CreateButton("All");
                var noneButton = FilterDialogFrame.CreateButton("None");
                NoteLabel = CreateNoteLabel(StringTable.GetString113());
                IncludeNestedTallyCheckBox = new CheckBox { Text = "Nested families, counted with their host families", AutoSize = true, Checked = defaults.GetIncludeNestedTally() };
                // The left margin indents this option under the nested tally it depends on.
                IncludeHostFamiliesCheckBox = new CheckBox { Text = "List the host families of each nested family", AutoSize = true, Checked = defaults.GetIncludeHostFamilies(), Margin = new Padding(ToPixels(20), 0, 0, 0) };
                IncludeFamiliesInUseCheckBox = new CheckBox { Text = "Families in use, with their instance counts", AutoSize = true, Checked = defaults.GetIncludeFamiliesInUse() };
                // Indented under the families-in-use option in the same way.
                IncludeAnnotationFamiliesCheckBox = new CheckBox { Text = "Annotation and detail families too", AutoSize = true, Checked = defaults.GetIncludeAnnotationFamilies(), Margin = new Padding(ToPixels(20), 0, 0, 0) };
                IncludeLinksCheckBox = new CheckBox { Text = "Include loaded linked models", AutoSize = true, Checked = defaults.GetIncludeLinks() };
                StatusLabel = CreateIndentedLabel(0);
                var okButton = FilterDialogFrame.CreateButton("OK");
                var cancelButton = FilterDialogFrame.CreateButton("Cancel");

                ItemList.ItemCheck += HandleItemCheck;
                allButton.Click += (s, e) => CheckAllItems();
                noneButton.Click += (s, e) => UncheckAllItems();
                // Only the two parent options drive the state of their dependents.
                IncludeNestedTallyCheckBox.CheckedChanged += UpdateDependentControls;
                IncludeFamiliesInUseCheckBox.CheckedChanged += UpdateDependentControls;
                okButton.Click += ConfirmSelection;
                cancelButton.Click += CancelDialog;

                var listButtons = new FlowLayoutPanel { AutoSize = true, Margin = new Padding(0) };
                listButtons.Controls.AddRange(new Control[] { allButton, noneButton });
                var dialogButtons = FilterDialogFrame.CreateDialogButtons(OwnerForm, okButton, cancelButton, ToPixels(10));
                var column = CreateColumnPanel(600,
                    CreateHeadingLabel("Family categories"), ItemList, listButtons, NoteLabel,
                    CreateHeadingLabel("Report"), IncludeNestedTallyCheckBox, IncludeHostFamiliesCheckBox, IncludeFamiliesInUseCheckBox, IncludeAnnotationFamiliesCheckBox, IncludeLinksCheckBox,
                    StatusLabel, dialogButtons);
                FilterDialogFrame.AddColumn(OwnerForm, column, ToPixels(14));
                // Called by hand once, because CheckedChanged fires only on a change and the
                // defaults were set before the handler was attached.
                UpdateDependentControls(this, EventArgs.Empty);
                UpdateSelectionSummary();
            }

            /// <summary>
            /// Shows how many of the categories are ticked, and clears an earlier validation
            /// message.
            /// </summary>
            internal void UpdateSelectionSummary()
            {
                // For example, "12 of 15 categories ticked." Both counts come straight from the
                // list.
                NoteLabel.Text = $"{ItemList.CheckedItems.Count} of {ItemList.Items.Count} categories ticked.";
                // Clears any message left by an earlier check, so a fresh tick does not keep
                // showing a stale error.
                StatusLabel.Text = StringTable.GetString113();
            }
        }
    }
}
