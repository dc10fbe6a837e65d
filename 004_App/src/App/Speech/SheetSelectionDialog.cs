/*
 * Builds the sheet-selection dialog: DPI-scaled label and panel factories, a checked list of sheet
 * names with select-all and select-none links, and option check boxes. Each toggle handler runs
 * RefreshState, which picks the status text from the links and hidden boxes and enables the list
 * and its links only while selected-only is checked. OnConfirm checks the choices, fills an
 * ExportOptions2 through its setters, stores it in Result and closes the owner form with OK.
 * OnCancel closes it with Cancel. ScaleFactor must be set before controls are built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Strings;

namespace App.Speech;

internal static partial class SheetSelectionDialog
{
    public const string SheetSelectionCaption = "On Which Sheet";

    [Serializable]
    private sealed class SheetItemTextSelector
    {
        /// <summary>
        /// Filled on the first confirm and reused afterwards.
        /// </summary>
        public static Func<object, string>? ItemTextFunc;
        public static readonly SheetItemTextSelector Instance = new();

        internal string ToItemText(object item)
        {
            // Uses a string-table text if ToString returns null.
            return item.ToString() ?? StringTable.GetString113();
        }
    }

    private sealed partial class SheetSelectionForm
    {
        public double ScaleFactor;
        public CheckedListBox SheetList;
        public Label HeaderLabel;
        public Label StatusLabel;
        public LinkLabel SelectAllLink;
        public LinkLabel SelectNoneLink;
        public Label MessageLabel;
        public Form OwnerForm;
        public CheckBox HiddenCheck;
        public CheckBox LinksCheck;
        public CheckBox SelectedOnlyCheck;
        public CheckBox TitlesCheck;
        public CheckBox RevisionsCheck;
        public CheckBox SortByNameCheck;
        public CheckBox LegendCheck;
        public ExportOptions2 Result;

        internal void UpdateStatus() => RefreshState();

        internal int ScaleValue(double value)
        {
            // Halves round to even: with ScaleFactor 1.5, 3 gives 4 and 5 gives 8.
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
            // With indent 40 the label wraps at 560 units and starts 40 units in.
            return new Label { AutoSize = true, MaximumSize = new Size(ScaleValue(600 - indent), 0), UseMnemonic = false, ForeColor = ThemeColors.AccentBackColor, Margin = new Padding(ScaleValue(indent), ScaleValue(4), 0, ScaleValue(2)) };
        }

        internal void OnItemCheck(object? sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the checked state changes, so the refresh is posted to run
            // after it.
            SheetList.BeginInvoke(new Action(UpdateStatus));
        }

        internal void SelectAllItems()
        {
            for (int i = 0; i < SheetList.Items.Count; i++) SheetList.SetItemChecked(i, true);
            // Refreshes once, after every item has been set.
            UpdateStatus();
        }

        internal void ClearAllItems()
        {
            for (int i = 0; i < SheetList.Items.Count; i++) SheetList.SetItemChecked(i, false);
            UpdateStatus();
        }

        internal void RefreshState()
        {
            // Links takes precedence over hidden; the none text appears only when both are off.
            StatusLabel.Text = LinksCheck.Checked
                ? StringTable.GetSheetLinksText()
                : HiddenCheck.Checked ? StringTable.GetSheetHiddenText() : StringTable.GetSheetNoneText();
            bool namedSheets = SelectedOnlyCheck.Checked;
            SheetList.Enabled = namedSheets;
            // While selected-only is off, the list keeps its checks but cannot be edited.
            SelectAllLink.Enabled = SelectNoneLink.Enabled = namedSheets;
            // Any earlier validation message is cleared on every refresh.
            MessageLabel.Text = StringTable.GetString113();
        }

        internal void OnOptionToggled(object? sender, EventArgs e)
        {
            RefreshState();
        }

        internal void OnSectionToggled(object? sender, EventArgs e)
        {
            RefreshState();
        }

        internal void OnSelectionChanged(object? sender, EventArgs e)
        {
            RefreshState();
        }

        internal void OnDependencyToggled(object? sender, EventArgs e)
        {
            LegendCheck.Enabled = RevisionsCheck.Checked;
            // Unchecking revisions also clears the legend box, so the legend is never on without
            // revisions.
            if (!RevisionsCheck.Checked) LegendCheck.Checked = false;
            MessageLabel.Text = StringTable.GetString113();
        }

        internal TableLayoutPanel CreateColumnPanel(int width, params Control[] controls)
        {
            TableLayoutPanel row = new()
            {
                ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Top, BackColor = Color.Transparent, Margin = new Padding(0)
            };
            // One fixed-width scaled column; each control below gets its own auto-sized row.
            row.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ScaleValue(width)));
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
            // The colour stays set when a later refresh clears the text.
            MessageLabel.ForeColor = ThemeColors.DisabledColor;
            MessageLabel.Text = message;
        }

        internal void OnConfirm(object? sender, EventArgs e)
        {
            List<string> selectedSheets = SheetList.CheckedItems.Cast<object>().Select(SheetItemTextSelector.ItemTextFunc ??= new Func<object, string>(SheetItemTextSelector.Instance.ToItemText)).ToList();
            // The dialog stays open with a message and Result unset: first when selected-only is
            // on with nothing checked, then when neither revisions nor sort-by-name is on.
            if (SelectedOnlyCheck.Checked && selectedSheets.Count == 0) { ShowMessage(StringTable.GetSheetEmptySelectionText()); return; }
            if (!RevisionsCheck.Checked && !SortByNameCheck.Checked) { ShowMessage(StringTable.GetSheetNoActionText()); return; }
            ExportOptions2 options = new();
            options.SetIncludeHidden(HiddenCheck.Checked);
            options.SetIncludeLinks(LinksCheck.Checked);
            // Names are passed only when selected-only is on, whatever is checked: with it off and
            // 3 sheets checked, the list is empty.
            options.SetSelectedNames(SelectedOnlyCheck.Checked ? selectedSheets : new List<string>());
            options.SetIncludeTitles(TitlesCheck.Checked);
            options.SetIncludeRevisions(RevisionsCheck.Checked);
            options.SetSortByName(SortByNameCheck.Checked);
            // Tied to revisions again so that Result never holds a legend without revisions.
            options.SetShowLegend(LegendCheck.Checked && RevisionsCheck.Checked);
            Result = options;
            // DialogResult is set before Close so that the caller of ShowDialog reads OK.
            OwnerForm.DialogResult = DialogResult.OK;
            OwnerForm.Close();
        }

        internal void OnCancel(object? sender, EventArgs e)
        {
            OwnerForm.DialogResult = DialogResult.Cancel;
            OwnerForm.Close();
        }
    }
}
