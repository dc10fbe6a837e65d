/*
 * Builds the sheet selection dialog for picked elements and returns what it was confirmed with.
 * Show makes the form through DialogFrame and a SheetSelectionForm that holds the controls and DPI
 * scale. It takes the starting check values from a new ExportOptions2 and lays the controls out in
 * Search, Sheets and Report sections. Each check and list event is routed to the form's handlers.
 * Show returns whatever Result holds once the modal loop ends, so only the confirm handler should
 * fill it.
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
    /// <summary>
    /// Shows the dialog for the picked elements, listing the sheets by their labels; returns the
    /// choices it was confirmed with, or null when it is cancelled or closed.
    /// </summary>
    public static ExportOptions2 Show(IWin32Window owner, IList<string> sheetLabels, int elementCount)
    {
        using var form = DialogFrame.CreateForm(SheetSelectionCaption);
        using var graphics = form.CreateGraphics();
        // A fresh options object supplies the starting ticks, so the dialog opens with the same
        // defaults the options class has.
        var defaults = new ExportOptions2();
        var dialog = new SheetSelectionForm { ScaleFactor = graphics.DpiX / 96.0, OwnerForm = form };
        dialog.HeaderLabel = dialog.CreateHeadingLabel($"{elementCount} element(s) picked");
        dialog.HiddenCheck = DialogFrame.CreateCheck("Also count elements on a placed plan's level that the plan does not show", defaults.GetIncludeHidden(), dialog.OnOptionToggled);
        dialog.LinksCheck = DialogFrame.CreateCheck("Also look for picked linked models", defaults.GetIncludeLinks(), dialog.OnOptionToggled);
        dialog.StatusLabel = dialog.CreateIndentedLabel(0);
        // This check always starts unticked, whatever the defaults.
        dialog.SelectedOnlyCheck = DialogFrame.CreateCheck("Only the sheets checked below", false, dialog.OnSectionToggled);
        dialog.SheetList = new CheckedListBox
        {
            Width = dialog.ScaleValue(600), Height = dialog.ScaleValue(160), CheckOnClick = true, IntegralHeight = false,
            BackColor = ThemeColors.PrimaryBackColor, ForeColor = ThemeColors.AccentTextColor, BorderStyle = BorderStyle.FixedSingle,
        };
        // Sheets are listed in the given order, with none checked. The Cast to object suits
        // AddRange's object array.
        dialog.SheetList.Items.AddRange(sheetLabels.Cast<object>().ToArray());
        // ItemCheck fires before the item's check state changes, so the handler sees the state
        // from before the click.
        dialog.SheetList.ItemCheck += dialog.OnItemCheck;
        dialog.SheetList.SelectedIndexChanged += dialog.OnSelectionChanged;
        dialog.SelectAllLink = ButtonFactory.CreateLinkLabel(StringTable.GetSelectAllText(), dialog.SelectAllItems);
        dialog.SelectNoneLink = ButtonFactory.CreateLinkLabel(StringTable.GetString252(), dialog.ClearAllItems);
        var links = new FlowLayoutPanel { AutoSize = true, WrapContents = false, BackColor = Color.Transparent };
        links.Controls.AddRange([dialog.SelectAllLink, dialog.SelectNoneLink]);
        dialog.TitlesCheck = DialogFrame.CreateCheck("Sheet names after their numbers", defaults.GetIncludeTitles(), dialog.OnOptionToggled);
        dialog.RevisionsCheck = DialogFrame.CreateCheck("Current revision of each sheet", defaults.GetIncludeRevisions(), dialog.OnDependencyToggled);
        dialog.LegendCheck = DialogFrame.CreateCheck("Legend of the marks in the report", defaults.GetShowLegend(), dialog.OnOptionToggled);
        // Indented 20 scaled pixels under the revisions check, with 3 scaled pixels above and
        // below.
        dialog.LegendCheck.Margin = new Padding(dialog.ScaleValue(20), dialog.ScaleValue(3), 0, dialog.ScaleValue(3));
        dialog.SortByNameCheck = DialogFrame.CreateCheck("Sheets in order of their names (else of their numbers)", defaults.GetSortByName(), dialog.OnOptionToggled);
        dialog.MessageLabel = dialog.CreateIndentedLabel(0);

        var buttons = DialogFrame.CreateOkCancelRow(form, dialog.ScaleValue, dialog.OnConfirm, dialog.OnCancel);
        DialogFrame.AddStack(form, dialog.ScaleValue,
            dialog.HeaderLabel, dialog.CreateBodyLabel("Each is looked for in the views placed on the sheets."),
            dialog.CreateHeadingLabel("Search"), dialog.HiddenCheck, dialog.LinksCheck, dialog.StatusLabel,
            dialog.CreateHeadingLabel("Sheets"), dialog.SelectedOnlyCheck, dialog.SheetList, links,
            dialog.CreateHeadingLabel("Report"), dialog.TitlesCheck, dialog.RevisionsCheck, dialog.LegendCheck, dialog.SortByNameCheck,
            dialog.MessageLabel, buttons);
        // Runs once after every control exists and before the modal loop, since the handlers only
        // react to later changes.
        dialog.RefreshState();
        form.ShowDialog(owner);
        // Returned whatever ShowDialog reported.
        return dialog.Result;
    }
}
