using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Strings;

namespace App.Speech;

internal static partial class SheetSelectionDialog
{
    /// <summary>
    /// Shows the dialog for the picked elements, listing the sheets by their labels; returns the
    /// choices it was confirmed with, or null when it is cancelled or closed.
    /// </summary>
    public static ExportOptions2 Show(IWin32Window owner, IList<string> sheetLabels, int elementCount)
    {
        using var form = new Form
        {
            Text = SheetSelectionCaption, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
            MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            BackColor = ThemeColors.AccentTextColor,
        };
        using var graphics = form.CreateGraphics();
        var defaults = new ExportOptions2();
        var dialog = new SheetSelectionForm { ScaleFactor = graphics.DpiX / 96.0, OwnerForm = form };
        CheckBox Check(string text, bool on, EventHandler changed)
        {
            var box = new CheckBox { Text = text, Checked = on, AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.LinkColor };
            box.CheckedChanged += changed;
            return box;
        }
        dialog.HeaderLabel = dialog.CreateHeadingLabel($"{elementCount} element(s) picked");
        dialog.HiddenCheck = Check("Also count elements on a placed plan's level that the plan does not show", defaults.GetIncludeHidden(), dialog.OnOptionToggled);
        dialog.LinksCheck = Check("Also look for picked linked models", defaults.GetIncludeLinks(), dialog.OnOptionToggled);
        dialog.StatusLabel = dialog.CreateIndentedLabel(0);
        dialog.SelectedOnlyCheck = Check("Only the sheets checked below", false, dialog.OnSectionToggled);
        dialog.SheetList = new CheckedListBox
        {
            Width = dialog.ScaleValue(600), Height = dialog.ScaleValue(160), CheckOnClick = true, IntegralHeight = false,
            BackColor = ThemeColors.PrimaryBackColor, ForeColor = ThemeColors.AccentTextColor, BorderStyle = BorderStyle.FixedSingle,
        };
        dialog.SheetList.Items.AddRange(sheetLabels.Cast<object>().ToArray());
        dialog.SheetList.ItemCheck += dialog.OnItemCheck;
        dialog.SheetList.SelectedIndexChanged += dialog.OnSelectionChanged;
        dialog.SelectAllLink = ButtonFactory.CreateLinkLabel(StringTable.GetSelectAllText(), dialog.SelectAllItems);
        dialog.SelectNoneLink = ButtonFactory.CreateLinkLabel(StringTable.GetString252(), dialog.ClearAllItems);
        var links = new FlowLayoutPanel { AutoSize = true, WrapContents = false, BackColor = Color.Transparent };
        links.Controls.AddRange([dialog.SelectAllLink, dialog.SelectNoneLink]);
        dialog.TitlesCheck = Check("Sheet names after their numbers", defaults.GetIncludeTitles(), dialog.OnOptionToggled);
        dialog.RevisionsCheck = Check("Current revision of each sheet", defaults.GetIncludeRevisions(), dialog.OnDependencyToggled);
        dialog.LegendCheck = Check("Legend of the marks in the report", defaults.GetShowLegend(), dialog.OnOptionToggled);
        dialog.LegendCheck.Margin = new Padding(dialog.ScaleValue(20), dialog.ScaleValue(3), 0, dialog.ScaleValue(3));
        dialog.SortByNameCheck = Check("Sheets in order of their names (else of their numbers)", defaults.GetSortByName(), dialog.OnOptionToggled);
        dialog.MessageLabel = dialog.CreateIndentedLabel(0);

        var ok = ButtonFactory.CreateButton(DialogResult.OK.ToString(), true, dialog.ScaleValue);
        ok.Click += dialog.OnConfirm;
        var cancel = ButtonFactory.CreateButton(DialogResult.Cancel.ToString(), false, dialog.ScaleValue);
        cancel.Click += dialog.OnCancel;
        var buttons = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0, dialog.ScaleValue(10), 0, 0) };
        buttons.Controls.AddRange([ok, cancel]);
        var stack = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(dialog.ScaleValue(12)) };
        stack.Controls.AddRange([
            dialog.HeaderLabel, dialog.CreateBodyLabel("Each is looked for in the views placed on the sheets."),
            dialog.CreateHeadingLabel("Search"), dialog.HiddenCheck, dialog.LinksCheck, dialog.StatusLabel,
            dialog.CreateHeadingLabel("Sheets"), dialog.SelectedOnlyCheck, dialog.SheetList, links,
            dialog.CreateHeadingLabel("Report"), dialog.TitlesCheck, dialog.RevisionsCheck, dialog.LegendCheck, dialog.SortByNameCheck,
            dialog.MessageLabel, buttons]);
        form.Controls.Add(stack);
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        dialog.RefreshState();
        form.ShowDialog(owner);
        return dialog.Result;
    }
}
