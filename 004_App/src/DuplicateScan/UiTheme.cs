/*
 * Builds the styled WinForms pieces used by the plugin dialogs: a shared colour palette, fonts
 * chosen by family name, click handlers that show errors instead of throwing, and one-line flow
 * rows that size to their content. The report dialog class holds its controls and a scale factor,
 * and every pixel measure it sets passes through ScaleValue, so spacing grows with that factor.
 * Its helpers also read the chosen unit, put a chosen save path into the path box, and cancel the
 * form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using App.Strings;

namespace DuplicateScan;

/// <summary>Shared WinForms styling for the plugin dialogs.</summary>
internal static partial class UiTheme
{
    public const string AppTitle = "Cable Length Checker";

    private static readonly Color Ink = Color.FromArgb(17, 24, 39);
    private static readonly Color Muted = Color.FromArgb(107, 114, 128);
    private static readonly Color Border = Color.FromArgb(229, 231, 235);
    private static readonly Color Surface = Color.FromArgb(249, 250, 251);
    private static readonly Color Primary = Color.FromArgb(37, 99, 235);
    private static readonly Color Highlight = Color.FromArgb(191, 203, 230);
    private static readonly Color InvalidBg = Color.FromArgb(254, 226, 226);

    /// <summary>
    /// Bold selects a different font family string instead of setting FontStyle.Bold, and the size
    /// is narrowed to float for the Font constructor.
    /// </summary>
    private static Font Font(double size, bool bold = false) =>
        new(bold ? StringTable.GetString317() : StringTable.GetString206(), (float)size);

    /// <summary>
    /// Catches every exception from the action and shows its message, so a failing click never
    /// escapes the event handler.
    /// </summary>
    private static EventHandler Click(Action action) => (_, _) =>
    {
        try { action(); }
        catch (Exception ex) { MessageBox.Show(ex.Message, StringTable.DialogError()); }
    };

    /// <summary>A row with AutoSizeMode=GrowAndShrink hugs only its own content, so the dialog
    /// auto-sizes to the real wrapped width instead of the fixed row width.</summary>
    internal static FlowLayoutPanel CreateFlowPanel(params Control[] ctrls)
    {
        // WrapContents false keeps every control on a single line, and the left anchor keeps the
        // row from stretching across its parent.
        var row = new FlowLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = false,
            Margin = new Padding(0),
            Anchor = AnchorStyles.Left
        };
        row.Controls.AddRange(ctrls);
        return row;
    }

    /// <summary>
    /// Invalid input gets InvalidBg, and valid input is reset to white rather than to any earlier
    /// colour.
    /// </summary>
    internal static void ShadeTextBox(TextBox box, bool valid) =>
        box.BackColor = valid ? Color.White : InvalidBg;

    [Serializable]
    private sealed class PredicateCache
    {
        public static readonly PredicateCache Instance = new();
        public static Func<bool, bool> IdentityPredicate;
        public static Func<TreeNode, bool> CheckedPredicate;

        internal bool IsTrue(bool value) => value;

        internal bool IsChecked(TreeNode node) => node.Checked;
    }

    private sealed partial class ReportDialog
    {
        public double ScaleFactor;
        public ComboBox UnitCombo;
        public Dictionary<long, bool> ElementChecks;
        public Label StatusLabel;
        public Button ActionButton;
        public TextBox FactorTextBox;
        public bool IsRunning;
        public TreeView ElementTree;
        public HashSet<long> SelectedIds;
        public Form OwnerForm;
        public TextBox FirstTextBox;
        public TextBox SecondTextBox;
        public TextBox PathTextBox;
        public CheckBox ShowIdsCheckBox;
        public CheckBox ShowWarningsCheckBox;
        public string SelectedUnit;

        /// <summary>
        /// Math.Round uses banker's rounding by default, so with ScaleFactor 1.25 a value of 6
        /// gives 7.5 and rounds to 8, but 10 gives 12.5 and rounds to 12.
        /// </summary>
        internal int ScaleValue(double value) => (int)Math.Round(value * ScaleFactor);

        internal Label CreateLabel(string text, Color? color = null, double size = 9.5, bool bold = false)
        {
            var label = new Label { Text = text, AutoSize = true, Font = UiTheme.Font(size, bold) };
            // A null color falls back to Ink.
            label.ForeColor = color ?? Ink;
            label.Anchor = AnchorStyles.Left;
            // Only a right margin is set, which spaces the label from the next control in its row.
            label.Margin = new Padding(0, 0, ScaleValue(8), 0);
            return label;
        }

        internal Button CreateButton(string text, bool primary = false)
        {
            var button = new Button { Text = text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            button.FlatStyle = FlatStyle.Flat;
            button.Cursor = Cursors.Hand;
            button.UseVisualStyleBackColor = false;
            button.Margin = new Padding(ScaleValue(6), 0, 0, 0);
            // Primary buttons get the accent fill, white bold text, no border and larger padding,
            // while the others stay white with a bordered outline and a hover shade.
            if (primary)
            {
                button.Padding = new Padding(ScaleValue(18), ScaleValue(6), ScaleValue(18), ScaleValue(6));
                button.BackColor = Primary;
                button.ForeColor = Color.White;
                button.Font = UiTheme.Font(9.5, true);
                button.FlatAppearance.BorderSize = 0;
            }
            else
            {
                button.Padding = new Padding(ScaleValue(10), ScaleValue(3), ScaleValue(10), ScaleValue(3));
                button.BackColor = Color.White;
                button.ForeColor = Ink;
                button.FlatAppearance.BorderColor = Border;
                button.FlatAppearance.MouseOverBackColor = Surface;
            }
            return button;
        }

        internal TextBox CreateTextBox(string text, int width)
        {
            var box = new TextBox { Text = text, Width = ScaleValue(width) };
            box.BorderStyle = BorderStyle.FixedSingle;
            box.Anchor = AnchorStyles.Left;
            box.Margin = new Padding(0, ScaleValue(3), ScaleValue(6), ScaleValue(3));
            return box;
        }

        internal CheckBox CreateCheckBox(string text, bool isChecked) => new CheckBox
        {
            Text = text,
            AutoSize = true,
            Checked = isChecked,
            Anchor = AnchorStyles.Left,
            Margin = new Padding(0, ScaleValue(3), ScaleValue(16), ScaleValue(3))
        };

        /// <summary>
        /// Only index 1 maps to the secondary unit, and any other index, including -1 when nothing
        /// is selected, returns the first unit string.
        /// </summary>
        internal string GetSelectedUnit() =>
            UnitCombo.SelectedIndex != 1 ? StringTable.GetString278() : StringTable.SecondaryUnit();

        internal void ShowError(string message) =>
            MessageBox.Show(OwnerForm, message, StringTable.WarningTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);

        internal void EnableInputs() => SetInputsEnabled(true);

        internal void DisableInputs() => SetInputsEnabled(false);

        internal void ChooseSavePath()
        {
            using var dialog = new SaveFileDialog
            {
                Title = StringTable.SaveReportTitle(),
                Filter = StringTable.GetString172(),
                DefaultExt = StringTable.ReportExtension(),
                AddExtension = true
            };
            // The trimmed text decides whether to seed the dialog, and blank input leaves the
            // dialog's defaults.
            var current = PathTextBox.Text.Trim();
            if (current.Length > 0)
            {
                // GetDirectoryName can return null or empty for a bare name, and a folder that no
                // longer exists is skipped, so the dialog only opens in a real directory.
                var directory = Path.GetDirectoryName(current);
                if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
                    dialog.InitialDirectory = directory;
                dialog.FileName = Path.GetFileName(current);
            }
            // Only OK replaces the path, and cancelling keeps the previous text.
            if (dialog.ShowDialog(OwnerForm) == DialogResult.OK)
                PathTextBox.Text = dialog.FileName;
        }

        internal void CancelAndClose()
        {
            // DialogResult is set before Close so the code that showed the form reads Cancel.
            OwnerForm.DialogResult = DialogResult.Cancel;
            OwnerForm.Close();
        }
    }
}
