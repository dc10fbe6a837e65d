/*
 * Shows a modal export dialog that lists sheets, annotated-element categories and views, and
 * returns the chosen options. Show builds a SheetAnnotationsForm wrapper, runs its OwnerForm
 * modally and hands back whatever the OK path left in Result. The constructor wires the list
 * ItemCheck handlers, the Tags box and the buttons before laying out the column. Only then does it
 * fill the three headings and sync the dependent boxes, because the headings count the list items.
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
    internal static partial class SheetAnnotationsFilter
    {
        /// <summary>
        /// Opens the dialog over the sheets and categories (all ticked) and the placed views (none
        /// ticked). Returns the options, or null when the dialog is cancelled.
        /// </summary>
        public static ExportOptions Show(IList<string> sheets, IList<string> categories, IList<string> views)
        {
            var dialog = new SheetAnnotationsForm(sheets, categories, views);
            // Disposing the form here also covers a cancelled dialog; Result is a field of the
            // wrapper, not of the form, so it can still be read.
            using (dialog.OwnerForm)
            {
                // ShowDialog blocks until the form closes, and any result other than OK, such as
                // Cancel or the close box, gives null.
                return dialog.OwnerForm.ShowDialog() == DialogResult.OK ? dialog.Result : null;
            }
        }

        private sealed partial class SheetAnnotationsForm
        {
            /// <summary>
            /// Null until the OK path sets it; Show returns it only when the dialog ends with OK.
            /// </summary>
            public ExportOptions Result;
            /// <summary>
            /// The option boxes are fields rather than locals so the handlers and the confirm step
            /// can read them after construction.
            /// </summary>
            public CheckBox TagsCheckBox;
            public CheckBox MarkUntaggedCheckBox;
            public CheckBox TagCountCheckBox;
            public CheckBox DimensionsCheckBox;
            public CheckBox IncludeHeadersCheckBox;
            public CheckBox SortRowsCheckBox;

            /// <summary>
            /// Lays the dialog out in one column: the sheets, the categories of the annotated
            /// elements and the views drawn on their own, each with its select links; then the
            /// options (tags, with the untagged marks and the per-category count under them;
            /// dimensions; table headings; sorting), the status line and the buttons.
            /// </summary>
            public SheetAnnotationsForm(IList<string> sheets, IList<string> categories, IList<string> views)
            {
                OwnerForm = FilterDialogFrame.CreateForm(SheetAnnotationsTitle);
                // The ratio of the form's DPI to 96, for example 1.5 at 144 DPI.
                PixelScale = OwnerForm.DeviceDpiOrDefault() / 96.0;

                // The headings start empty; UpdateSheetSelection and the other two update methods
                // at the end of the constructor fill in their text and counts.
                SheetHeaderLabel = CreateHeadingLabel(string.Empty);
                SheetItemList = CreateItemList(140, sheets, true);
                CategoryHeaderLabel = CreateHeadingLabel(string.Empty);
                CategoryItemList = CreateItemList(110, categories, true);
                ViewHeaderLabel = CreateHeadingLabel(string.Empty);
                ViewItemList = CreateItemList(80, views, false);
                TagsCheckBox = new CheckBox { Text = "Tags", AutoSize = true, Checked = true };
                // The left margin indents this box, and the next one, under Tags, which controls
                // them through UpdateDependentControls.
                MarkUntaggedCheckBox = new CheckBox { Text = "Mark the elements left untagged", AutoSize = true, Checked = true, Margin = new Padding(ToPixels(20), 0, 0, 0) };
                TagCountCheckBox = new CheckBox { Text = "Count the tags per category", AutoSize = true, Checked = true, Margin = new Padding(ToPixels(20), 0, 0, 0) };
                DimensionsCheckBox = new CheckBox { Text = "Dimensions", AutoSize = true, Checked = true };
                IncludeHeadersCheckBox = new CheckBox { Text = "Column headings in the tables", AutoSize = true, Checked = true };
                // The only option left unticked at start.
                SortRowsCheckBox = new CheckBox { Text = "Sort the rows by element", AutoSize = true };
                StatusLabel = CreateIndentedLabel(0);
                var okButton = ButtonFactory.CreateButton("OK", true, v => ToPixels(v));
                var cancelButton = ButtonFactory.CreateButton("Cancel", false, v => ToPixels(v));

                // WinForms raises ItemCheck before the list updates its checked items, so
                // CheckedItems inside a handler still holds the old count.
                SheetItemList.ItemCheck += HandleSheetItemCheck;
                CategoryItemList.ItemCheck += HandleCategoryItemCheck;
                ViewItemList.ItemCheck += HandleViewItemCheck;
                // Only Tags is watched, since it is the one box that others depend on.
                TagsCheckBox.CheckedChanged += UpdateDependentControls;
                okButton.Click += ConfirmSelection;
                cancelButton.Click += CancelDialog;

                var dialogButtons = FilterDialogFrame.CreateDialogButtons(OwnerForm, okButton, cancelButton, ToPixels(10));
                // Transparent so the button row shows the column's background.
                dialogButtons.BackColor = Color.Transparent;
                // The arguments run top to bottom; "Options" is the only heading whose text never
                // changes.
                var column = CreateColumnPanel(600,
                    SheetHeaderLabel, SheetItemList, CreateSelectionLinks(SheetItemList, UpdateSheetSelection),
                    CategoryHeaderLabel, CategoryItemList, CreateSelectionLinks(CategoryItemList, UpdateCategorySelection),
                    ViewHeaderLabel, ViewItemList, CreateSelectionLinks(ViewItemList, UpdateViewSelection),
                    CreateHeadingLabel("Options"), TagsCheckBox, MarkUntaggedCheckBox, TagCountCheckBox, DimensionsCheckBox,
                    IncludeHeadersCheckBox, SortRowsCheckBox, StatusLabel, dialogButtons);
                FilterDialogFrame.AddColumn(OwnerForm, column, ToPixels(14));
                UpdateSheetSelection();
                UpdateCategorySelection();
                UpdateViewSelection();
                // CheckedChanged fires only on a change, and Tags starts ticked. Without this
                // call, the dependent boxes would never be synced to their starting state.
                UpdateDependentControls(this, EventArgs.Empty);
            }

            /// <summary>
            /// Passed to CreateSelectionLinks as the callback, so the heading is recounted after
            /// the links change the ticks.
            /// </summary>
            internal void UpdateSheetSelection() => UpdateHeader(SheetHeaderLabel, "Sheets", SheetItemList);

            internal void UpdateCategorySelection() => UpdateHeader(CategoryHeaderLabel, "Categories of the annotated elements", CategoryItemList);

            internal void UpdateViewSelection() => UpdateHeader(ViewHeaderLabel, "Views drawn on their own", ViewItemList);

            /// <summary>The list's heading with how many of its items are ticked.</summary>
            private static void UpdateHeader(Label header, string text, CheckedListBox list)
            {
                // For example, "Sheets (3 of 12)"; an empty list reads "(0 of 0)".
                header.Text = $"{text} ({list.CheckedItems.Count} of {list.Items.Count})";
            }
        }
    }
}
