/*
 * Builds the worksets dialog and returns an ExportSettings describing the move, or null. Show
 * gives WorksetDialogControls the DPI scale, the model's workset pairs and a callback that reads a
 * category's parameter names from the document. Build makes every control for all four modes,
 * stacks them on the form, then checks Category mode and picks the first category so the handlers
 * run with everything in place. HandleConfirm works out the checked mode and rejects missing input
 * with a status note. It then maps the controls into ExportSettings and closes with OK.
 */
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
        // The drop-downs list Entries' names in order, so a selected index is also an index into
        // Entries.
        var dialog = new WorksetDialogControls
        {
            Scale = graphics.DpiX / 96.0, OwnerForm = form, Entries = WorksetHelpers.GetWorksetPairs(doc),
            LoadParameterNames = category => WorksetHelpers.GetParameterNames(doc, category),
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

        /// <summary>
        /// Captioned with the enum name. Switching modes raises CheckedChanged on both the radio
        /// that clears and the one that sets, so HandleSectionToggle runs twice.
        /// </summary>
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

        /// <summary>
        /// The first workset is selected before HandleChange is attached, so that selection fires
        /// no change. An empty workset list leaves no selection.
        /// </summary>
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
            CategoryModeRadio = CreateMode(FilterMode.Category);
            FamilyModeRadio = CreateMode(FilterMode.Family);
            ParameterModeRadio = CreateMode(FilterMode.Parameter);
            SourceModeRadio = CreateMode(FilterMode.Source);

            CategoryCaption = CreateCaption(nameof(FilterMode.Category));
            CategoryCombo = CreateDropDown();
            CategoryCombo.Items.AddRange(categories.ToArray());
            // A new category refills the items through RefreshItems.
            CategoryCombo.SelectedIndexChanged += RefreshItems;
            ParametersCaption = CreateCaption("Parameters (checked: one of them must hold the value below)");
            ParameterList = new CheckedListBox { CheckOnClick = true, Width = ToPixels(620), Height = ToPixels(140), HorizontalScrollbar = true };
            ParameterList.ItemCheck += OnItemCheck;
            ParameterHint = CreateHint("With no parameter checked, every element of the category is moved.");
            NameCaption = CreateCaption("Name contains");
            NameBox = CreateTextBox(string.Empty, 300);
            NameBox.TextChanged += HandleChange;
            ValueCaption = CreateCaption("Value");
            ValueBox = CreateTextBox(string.Empty, 300);
            ValueBox.TextChanged += HandleChange;
            CategoryHint = CreateHint("Names and values compare ignoring case; a blank name takes any name.");

            FamilyCaption = CreateCaption(nameof(FilterMode.Family));
            FamilyBox = CreateTextBox(string.Empty, 300);
            FamilyBox.TextChanged += HandleChange;
            FamilyHint = CreateHint("The family name of a family instance, the type name of any other element.");

            // These two boxes get their captions by being wrapped in the stacks below.
            ParameterBox = CreateTextBox(string.Empty, 300);
            ParameterBox.TextChanged += HandleChange;
            ParameterValueBox = CreateTextBox(string.Empty, 300);
            ParameterValueBox.TextChanged += HandleChange;
            ParameterNameStack = CreateStack(620, CreateCaption(nameof(FilterMode.Parameter)), ParameterBox);
            ParameterValueStack = CreateStack(620, CreateCaption("Value"), ParameterValueBox);

            SourceWorksetCheck = CreateCheck("Only the elements on this workset:", OnSourceWorksetToggled);
            SourceWorksetCombo = CreateWorksetDropDown();
            // Starts disabled, while its check starts unticked.
            SourceWorksetCombo.Enabled = false;
            SourceHint = CreateHint("Unchecked, every element is moved.");

            ActiveViewCheck = CreateCheck("Only the elements in the active view", OnActiveViewToggled);
            KeepPinnedCheck = CreateCheck("Leave pinned elements where they are", HandleToggle);
            // Starts disabled.
            KeepPinnedCheck.Enabled = false;

            var buttons = DialogFrame.CreateOkCancelRow(OwnerForm, ToPixels, HandleConfirm, HandleCancel);
            var modes = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            modes.Controls.AddRange([CategoryModeRadio, FamilyModeRadio, ParameterModeRadio, SourceModeRadio]);

            // Every mode's controls sit in the one stack; the order here is the order on screen.
            System.Windows.Forms.TableLayoutPanel page = CreateStack(640, CreateHeading(WorksetsName), CreateCaption("Target workset"), TargetCombo,
                modes, HeadingLabel, DetailLabel, CategoryCaption, CategoryCombo, ParametersCaption, ParameterList, ParameterHint, NameCaption, NameBox, ValueCaption,
                ValueBox, CategoryHint, FamilyCaption, FamilyBox, FamilyHint, ParameterNameStack, ParameterValueStack, SourceWorksetCheck, SourceWorksetCombo, SourceHint, ActiveViewCheck, KeepPinnedCheck, StatusLabel, NoteLabel, buttons);
            page.Dock = DockStyle.None;
            page.Padding = new Padding(ToPixels(12));
            OwnerForm.Controls.Add(page);
            // Checking the radio now fires HandleSectionToggle with every control built. Selecting
            // index 0 then fires RefreshItems. With no categories nothing is selected, and
            // confirming in Category mode asks for one.
            CategoryModeRadio.Checked = true;
            if (CategoryCombo.Items.Count > 0) CategoryCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// Keeps the dialog open with a note until a target workset is chosen and the checked mode
        /// has what it needs; then keeps the choices in Result and closes with OK.
        /// </summary>
        internal void HandleConfirm(object sender, System.EventArgs e)
        {
            // The first checked radio decides the mode; Source is taken when none of the first
            // three is checked.
            FilterMode mode = CategoryModeRadio.Checked ? FilterMode.Category : FamilyModeRadio.Checked ? FilterMode.Family : ParameterModeRadio.Checked ? FilterMode.Parameter : FilterMode.Source;
            // The first unmet rule gives the note. For example, Family mode with no target and a
            // family box holding only spaces asks for the target first; once a target is chosen,
            // the trimmed blank name asks for the family.
            string missing = TargetCombo.SelectedIndex < 0 ? "Choose the workset the elements go to."
                : mode == FilterMode.Category && CategoryCombo.SelectedIndex < 0 ? "Choose a category."
                : mode == FilterMode.Family && FamilyBox.Text.Trim().Length == 0 ? "Enter the family name."
                : mode == FilterMode.Parameter && ParameterBox.Text.Trim().Length == 0 ? "Enter the parameter name."
                : mode == FilterMode.Source && SourceWorksetCheck.Checked && SourceWorksetCombo.SelectedIndex < 0 ? "Choose the workset the elements are on."
                : null;
            if (missing != null)
            {
                ShowStatus(missing);
                return;
            }

            // Index is the workset's number from Entries, not the drop-down index. Names is the
            // typed name in Parameter mode and the checked list items otherwise. Title is the
            // source workset in Source mode and the name filter otherwise. Path holds the family
            // name, the parameter value or the category value, depending on the mode.
            Result = new ExportSettings
            {
                Mode = mode,
                Index = Entries[TargetCombo.SelectedIndex].Item1,
                Category = CategoryCombo.Text,
                Names = mode == FilterMode.Parameter ? new System.Collections.Generic.List<string> { ParameterBox.Text.Trim() }
                    : ParameterList.CheckedItems.Cast<string>().ToList(),
                Title = mode == FilterMode.Source ? SourceWorksetCombo.Text : NameBox.Text.Trim(),
                Path = mode == FilterMode.Family ? FamilyBox.Text.Trim() : mode == FilterMode.Parameter ? ParameterValueBox.Text.Trim() : ValueBox.Text.Trim(),
                IsEnabled = SourceWorksetCheck.Checked,
                IsVisible = ActiveViewCheck.Checked,
                IsLocked = KeepPinnedCheck.Checked,
            };
            // Setting DialogResult before Close makes ShowDialog report OK.
            OwnerForm.DialogResult = DialogResult.OK;
            OwnerForm.Close();
        }
    }
}
