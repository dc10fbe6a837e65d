/*
 * Presents three CheckedListBoxes (sheets, categories and views) and a set of option checkboxes,
 * then turns the ticks into an ExportOptions stored in Result. CreateItemList builds each list
 * with all items ticked or all unticked. CreateSelectionLinks adds tick-all and tick-none links
 * that call back an update action supplied by the caller. Each list's ItemCheck handler defers its
 * own selection update with BeginInvoke, so the update sees the applied tick.
 * UpdateDependentControls ties MarkUntaggedCheckBox to TagsCheckBox. ConfirmSelection checks the
 * ticks, then sets Result and closes OwnerForm with OK, while CancelDialog closes it with Cancel.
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
        public const string SheetAnnotationsTitle = "Sheet Annotations";

        private sealed partial class SheetAnnotationsForm
        {
            /// <summary>
            /// Multiplier that ToPixels applies to every size, including the list widths and
            /// heights from CreateItemList.
            /// </summary>
            public double PixelScale;
            public CheckedListBox SheetItemList;
            public Label SheetHeaderLabel;
            public CheckedListBox CategoryItemList;
            public Label CategoryHeaderLabel;
            public CheckedListBox ViewItemList;
            public Label ViewHeaderLabel;
            public Label StatusLabel;
            public Form OwnerForm;

            /// <summary>
            /// For example, a 200-unit list height at scale 1.5 becomes 300 pixels.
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
            /// Every item is added with the same initial tick state. CheckOnClick makes one click
            /// toggle a tick instead of first selecting the row. With IntegralHeight off, the list
            /// keeps the requested height rather than snapping to whole rows. For example, height
            /// 150 at scale 1.0 gives exactly 150 pixels. The 600-unit width matches the wrap cap
            /// of unindented labels.
            /// </summary>
            internal CheckedListBox CreateItemList(int height, IEnumerable<string> items, bool isChecked)
            {
                var list = new CheckedListBox
                {
                    Width = ToPixels(600),
                    Height = ToPixels(height),
                    BackColor = ThemeColors.PrimaryBackColor,
                    ForeColor = ThemeColors.AccentTextColor,
                    BorderStyle = BorderStyle.FixedSingle,
                    CheckOnClick = true,
                    IntegralHeight = false,
                    Margin = new Padding(0, 0, 0, ToPixels(4)),
                };
                foreach (var item in items)
                {
                    list.Items.Add(item, isChecked);
                }
                return list;
            }

            /// <summary>
            /// Each link loops over the captured list and then calls onChanged once, so the caller
            /// decides which selection update runs after a bulk change. The panel places prefix
            /// note, link, prefix note and link in one row without wrapping.
            /// </summary>
            internal FlowLayoutPanel CreateSelectionLinks(CheckedListBox list, Action onChanged)
            {
                var selectAllLink = ButtonFactory.CreateLinkLabel(StringTable.GetSelectAllText(), new Action(() =>
                {
                    for (var index = 0; index < list.Items.Count; index++)
                    {
                        list.SetItemChecked(index, true);
                    }
                    onChanged();
                }));
                var selectNoneLink = ButtonFactory.CreateLinkLabel(StringTable.GetString252(), new Action(() =>
                {
                    for (var index = 0; index < list.Items.Count; index++)
                    {
                        list.SetItemChecked(index, false);
                    }
                    onChanged();
                }));
                var panel = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.LeftToRight,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    WrapContents = false,
                    BackColor = Color.Transparent,
                    Margin = new Padding(0, 0, 0, ToPixels(2)),
                };
                panel.Controls.AddRange(new Control[]
                {
                    CreateNoteLabel(StringTable.GetSelectAllPrefix()), selectAllLink,
                    CreateNoteLabel(StringTable.GetSelectNonePrefix()), selectNoneLink,
                });
                return panel;
            }

            /// <summary>
            /// ItemCheck is raised before the new tick is applied. Deferring the update with
            /// BeginInvoke lets UpdateSheetSelection read the final state; the category and view
            /// handlers below follow the same pattern.
            /// </summary>
            internal void HandleSheetItemCheck(object sender, ItemCheckEventArgs e)
            {
                // Update after it has been processed.
                SheetItemList.BeginInvoke(new Action(() => UpdateSheetSelection()));
            }

            internal void HandleCategoryItemCheck(object sender, ItemCheckEventArgs e)
            {
                // Update after it has been processed.
                CategoryItemList.BeginInvoke(new Action(() => UpdateCategorySelection()));
            }

            internal void HandleViewItemCheck(object sender, ItemCheckEventArgs e)
            {
                // Update after it has been processed.
                ViewItemList.BeginInvoke(new Action(() => UpdateViewSelection()));
            }

            /// <summary>
            /// Untagged marks only apply together with tags. Turning tags off disables and clears
            /// the untagged option and resets the status message.
            /// </summary>
            internal void UpdateDependentControls(object sender, EventArgs e)
            {
                MarkUntaggedCheckBox.Enabled = TagsCheckBox.Checked;
                if (!TagsCheckBox.Checked)
                {
                    MarkUntaggedCheckBox.Checked = false;
                }
                StatusLabel.Text = StringTable.GetString113();
            }

            /// <summary>
            /// One absolute-width column with an auto-sized row per control; for example, three
            /// controls give three rows in argument order.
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
            /// Colour and text are set together, so every status message looks alike.
            /// </summary>
            internal void ShowStatus(string message)
            {
                StatusLabel.ForeColor = ThemeColors.DisabledColor;
                StatusLabel.Text = message;
            }

            /// <summary>
            /// The first and second lists must each have at least one tick, and at least one of
            /// tags or dimensions must be ticked. The checks stop at the first failure, leaving the
            /// dialog open without a Result.
            /// </summary>
            internal void ConfirmSelection(object sender, EventArgs e)
            {
                // Each ticked entry's text, with the StringTable.GetString113 text in place of a
                // null ToString. The views list is collected here as well, but no check requires
                // any view to be ticked.
                var sheets = SheetItemList.CheckedItems.Cast<object>().Select(item => item.ToString() ?? StringTable.GetString113()).ToList();
                var categories = CategoryItemList.CheckedItems.Cast<object>().Select(item => item.ToString() ?? StringTable.GetString113()).ToList();
                var views = ViewItemList.CheckedItems.Cast<object>().Select(item => item.ToString() ?? StringTable.GetString113()).ToList();

                if (sheets.Count == 0)
                {
                    ShowStatus(StringTable.GetNoPrimarySelectedMessage());
                    return;
                }

                if (categories.Count == 0)
                {
                    ShowStatus(StringTable.GetNoSecondarySelectedMessage());
                    return;
                }

                if (!TagsCheckBox.Checked && !DimensionsCheckBox.Checked)
                {
                    ShowStatus(StringTable.GetNoOptionSelectedMessage());
                    return;
                }

                // When every entry in the sheet or category list is ticked, that list becomes
                // empty: 10 of 10 sheets gives an empty list, while 9 of 10 gives nine labels.
                // Views are passed as ticked, even when none are. The tag count and untagged
                // options are ANDed with TagsCheckBox, so with tags off both are false whatever
                // their own boxes show.
                Result = new ExportOptions
                {
                    SheetLabels = sheets.Count == SheetItemList.Items.Count ? new List<string>() : sheets,
                    CategoryNames = categories.Count == CategoryItemList.Items.Count ? new List<string>() : categories,
                    ViewNames = views,
                    IncludeHeaders = IncludeHeadersCheckBox.Checked,
                    SortRows = SortRowsCheckBox.Checked,
                    CountTagsPerCategory = TagCountCheckBox.Checked && TagsCheckBox.Checked,
                    IncludeTags = TagsCheckBox.Checked,
                    IncludeDimensions = DimensionsCheckBox.Checked,
                    MarkUntagged = MarkUntaggedCheckBox.Checked && TagsCheckBox.Checked,
                };
                // OK is set only after Result is filled, so the caller can read Result once the
                // dialog returns.
                OwnerForm.DialogResult = DialogResult.OK;
                OwnerForm.Close();
            }

            /// <summary>
            /// Closes with Cancel and leaves Result as it was.
            /// </summary>
            internal void CancelDialog(object sender, EventArgs e)
            {
                OwnerForm.DialogResult = DialogResult.Cancel;
                OwnerForm.Close();
            }
        }
    }
}
