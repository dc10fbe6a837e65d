/*
 * Holds the controls and helper methods for a themed WinForms dialog with four selection modes,
 * chosen by the category, family, parameter and source-workset radio buttons. Scale turns layout
 * units into pixels for every size and margin, and the Create methods build themed labels,
 * drop-downs, text boxes and one-column stacks from it. The handler methods match WinForms event
 * signatures: most of them reset NoteLabel so it no longer describes an earlier state, and the
 * section toggle reruns UpdateVisibility, which shows only the checked mode's controls and sets
 * the heading, status and detail texts. Every control field must be assigned before
 * UpdateVisibility or any handler runs, or a NullReferenceException follows.
 */
namespace App.Speech;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System.Drawing;
using System.Windows.Forms;
using StringTable = App.Strings.StringTable;

internal static partial class WorksetDialogBuilder
{

    public const string WorksetsName = "Worksets";

    private sealed partial class WorksetDialogControls
    {
        /// <summary>
        /// Multiplier from layout units to pixels. At 1.5 a width of 620 becomes 930, and at 0
        /// every size and margin collapses to 0.
        /// </summary>
        public double Scale;

        public System.Windows.Forms.ComboBox CategoryCombo;
        public System.Windows.Forms.Label ParameterHint;
        public System.Windows.Forms.CheckedListBox ParameterList;
        public System.Windows.Forms.TextBox NameBox;
        public System.Windows.Forms.TextBox ValueBox;

        internal int ToPixels(double value)
        {
            // Math.Round rounds midpoints to even. With Scale 1.25, the value 14 gives 17.5, which
            // rounds to 18, and the value 5 gives 6.25, which rounds to 6.
            return (int)System.Math.Round(value * Scale);
        }

        internal System.Windows.Forms.Label CreateHeading(string text)
        {
            // A bold 10.5 pt label whose font family comes from the string table, with a scaled
            // top margin of 14 and bottom margin of 5 to set it apart from the controls above.
            // UseMnemonic is off so an ampersand shows literally.
            return new System.Windows.Forms.Label
            {
                Text = text,
                AutoSize = true,
                UseMnemonic = false,
                ForeColor = ThemeColors.LinkColor,
                Font = new System.Drawing.Font(StringTable.GetString317(), 10.5f, System.Drawing.FontStyle.Bold),
                Margin = new System.Windows.Forms.Padding(0, ToPixels(14.0), 0, ToPixels(5.0))
            };
        }

        internal System.Windows.Forms.Label CreateCaption(string text)
        {
            return new System.Windows.Forms.Label
            {
                Text = text,
                AutoSize = true,
                UseMnemonic = false,
                ForeColor = ThemeColors.AccentBackColor,
                Margin = new System.Windows.Forms.Padding(0, ToPixels(5.0), 0, ToPixels(2.0))
            };
        }

        /// <summary>
        /// The text is left for the caller to fill in. A maximum width of 620 minus the indent,
        /// with height 0, makes the auto-sized label wrap while its height grows. For an indent of
        /// 20 the width is 600 plus a left margin of 20, so the label ends in line with the
        /// 620-wide drop-downs, give or take rounding.
        /// </summary>
        internal System.Windows.Forms.Label CreateIndentedLabel(int indent)
        {
            return new System.Windows.Forms.Label
            {
                AutoSize = true,
                MaximumSize = new System.Drawing.Size(ToPixels(620 - indent), 0),
                UseMnemonic = false,
                ForeColor = ThemeColors.AccentBackColor,
                Margin = new System.Windows.Forms.Padding(ToPixels(indent), ToPixels(4.0), 0, ToPixels(2.0))
            };
        }

        /// <summary>
        /// DropDownList forbids typed text. Setting IntegralHeight to false keeps the list exactly
        /// at the scaled 300 units instead of snapping it to whole items.
        /// </summary>
        internal System.Windows.Forms.ComboBox CreateDropDown()
        {
            return new System.Windows.Forms.ComboBox
            {
                DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList,
                Width = ToPixels(620.0),
                FlatStyle = System.Windows.Forms.FlatStyle.Flat,
                BackColor = ThemeColors.PrimaryBackColor,
                ForeColor = ThemeColors.AccentTextColor,
                IntegralHeight = false,
                DropDownHeight = ToPixels(300.0),
                Margin = new System.Windows.Forms.Padding(0, 0, 0, ToPixels(4.0))
            };
        }

        /// <summary>
        /// The width is given in layout units and scaled here, like the other sizes.
        /// </summary>
        internal System.Windows.Forms.TextBox CreateTextBox(string text, int width)
        {
            var textBox = new System.Windows.Forms.TextBox { Text = text, Width = ToPixels(width) };
            textBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBox.BackColor = ThemeColors.SecondaryTextColor;
            textBox.ForeColor = ThemeColors.AccentTextColor;
            textBox.Margin = new System.Windows.Forms.Padding(0, 0, 0, ToPixels(4.0));
            return textBox;
        }

        public System.Windows.Forms.Label CategoryCaption;
        public System.Windows.Forms.Label ParametersCaption;
        public System.Windows.Forms.Label NameCaption;
        public System.Windows.Forms.Label ValueCaption;
        public System.Windows.Forms.Label FamilyCaption;
        public System.Windows.Forms.TextBox FamilyBox;
        public System.Windows.Forms.Label FamilyHint;
        public System.Windows.Forms.ComboBox SourceWorksetCombo;
        public System.Windows.Forms.Label SourceHint;
        public System.Windows.Forms.Label StatusLabel;
        public System.Windows.Forms.Label HeadingLabel;
        public System.Windows.Forms.Label DetailLabel;
        public System.Windows.Forms.Label NoteLabel;
        /// <summary>
        /// Maps a category's text to its parameter names. RefreshItems calls it without a null
        /// check, so it must be set before the category combo is used.
        /// </summary>
        public System.Func<string, System.Collections.Generic.List<string>> LoadParameterNames;
        public System.Collections.Generic.List<System.ValueTuple<int, string>> Entries;
        /// <summary>
        /// The form that HandleCancel closes with a Cancel result.
        /// </summary>
        public System.Windows.Forms.Form OwnerForm;
        public System.EventHandler ChangedHandler;
        public System.Windows.Forms.RadioButton CategoryModeRadio;
        public System.Windows.Forms.RadioButton FamilyModeRadio;
        public System.Windows.Forms.RadioButton ParameterModeRadio;
        public System.Windows.Forms.RadioButton SourceModeRadio;
        public System.Windows.Forms.Control CategoryHint;
        public System.Windows.Forms.Control ParameterNameStack;
        public System.Windows.Forms.Control ParameterValueStack;
        public System.Windows.Forms.CheckBox SourceWorksetCheck;
        public System.Windows.Forms.CheckBox KeepPinnedCheck;
        public System.Windows.Forms.CheckBox ActiveViewCheck;

        /// <summary>Follows every change of the choices: a message about the earlier state is cleared.</summary>
        internal void ClearNote() => NoteLabel.Text = StringTable.GetString113();

        /// <summary>
        /// Each control group is visible only while its radio is checked, and with no radio checked
        /// all four groups are hidden. For example, with the source radio checked only the source
        /// controls show, the status is kno, the heading knq and the detail knu.
        /// </summary>
        internal void UpdateVisibility()
        {
            bool selectByCategory = CategoryModeRadio.Checked;
            bool selectByFamily = FamilyModeRadio.Checked;
            bool selectByParameter = ParameterModeRadio.Checked;
            bool selectBySource = SourceModeRadio.Checked;
            // Category mode also owns the parameter list, the name and value boxes and their
            // hints, while parameter mode has its own two stacks.
            System.Windows.Forms.Control[] categoryControls = { CategoryCaption, CategoryCombo, ParametersCaption, ParameterList, NameCaption, NameBox, ValueCaption, ValueBox, CategoryHint, ParameterHint };
            foreach (System.Windows.Forms.Control control in categoryControls)
                control.Visible = selectByCategory;
            System.Windows.Forms.Control[] familyControls = { FamilyCaption, FamilyBox, FamilyHint };
            foreach (System.Windows.Forms.Control control in familyControls)
                control.Visible = selectByFamily;
            System.Windows.Forms.Control[] parameterControls = { ParameterNameStack, ParameterValueStack };
            foreach (System.Windows.Forms.Control control in parameterControls)
                control.Visible = selectByParameter;
            System.Windows.Forms.Control[] sourceControls = { SourceWorksetCheck, SourceWorksetCombo, SourceHint };
            foreach (System.Windows.Forms.Control control in sourceControls)
                control.Visible = selectBySource;
            StatusLabel.Text = selectByParameter ? StringTable.knp() : selectBySource ? StringTable.kno() : StringTable.GetString213();
            HeadingLabel.Text = selectByCategory ? StringTable.knt() : selectByFamily ? StringTable.kns() : selectByParameter ? StringTable.knr() : StringTable.knq();
            DetailLabel.Text = selectByParameter ? StringTable.knv() : StringTable.knu();
            NoteLabel.Text = StringTable.GetString113();    // clear stale status on any mode change
            ClearNote();
        }

        /// <summary>
        /// Clears the list first so names from the previous category never mix in. With
        /// SelectedIndex at -1 the list stays empty, and otherwise the combo's displayed text is
        /// passed to LoadParameterNames.
        /// </summary>
        internal void RefreshItems(object sender, System.EventArgs e)
        {
            ParameterList.Items.Clear();
            if (CategoryCombo.SelectedIndex >= 0)
            {
                foreach (string item in LoadParameterNames(CategoryCombo.Text))
                    ParameterList.Items.Add(item);
            }

            ClearNote();
        }

        internal void OnItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            // ItemCheck fires before the checked state changes. BeginInvoke posts ClearNote to the
            // message queue so it runs after the change, which needs the list's window handle to
            // exist.
            ParameterList.BeginInvoke(new System.Action(ClearNote));
        }

        internal void HandleRefresh(object sender, System.EventArgs e) { ClearNote(); }
        internal void HandleToggle(object sender, System.EventArgs e) { ClearNote(); }
        internal void HandleChange(object sender, System.EventArgs e) { ClearNote(); }
        /// <summary>
        /// Recomputes the whole layout from the radios' current state, so repeated calls give the
        /// same result.
        /// </summary>
        internal void HandleSectionToggle(object sender, System.EventArgs e) { UpdateVisibility(); }
        /// <summary>
        /// The source combo can be used only while its check box is ticked.
        /// </summary>
        internal void OnSourceWorksetToggled(object sender, System.EventArgs e) { SourceWorksetCombo.Enabled = SourceWorksetCheck.Checked; }

        internal void OnActiveViewToggled(object sender, System.EventArgs e)
        {
            // Keep-pinned applies only together with the active view. Unchecking the active view
            // also unticks keep-pinned, so no disabled check box stays ticked.
            KeepPinnedCheck.Enabled = ActiveViewCheck.Checked;
            if (!ActiveViewCheck.Checked) KeepPinnedCheck.Checked = false;
            NoteLabel.Text = StringTable.GetString113();
        }

        /// <summary>
        /// Builds one fixed-width column scaled from the width, plus one auto-sized row for each
        /// control in the order given. GrowAndShrink fits the panel to its content, and with no
        /// controls it has zero rows.
        /// </summary>
        internal System.Windows.Forms.TableLayoutPanel CreateStack(int width, params System.Windows.Forms.Control[] controls)
        {
            var tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel
            {
                ColumnCount = 1,
                AutoSize = true,
                AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink,
                Dock = System.Windows.Forms.DockStyle.Top,
                BackColor = System.Drawing.Color.Transparent,
                Margin = new System.Windows.Forms.Padding(0)
            };
            tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, ToPixels(width)));
            tableLayoutPanel.RowCount = controls.Length;
            for (int i = 0; i < controls.Length; i++)
            {
                tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
                tableLayoutPanel.Controls.Add(controls[i], 0, i);
            }

            return tableLayoutPanel;
        }

        internal void ShowStatus(string text)
        {
            // The colour is set here because ClearNote changes only the text, so the label keeps
            // this colour afterwards.
            NoteLabel.ForeColor = ThemeColors.DisabledColor;
            NoteLabel.Text = text;
        }

        internal void HandleCancel(object sender, System.EventArgs e)
        {
            // DialogResult is set before Close so that a modal caller of ShowDialog receives
            // Cancel.
            OwnerForm.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            OwnerForm.Close();
        }
    }
}
