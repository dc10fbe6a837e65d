using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using App.Strings;

namespace DuplicateScan;

internal static partial class UiTheme
{
    /// <summary>
    /// Opens the cable length dialog over the elements that carry the parameter (a checked tree,
    /// one branch per category) and returns the choices, or null when it is cancelled. With a
    /// selection, only the selected elements start checked; otherwise all of them.
    /// </summary>
    internal static (string Unit, double Factor, HashSet<long> Ids, string Path, Reporting.ReportOptions Report)? ShowReportDialog(
        IWin32Window owner, string parameterName, IList<(long Id, string Category, string Name)> elements, ICollection<long> selectedIds)
    {
        using var form = new Form
        {
            Text = AppTitle, StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            BackColor = Color.White, ForeColor = Ink, Padding = new Padding(16)
        };
        var dialog = new ReportDialog
        {
            OwnerForm = form, ScaleFactor = form.DeviceDpiOrDefault() / 96.0,
            SelectedIds = new HashSet<long>(selectedIds), ElementChecks = new Dictionary<long, bool>()
        };
        dialog.UnitCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = dialog.ScaleValue(130), Anchor = AnchorStyles.Left };
        dialog.UnitCombo.Items.AddRange(new object[] { StringTable.GetString278(), StringTable.SecondaryUnit() });
        dialog.UnitCombo.SelectedIndex = 0;
        dialog.FactorTextBox = dialog.CreateTextBox("1", 70);
        dialog.ElementTree = new TreeView { CheckBoxes = true, Width = dialog.ScaleValue(480), Height = dialog.ScaleValue(260), BorderStyle = BorderStyle.FixedSingle };
        foreach (var category in elements.GroupBy(e => e.Category))
        {
            TreeNode branch = dialog.ElementTree.Nodes.Add(category.Key);
            foreach (var element in category)
            {
                bool on = dialog.SelectedIds.Count == 0 || dialog.SelectedIds.Contains(element.Id);
                dialog.ElementChecks[element.Id] = on;
                branch.Nodes.Add(new TreeNode($"{element.Name} [{element.Id}]") { Tag = element.Id, Checked = on });
            }
            branch.Checked = branch.Nodes.Cast<TreeNode>().All(PredicateCache.CheckedPredicate ??= PredicateCache.Instance.IsChecked);
        }
        dialog.ElementTree.ExpandAll();
        dialog.ElementTree.AfterCheck += dialog.OnNodeChecked;
        dialog.ShowIdsCheckBox = dialog.CreateCheckBox("Element ids in the report", true);
        dialog.ShowWarningsCheckBox = dialog.CreateCheckBox("List the elements without a length", true);
        dialog.PathTextBox = dialog.CreateTextBox(string.Empty, 380);
        Button browse = dialog.CreateButton("Browse...");
        browse.Click += Click(dialog.ChooseSavePath);
        dialog.ActionButton = dialog.CreateButton("Calculate", true);
        dialog.ActionButton.Click += Click(dialog.Confirm);
        Button cancel = dialog.CreateButton("Cancel");
        cancel.Click += Click(dialog.CancelAndClose);
        form.AcceptButton = dialog.ActionButton;
        form.CancelButton = cancel;

        var column = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
        column.Controls.AddRange(new Control[]
        {
            dialog.CreateLabel(AppTitle, Ink, 13, true), dialog.CreateLabel(parameterName, Muted),
            CreateFlowPanel(dialog.CreateLabel("Unit"), dialog.UnitCombo, dialog.CreateLabel("Factor"), dialog.FactorTextBox),
            dialog.ElementTree, CreateFlowPanel(dialog.ShowIdsCheckBox, dialog.ShowWarningsCheckBox),
            CreateFlowPanel(dialog.CreateLabel("Report"), dialog.PathTextBox, browse), CreateFlowPanel(dialog.ActionButton, cancel)
        });
        foreach (Control row in column.Controls) row.Margin = new Padding(0, 0, 0, dialog.ScaleValue(8));
        form.Controls.Add(column);
        if (form.ShowDialog(owner) != DialogResult.OK) return null;
        var ids = new HashSet<long>(dialog.ElementChecks.Where(c => c.Value).Select(c => c.Key));
        return (dialog.SelectedUnit, dialog.Factor, ids, dialog.PathTextBox.Text.Trim(),
            new Reporting.ReportOptions { ShowIds = dialog.ShowIdsCheckBox.Checked, ShowWarnings = dialog.ShowWarningsCheckBox.Checked });
    }

    private sealed partial class ReportDialog
    {
        public double Factor;

        /// <summary>Turns the inputs and the action button on or off together.</summary>
        internal void SetInputsEnabled(bool enabled)
        {
            foreach (Control control in new Control[] { UnitCombo, FactorTextBox, ElementTree, ShowIdsCheckBox, ShowWarningsCheckBox, PathTextBox, ActionButton })
                control.Enabled = enabled;
        }

        /// <summary>
        /// An element's box sets its check; a user's click on one also sets its category's box
        /// (checked when all its elements are), and a click on a category's box sets its elements'.
        /// </summary>
        internal void OnNodeChecked(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Tag is long id)
            {
                ElementChecks[id] = e.Node.Checked;
                if (e.Action != TreeViewAction.Unknown)
                    e.Node.Parent.Checked = e.Node.Parent.Nodes.Cast<TreeNode>().All(PredicateCache.CheckedPredicate ??= PredicateCache.Instance.IsChecked);
            }
            else if (e.Action != TreeViewAction.Unknown)
            {
                foreach (TreeNode child in e.Node.Nodes) child.Checked = e.Node.Checked;
            }
        }

        /// <summary>
        /// Closes with OK when the factor is a number above zero, an element is checked and the
        /// report has a path (the save dialog opens when it has none). A bad factor or no element
        /// shows its warning; a cancelled save dialog keeps the dialog open either way.
        /// </summary>
        internal void Confirm()
        {
            bool valid = double.TryParse(FactorTextBox.Text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Factor) && Factor > 0;
            ShadeTextBox(FactorTextBox, valid);
            if (!valid)
            {
                ShowError("The factor must be a number above zero.");
                return;
            }
            if (!ElementChecks.Values.Any(PredicateCache.IdentityPredicate ??= PredicateCache.Instance.IsTrue))
            {
                ShowError("Check at least one element.");
                return;
            }
            if (PathTextBox.Text.Trim().Length == 0) ChooseSavePath();
            if (PathTextBox.Text.Trim().Length == 0) return;
            SelectedUnit = GetSelectedUnit();
            OwnerForm.DialogResult = DialogResult.OK;
            OwnerForm.Close();
        }
    }
}
