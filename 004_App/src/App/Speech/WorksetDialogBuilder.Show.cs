namespace App.Speech;

using System.Windows.Forms;
using Autodesk.Revit.DB;
using ViewProxies;

internal static partial class WorksetDialogBuilder
{
    /// <summary>
    /// Shows the worksets dialog for the model: the workset the elements go to, how they are picked
    /// (a category narrowed by name and by the value of its checked parameters, a family, a
    /// parameter value, or the workset they sit on) and the view and pin limits. Returns what it
    /// was confirmed with, or null when it is cancelled or closed.
    /// </summary>
    public static ExportSettings Show(IWin32Window owner, Document doc)
    {
        using var form = DialogFrame.CreateForm(WorksetsName);
        using var graphics = form.CreateGraphics();
        var dialog = new WorksetDialogControls
        {
            Scale = graphics.DpiX / 96.0, OwnerForm = form, Entries = WorksetHelpers.GetWorksetPairs(doc),
            LoadItems = category => WorksetHelpers.GetParameterNames(doc, category),
        };
        dialog.Build(WorksetHelpers.GetCategoryNames(doc));
        form.ShowDialog(owner);
        return dialog.Result;
    }

    private sealed partial class WorksetDialogControls
    {
        public ComboBox TargetCombo;
        public TextBox ParameterBox;
        public TextBox ParameterValueBox;
        public ExportSettings Result;

        internal RadioButton CreateMode(FilterMode mode)
        {
            var radio = new RadioButton { Text = mode.ToString(), AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.LinkColor };
            radio.CheckedChanged += HandleSectionToggle;
            return radio;
        }

        internal CheckBox CreateCheck(string text, System.EventHandler changed)
        {
            var check = new CheckBox { Text = text, AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.LinkColor };
            check.CheckedChanged += changed;
            return check;
        }

        internal ComboBox CreateWorksetDropDown()
        {
            ComboBox combo = CreateDropDown();
            foreach ((int _, string name) in Entries) combo.Items.Add(name);
            if (combo.Items.Count > 0) combo.SelectedIndex = 0;
            combo.SelectedIndexChanged += HandleChange;
            return combo;
        }

        internal Label CreateHint(string text)
        {
            Label label = CreateIndentedLabel(0);
            label.Text = text;
            return label;
        }

        /// <summary>Makes the controls, lays them out on OwnerForm and shows the category mode.</summary>
        internal void Build(System.Collections.Generic.List<string> categories)
        {
            HeadingLabel = CreateHeading(string.Empty);
            DetailLabel = CreateIndentedLabel(0);
            StatusLabel = CreateIndentedLabel(0);
            NoteLabel = CreateIndentedLabel(0);
            TargetCombo = CreateWorksetDropDown();
            bln = CreateMode(FilterMode.Category);
            blo = CreateMode(FilterMode.Family);
            blp = CreateMode(FilterMode.Parameter);
            blq = CreateMode(FilterMode.Source);

            FirstLabel = CreateCaption(nameof(FilterMode.Category));
            ItemCombo = CreateDropDown();
            ItemCombo.Items.AddRange(categories.ToArray());
            ItemCombo.SelectedIndexChanged += RefreshItems;
            SecondLabel = CreateCaption("Parameters (checked: one of them must hold the value below)");
            ItemList = new CheckedListBox { CheckOnClick = true, Width = ToPixels(620), Height = ToPixels(140), HorizontalScrollbar = true };
            ItemList.ItemCheck += OnItemCheck;
            ItemLabel = CreateHint("With no parameter checked, every element of the category is moved.");
            ThirdLabel = CreateCaption("Name contains");
            NameBox = CreateTextBox(string.Empty, 300);
            NameBox.TextChanged += HandleChange;
            FourthLabel = CreateCaption("Value");
            ValueBox = CreateTextBox(string.Empty, 300);
            ValueBox.TextChanged += HandleChange;
            blm = CreateHint("Names and values compare ignoring case; a blank name takes any name.");

            FifthLabel = CreateCaption(nameof(FilterMode.Family));
            SixthBox = CreateTextBox(string.Empty, 300);
            SixthBox.TextChanged += HandleChange;
            SixthLabel = CreateHint("The family name of a family instance, the type name of any other element.");

            ParameterBox = CreateTextBox(string.Empty, 300);
            ParameterBox.TextChanged += HandleChange;
            ParameterValueBox = CreateTextBox(string.Empty, 300);
            ParameterValueBox.TextChanged += HandleChange;
            bly = CreateStack(620, CreateCaption(nameof(FilterMode.Parameter)), ParameterBox);
            blz = CreateStack(620, CreateCaption("Value"), ParameterValueBox);

            bma = CreateCheck("Only the elements on this workset:", HandleCheckEnable);
            OptionCombo = CreateWorksetDropDown();
            OptionCombo.Enabled = false;
            OptionLabel = CreateHint("Unchecked, every element is moved.");

            bmj = CreateCheck("Only the elements in the active view", HandleEnableToggle);
            bmi = CreateCheck("Leave pinned elements where they are", HandleToggle);
            bmi.Enabled = false;

            var buttons = DialogFrame.CreateOkCancelRow(OwnerForm, ToPixels, HandleConfirm, HandleCancel);
            var modes = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            modes.Controls.AddRange([bln, blo, blp, blq]);

            System.Windows.Forms.TableLayoutPanel page = CreateStack(640, CreateHeading(WorksetsName), CreateCaption("Target workset"), TargetCombo,
                modes, HeadingLabel, DetailLabel, FirstLabel, ItemCombo, SecondLabel, ItemList, ItemLabel, ThirdLabel, NameBox, FourthLabel,
                ValueBox, blm, FifthLabel, SixthBox, SixthLabel, bly, blz, bma, OptionCombo, OptionLabel, bmj, bmi, StatusLabel, NoteLabel, buttons);
            page.Dock = DockStyle.None;
            page.Padding = new Padding(ToPixels(12));
            OwnerForm.Controls.Add(page);
            bln.Checked = true;
            if (ItemCombo.Items.Count > 0) ItemCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// Keeps the dialog open with a note until a target workset is chosen and the checked mode
        /// has what it needs; then keeps the choices in Result and closes with OK.
        /// </summary>
        internal void HandleConfirm(object sender, System.EventArgs e)
        {
            FilterMode mode = bln.Checked ? FilterMode.Category : blo.Checked ? FilterMode.Family : blp.Checked ? FilterMode.Parameter : FilterMode.Source;
            string missing = TargetCombo.SelectedIndex < 0 ? "Choose the workset the elements go to."
                : mode == FilterMode.Category && ItemCombo.SelectedIndex < 0 ? "Choose a category."
                : mode == FilterMode.Family && SixthBox.Text.Trim().Length == 0 ? "Enter the family name."
                : mode == FilterMode.Parameter && ParameterBox.Text.Trim().Length == 0 ? "Enter the parameter name."
                : mode == FilterMode.Source && bma.Checked && OptionCombo.SelectedIndex < 0 ? "Choose the workset the elements are on."
                : null;
            if (missing != null)
            {
                ShowStatus(missing);
                return;
            }

            Result = new ExportSettings
            {
                Mode = mode,
                Index = Entries[TargetCombo.SelectedIndex].Item1,
                Category = ItemCombo.Text,
                Names = mode == FilterMode.Parameter ? new System.Collections.Generic.List<string> { ParameterBox.Text.Trim() }
                    : ItemList.CheckedItems.Cast<string>().ToList(),
                Title = mode == FilterMode.Source ? OptionCombo.Text : NameBox.Text.Trim(),
                Path = mode == FilterMode.Family ? SixthBox.Text.Trim() : mode == FilterMode.Parameter ? ParameterValueBox.Text.Trim() : ValueBox.Text.Trim(),
                IsEnabled = bma.Checked,
                IsVisible = bmj.Checked,
                IsLocked = bmi.Checked,
            };
            OwnerForm.DialogResult = DialogResult.OK;
            OwnerForm.Close();
        }
    }
}
