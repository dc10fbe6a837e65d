/*
 * Builds and shows the modal dialog for choosing what a view-dependency export includes. A
 * DependencyDialogForm object holds the controls and their handlers, while the Form from
 * DialogFrame only hosts them. The checks start at a fresh ExportOptions' values, and the sheet
 * list starts fully checked. All rows are stacked top-down in one column. Once the starting state
 * is synced, the form runs modally and the method returns whatever the handlers left in
 * dialog.Result.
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
    /// <summary>
    /// Shows the dialog over the model's view types and dependent-view count, listing the sheets by
    /// their labels (all checked); returns the choices it was confirmed with, or null when it is
    /// cancelled or closed.
    /// </summary>
    public static ExportOptions Show(IWin32Window owner, IList<string> sheetLabels, IList<string> viewTypes, int dependentCount)
    {
        // The form and the Graphics are disposed when the method returns, after dialog.Result has
        // already been read.
        using var form = DialogFrame.CreateForm(ViewDependenciesCaption);
        using var graphics = form.CreateGraphics();
        var defaults = new ExportOptions();
        // The Graphics is used only for its horizontal DPI. ScaleFactor is that DPI over 96, so
        // 144 DPI gives 1.5 and 96 DPI gives 1.0.
        var dialog = new DependencyDialogForm { ScaleFactor = graphics.DpiX / 96.0, OwnerForm = form };
        dialog.HeaderLabel = dialog.CreateHeadingLabel($"{viewTypes.Count} view type(s), {dependentCount} dependent view(s)");
        var types = dialog.CreateIndentedLabel(0);
        types.Text = string.Join(", ", viewTypes);
        // CreateCheck sets Checked before it subscribes the handler, so these starting values
        // raise no change event.
        dialog.SheetsCheck = DialogFrame.CreateCheck("Sheets each view is placed on", defaults.IncludeSheets, dialog.OnSectionToggled);
        dialog.DependentsCheck = DialogFrame.CreateCheck("Dependent views of each view", defaults.IncludeViews, dialog.OnSectionToggled);
        dialog.StatusLabel = dialog.CreateIndentedLabel(0);
        dialog.SheetList = new CheckedListBox
        {
            Width = dialog.ScaleValue(600), Height = dialog.ScaleValue(140), CheckOnClick = true, IntegralHeight = false,
            BackColor = ThemeColors.PrimaryBackColor, ForeColor = ThemeColors.AccentTextColor, BorderStyle = BorderStyle.FixedSingle,
        };
        // Each label is added already checked and in the given order, so item i is sheetLabels[i].
        foreach (string label in sheetLabels) dialog.SheetList.Items.Add(label, true);
        // The handlers are attached only after the list is filled, so the initial fill reaches
        // neither of them.
        dialog.SheetList.ItemCheck += dialog.OnItemCheck;
        dialog.SheetList.SelectedIndexChanged += dialog.OnSelectionChanged;
        dialog.SelectAllLink = ButtonFactory.CreateLinkLabel(StringTable.GetSelectAllText(), dialog.SelectAllItems);
        dialog.SelectNoneLink = ButtonFactory.CreateLinkLabel(StringTable.GetString252(), dialog.ClearAllItems);
        var links = new FlowLayoutPanel { AutoSize = true, WrapContents = false, BackColor = Color.Transparent };
        links.Controls.AddRange([dialog.SelectAllLink, dialog.SelectNoneLink]);
        dialog.SchedulesCheck = DialogFrame.CreateCheck("Schedules placed on the sheets too", defaults.IncludeSchedules, dialog.OnOptionToggled);
        dialog.ExcludeCheck = DialogFrame.CreateCheck("Leave out the views placed on none of the checked sheets", defaults.PlacedOnly, dialog.OnOptionToggled);
        dialog.DetailLabel = dialog.CreateIndentedLabel(0);
        dialog.DetailsCheck = DialogFrame.CreateCheck("Table of the views (template, elements the view owns)", defaults.IncludeDetails, dialog.OnOptionToggled);
        dialog.LegendsCheck = DialogFrame.CreateCheck("Summary by view type", defaults.IncludeLegends, dialog.OnDependencyToggled);
        dialog.TemplatesCheck = DialogFrame.CreateCheck("Templates with the views that use them", defaults.IncludeTemplates, dialog.OnOptionToggled);
        dialog.TemplatesCheck.Margin = new Padding(dialog.ScaleValue(20), dialog.ScaleValue(3), 0, dialog.ScaleValue(3));
        dialog.MessageLabel = dialog.CreateIndentedLabel(0);

        // Because OK and Cancel become the form's accept and cancel buttons, Enter runs OnConfirm
        // and Esc runs OnCancel.
        var buttons = DialogFrame.CreateOkCancelRow(form, dialog.ScaleValue, dialog.OnConfirm, dialog.OnCancel);
        DialogFrame.AddStack(form, dialog.ScaleValue,
            dialog.HeaderLabel, types,
            dialog.CreateHeadingLabel("Dependencies"), dialog.SheetsCheck, dialog.DependentsCheck, dialog.StatusLabel,
            dialog.CreateHeadingLabel("Sheets"), dialog.SheetList, links, dialog.SchedulesCheck, dialog.ExcludeCheck, dialog.DetailLabel,
            dialog.CreateHeadingLabel("Report"), dialog.DetailsCheck, dialog.LegendsCheck, dialog.TemplatesCheck,
            dialog.MessageLabel, buttons);
        // No change event fired for the starting values, so OnDependencyToggled is run once by
        // hand, with a null sender, before the form is shown. RefreshState follows once every
        // control exists.
        dialog.OnDependencyToggled(null, EventArgs.Empty);
        dialog.RefreshState();
        form.ShowDialog(owner);
        return dialog.Result;
    }
}
