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
        using var form = new Form
        {
            Text = ViewDependenciesCaption, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
            MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            BackColor = ThemeColors.AccentTextColor,
        };
        using var graphics = form.CreateGraphics();
        var defaults = new ExportOptions();
        var dialog = new DependencyDialogForm { ScaleFactor = graphics.DpiX / 96.0, OwnerForm = form };
        CheckBox Check(string text, bool on, EventHandler changed)
        {
            var box = new CheckBox { Text = text, Checked = on, AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.LinkColor };
            box.CheckedChanged += changed;
            return box;
        }
        dialog.HeaderLabel = dialog.CreateHeadingLabel($"{viewTypes.Count} view type(s), {dependentCount} dependent view(s)");
        var types = dialog.CreateIndentedLabel(0);
        types.Text = string.Join(", ", viewTypes);
        dialog.SheetsCheck = Check("Sheets each view is placed on", defaults.IncludeSheets, dialog.OnSectionToggled);
        dialog.ViewsCheck = Check("Dependent views of each view", defaults.IncludeViews, dialog.OnSectionToggled);
        dialog.StatusLabel = dialog.CreateIndentedLabel(0);
        dialog.DependencyList = new CheckedListBox
        {
            Width = dialog.ScaleValue(600), Height = dialog.ScaleValue(140), CheckOnClick = true, IntegralHeight = false,
            BackColor = ThemeColors.PrimaryBackColor, ForeColor = ThemeColors.AccentTextColor, BorderStyle = BorderStyle.FixedSingle,
        };
        foreach (string label in sheetLabels) dialog.DependencyList.Items.Add(label, true);
        dialog.DependencyList.ItemCheck += dialog.OnItemCheck;
        dialog.DependencyList.SelectedIndexChanged += dialog.OnSelectionChanged;
        dialog.SelectAllLink = ButtonFactory.CreateLinkLabel(StringTable.GetSelectAllText(), dialog.SelectAllItems);
        dialog.SelectNoneLink = ButtonFactory.CreateLinkLabel(StringTable.GetString252(), dialog.ClearAllItems);
        var links = new FlowLayoutPanel { AutoSize = true, WrapContents = false, BackColor = Color.Transparent };
        links.Controls.AddRange([dialog.SelectAllLink, dialog.SelectNoneLink]);
        dialog.SchedulesCheck = Check("Schedules placed on the sheets too", defaults.IncludeSchedules, dialog.OnOptionToggled);
        dialog.ExcludeCheck = Check("Leave out the views placed on none of the checked sheets", defaults.AutoFit, dialog.OnOptionToggled);
        dialog.DetailLabel = dialog.CreateIndentedLabel(0);
        dialog.DetailsCheck = Check("Table of the views (template, elements the view owns)", defaults.IncludeDetails, dialog.OnOptionToggled);
        dialog.LegendsCheck = Check("Summary by view type", defaults.IncludeLegends, dialog.OnDependencyToggled);
        dialog.TemplatesCheck = Check("Templates with the views that use them", defaults.IncludeTemplates, dialog.OnOptionToggled);
        dialog.TemplatesCheck.Margin = new Padding(dialog.ScaleValue(20), dialog.ScaleValue(3), 0, dialog.ScaleValue(3));
        dialog.MessageLabel = dialog.CreateIndentedLabel(0);

        var ok = ButtonFactory.CreateButton(DialogResult.OK.ToString(), true, dialog.ScaleValue);
        ok.Click += dialog.OnConfirm;
        var cancel = ButtonFactory.CreateButton(DialogResult.Cancel.ToString(), false, dialog.ScaleValue);
        cancel.Click += dialog.OnCancel;
        var buttons = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0, dialog.ScaleValue(10), 0, 0) };
        buttons.Controls.AddRange([ok, cancel]);
        var stack = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(dialog.ScaleValue(12)) };
        stack.Controls.AddRange([
            dialog.HeaderLabel, types,
            dialog.CreateHeadingLabel("Dependencies"), dialog.SheetsCheck, dialog.ViewsCheck, dialog.StatusLabel,
            dialog.CreateHeadingLabel("Sheets"), dialog.DependencyList, links, dialog.SchedulesCheck, dialog.ExcludeCheck, dialog.DetailLabel,
            dialog.CreateHeadingLabel("Report"), dialog.DetailsCheck, dialog.LegendsCheck, dialog.TemplatesCheck,
            dialog.MessageLabel, buttons]);
        form.Controls.Add(stack);
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        dialog.OnDependencyToggled(null, EventArgs.Empty);
        dialog.RefreshState();
        form.ShowDialog(owner);
        return dialog.Result;
    }
}
