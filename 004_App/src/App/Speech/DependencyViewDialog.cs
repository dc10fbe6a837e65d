/*
 * Builds the view-dependencies dialog: DPI-scaled label and panel factories, a checked list of
 * sheet names with select-all and select-none, and option check boxes. Every toggle handler routes
 * to RefreshState, which rewrites the status and detail texts and enables the sheet list, its
 * links and the schedule and exclude boxes only while the sheets box is checked. OnConfirm checks
 * the choices, packs them into an ExportOptions kept in Result, and closes the owner form with OK.
 * OnCancel closes it with Cancel. ScaleFactor has to be set before any control is made, since
 * every size goes through ScaleValue.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Strings;

namespace App.Speech;

internal static partial class DependencyViewDialog
{
    public const string ViewDependenciesCaption = "View Dependencies";

    [Serializable]
    private sealed class ItemTextSelector
    {
        /// <summary>
        /// Filled on the first confirm with a delegate to Instance.ToItemText and reused on later
        /// confirms.
        /// </summary>
        public static Func<object, string>? ItemTextFunc;
        public static readonly ItemTextSelector Instance = new();

        internal string ToItemText(object item)
        {
            return item.ToString() ?? StringTable.GetString113();
        }
    }

    private sealed partial class DependencyDialogForm
    {
        public double ScaleFactor;
        public CheckedListBox SheetList;
        public Label HeaderLabel;
        public Label StatusLabel;
        public LinkLabel SelectAllLink;
        public LinkLabel SelectNoneLink;
        public Label DetailLabel;
        public Label MessageLabel;
        public Form OwnerForm;
        public CheckBox SheetsCheck;
        public CheckBox DependentsCheck;
        public CheckBox SchedulesCheck;
        public CheckBox ExcludeCheck;
        public CheckBox LegendsCheck;
        public CheckBox DetailsCheck;
        public CheckBox TemplatesCheck;
        public ExportOptions Result;

        internal void UpdateStatus() => RefreshState();

        internal int ScaleValue(double value)
        {
            // Math.Round rounds halves to even: with ScaleFactor 1.5, 3 gives 4.5 and so 4, and 5
            // gives 7.5 and so 8.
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
            // The wrap width shrinks by the indent: with indent 20 the text wraps at 580 units and
            // starts 20 units in; a height limit of 0 lets the label grow downward.
            return new Label { AutoSize = true, MaximumSize = new Size(ScaleValue(600 - indent), 0), UseMnemonic = false, ForeColor = ThemeColors.AccentBackColor, Margin = new Padding(ScaleValue(indent), ScaleValue(4), 0, ScaleValue(2)) };
        }

        internal void OnItemCheck(object? sender, ItemCheckEventArgs e)
        {
            // ItemCheck is raised before the item's checked state changes, so the refresh is
            // posted to run after the new state is in place.
            SheetList.BeginInvoke(new Action(UpdateStatus));
        }

        internal void SelectAllItems()
        {
            for (int i = 0; i < SheetList.Items.Count; i++) SheetList.SetItemChecked(i, true);
            // One refresh after the loop, so the status shows the final state.
            UpdateStatus();
        }

        internal void ClearAllItems()
        {
            for (int i = 0; i < SheetList.Items.Count; i++) SheetList.SetItemChecked(i, false);
            UpdateStatus();
        }

        internal void RefreshState()
        {
            // The sheets box wins over the dependents box; the third text is shown only when
            // neither is checked.
            StatusLabel.Text = SheetsCheck.Checked
                ? StringTable.GetSheetsSelectedText()
                : DependentsCheck.Checked ? StringTable.GetViewsSelectedText() : StringTable.GetNoneSelectedText();
            bool listEnabled = SheetsCheck.Checked;
            SheetList.Enabled = listEnabled;
            // While the sheets box is off, these controls keep their values but cannot be changed.
            SelectAllLink.Enabled = SelectNoneLink.Enabled = listEnabled;
            SchedulesCheck.Enabled = listEnabled;
            ExcludeCheck.Enabled = listEnabled;
            DetailLabel.Text = listEnabled ? StringTable.GetListEnabledText() : StringTable.GetListDisabledText();
            // Each refresh clears any earlier validation message.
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
            // Templates can only be on while legends is on; unchecking legends also clears
            // templates.
            TemplatesCheck.Enabled = LegendsCheck.Checked;
            if (!LegendsCheck.Checked) TemplatesCheck.Checked = false;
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
                row.Controls.Add(controls[i], 0, i);
            }
            return row;
        }

        internal void ShowMessage(string message)
        {
            MessageLabel.ForeColor = ThemeColors.DisabledColor;
            MessageLabel.Text = message;
        }

        internal void OnConfirm(object? sender, EventArgs e)
        {
            List<string> selectedItems = SheetList.CheckedItems.Cast<object>().Select(ItemTextSelector.ItemTextFunc ??= new Func<object, string>(ItemTextSelector.Instance.ToItemText)).ToList();
            // The dialog stays open with a message and Result unset: first when sheets is on but
            // nothing is checked, then when neither legends nor details is on.
            if (SheetsCheck.Checked && selectedItems.Count == 0) { ShowMessage(StringTable.GetEmptySelectionText()); return; }
            if (!LegendsCheck.Checked && !DetailsCheck.Checked) { ShowMessage(StringTable.GetNoActionText()); return; }
            ExportOptions options = new();
            options.IncludeSheets = SheetsCheck.Checked;
            options.IncludeViews = DependentsCheck.Checked;
            // With every sheet checked the names list is left empty: 5 of 5 checked gives an empty
            // list, 3 of 5 gives those 3 names.
            options.SheetNames = selectedItems.Count != SheetList.Items.Count ? selectedItems : new List<string>();
            options.PlacedOnly = ExcludeCheck.Checked;
            options.IncludeSchedules = SchedulesCheck.Checked;
            options.IncludeLegends = LegendsCheck.Checked;
            options.IncludeDetails = DetailsCheck.Checked;
            // Tied to legends again so that Result never holds templates without legends.
            options.IncludeTemplates = TemplatesCheck.Checked && LegendsCheck.Checked;
            Result = options;
            // Setting DialogResult before Close lets the caller of ShowDialog read OK.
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
