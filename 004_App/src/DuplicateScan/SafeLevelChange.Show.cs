/*
 * Builds the level change dialog in code, without a designer. Both combo boxes are filled from the
 * same list of levels, every checkbox and button is wired to the dialog object's handlers, and the
 * form is laid out in one column. Pair mode opens with the first two levels picked. The labels and
 * result text are refreshed once before the form is shown modally, and the choices stored in
 * Result are returned only on OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Speech;
using App.Strings;
using Embedded;

namespace DuplicateScan
{
    internal static partial class SafeLevelChange
    {
        /// <summary>
        /// Opens the level change dialog over the levels (lowest first) and returns the choices, or
        /// null when it is cancelled. It opens in pair mode with the first two levels picked.
        /// </summary>
        internal static LevelChangeOptions Show(IWin32Window owner, List<LevelInfo> levels)
        {
            // GrowAndShrink auto-sizing lets the form fit its column, which the column's undocking
            // below depends on.
            using var form = new Form
            {
                Text = DialogTitle, StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = ThemeColors.AccentTextColor, ForeColor = ThemeColors.LinkColor, Padding = new Padding(16)
            };
            // Scale is device DPI over 96, so 144 DPI gives 1.5.
            var dialog = new SafeLevelChangeDialog { OwnerForm = form, Levels = levels, Scale = form.DeviceDpiOrDefault() / 96.0 };
            // The dialog opens in pair mode.
            dialog.PairModeCheck = DialogFrame.CreateCheck("Move the elements of one level to another", true, dialog.OnModeChanged);
            dialog.FromLabel = dialog.CreateCaption("From level");
            dialog.SourceCombo = dialog.CreateLevelCombo();
            dialog.ElevationLabel = dialog.CreateWrappedLabel(0);
            dialog.ToLabel = dialog.CreateCaption("To level");
            dialog.TargetCombo = dialog.CreateLevelCombo();
            dialog.ChangeLabel = dialog.CreateWrappedLabel(0);
            // Both combos get the same entries, in the order of levels, so a given index means the
            // same level in either.
            foreach (ComboBox combo in new[] { dialog.SourceCombo, dialog.TargetCombo })
                combo.Items.AddRange(levels.Select(Describe).ToArray());
            dialog.ModeHeader = dialog.CreateHeading("Levels");
            dialog.ApplyAllCheck = DialogFrame.CreateCheck("Every level, not only building stories", true, dialog.OnScopeChanged);
            dialog.OffsetHeader = dialog.CreateHeading("Offsets");
            dialog.KeepOffsetsCheck = DialogFrame.CreateCheck("Keep offsets", false, dialog.OnKeepOffsetsChanged);
            dialog.RuleHeader = dialog.CreateHeading("Elevation rule");
            dialog.MatchRuleCheck = DialogFrame.CreateCheck("Match", false, dialog.OnRuleChanged);
            dialog.OffsetRuleCheck = DialogFrame.CreateCheck("Offset", false, dialog.OnRuleChanged);
            dialog.ModeNote = dialog.CreateWrappedLabel(0);
            dialog.ScopeNote = dialog.CreateWrappedLabel(0);
            dialog.OptionLabel = dialog.CreateHeading(string.Empty);
            dialog.ChangeModelCheck = DialogFrame.CreateCheck("Change the model (otherwise only report what would change)", true, dialog.OnChangeModelToggled);
            dialog.ConfirmCheck = DialogFrame.CreateCheck("Preview first, and ask before changing", true, dialog.OnOptionChanged);
            // Indented under ChangeModelCheck, whose option it qualifies.
            dialog.ConfirmCheck.Margin = new Padding(dialog.ScaleValue(20), 0, 0, 0);
            dialog.ReplaceDuplicatesCheck = DialogFrame.CreateCheck("Replace duplicates", false, dialog.OnOptionChanged);
            dialog.SummaryCheck = DialogFrame.CreateCheck("Summary", false, dialog.OnOptionChanged);
            dialog.ResultLabel = dialog.CreateWrappedLabel(0);
            dialog.StatusLabel = dialog.CreateWrappedLabel(0);
            // The handlers are attached before the selections are set below, so setting
            // SelectedIndex raises them.
            dialog.SourceCombo.SelectedIndexChanged += dialog.OnSourceChanged;
            dialog.TargetCombo.SelectedIndexChanged += dialog.OnTargetChanged;

            Button ok = ButtonFactory.CreateButton("Change level", true, v => dialog.ScaleValue(v));
            Button cancel = ButtonFactory.CreateButton("Cancel", false, v => dialog.ScaleValue(v));
            ok.Click += dialog.OnConfirmClicked;
            cancel.Click += dialog.OnCancelClicked;
            // Enter triggers OK and Esc triggers Cancel.
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            // Right-to-left flow places OK, added first, at the far right.
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Top, Margin = new Padding(0, dialog.ScaleValue(10), 0, 0) };
            buttons.Controls.AddRange(new Control[] { ok, cancel });

            TableLayoutPanel column = dialog.CreateColumn(600,
                dialog.CreateHeading(DialogTitle), dialog.PairModeCheck, dialog.FromLabel, dialog.SourceCombo, dialog.ElevationLabel, dialog.ToLabel, dialog.TargetCombo, dialog.ChangeLabel,
                dialog.ModeHeader, dialog.ApplyAllCheck, dialog.OffsetHeader, dialog.KeepOffsetsCheck, dialog.RuleHeader, dialog.MatchRuleCheck, dialog.OffsetRuleCheck,
                dialog.ModeNote, dialog.ScopeNote, dialog.OptionLabel, dialog.ChangeModelCheck, dialog.ConfirmCheck, dialog.ReplaceDuplicatesCheck, dialog.SummaryCheck,
                dialog.ResultLabel, dialog.StatusLabel, buttons);
            // Undocked, so the auto-sized form grows to the column's width.
            column.Dock = DockStyle.None;
            form.Controls.Add(column);
            // With one level, the target stays unselected; with none, both do.
            dialog.SourceCombo.SelectedIndex = levels.Count > 0 ? 0 : -1;
            dialog.TargetCombo.SelectedIndex = levels.Count > 1 ? 1 : -1;
            // Brings the labels and result text up to date with the initial selections.
            dialog.RefreshLabels();
            dialog.RefreshResultText();
            // Cancel or close returns null; the using disposes the form either way.
            return form.ShowDialog(owner) == DialogResult.OK ? dialog.Result : null;
        }

        private sealed partial class SafeLevelChangeDialog
        {
            public List<LevelInfo> Levels;
            public CheckBox PairModeCheck;
            public CheckBox ApplyAllCheck;
            public CheckBox KeepOffsetsCheck;
            public CheckBox MatchRuleCheck;
            public CheckBox OffsetRuleCheck;
            public CheckBox ChangeModelCheck;
            public CheckBox ConfirmCheck;
            public CheckBox ReplaceDuplicatesCheck;
            public CheckBox SummaryCheck;
            public LevelChangeOptions Result;

            /// <summary>Shows the chosen pair: how far the target lies above the source, and source → target.</summary>
            internal void RefreshPreview()
            {
                LevelInfo source = SelectedLevel(SourceCombo);
                LevelInfo target = SelectedLevel(TargetCombo);
                // If either combo has no level, both labels are cleared.
                bool both = source is not null && target is not null;
                // A source at 3.0 and a target at 6.5 give a difference of 3.5. A target below the
                // source gives a negative number.
                ElevationLabel.Text = both ? "Level difference: " + FormatNumber(target.DisplayElevation() - source.DisplayElevation()) + " m" : string.Empty;
                // Reads as the source name, the arrow separator, then the target name.
                ChangeLabel.Text = both ? source.Name() + StringTable.GetArrowSeparator() + target.Name() : string.Empty;
            }
        }
    }
}
