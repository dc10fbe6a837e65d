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
            using var form = new Form
            {
                Text = DialogTitle, StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = ThemeColors.AccentTextColor, ForeColor = ThemeColors.LinkColor, Padding = new Padding(16)
            };
            var d = new SafeLevelChangeDialog { OwnerForm = form, Levels = levels, Scale = form.DeviceDpiOrDefault() / 96.0 };
            d.PairModeCheck = DialogFrame.CreateCheck("Move the elements of one level to another", true, d.OnModeChanged);
            d.FromLabel = d.CreateCaption("From level");
            d.SourceCombo = d.CreateLevelCombo();
            d.ElevationLabel = d.CreateWrappedLabel(0);
            d.ToLabel = d.CreateCaption("To level");
            d.TargetCombo = d.CreateLevelCombo();
            d.ChangeLabel = d.CreateWrappedLabel(0);
            foreach (ComboBox combo in new[] { d.SourceCombo, d.TargetCombo })
                combo.Items.AddRange(levels.Select(Describe).ToArray());
            d.ModeHeader = d.CreateHeading("Levels");
            d.ApplyAllCheck = DialogFrame.CreateCheck("Every level, not only building stories", true, d.OnScopeChanged);
            d.OffsetHeader = d.CreateHeading("Offsets");
            d.KeepOffsetsCheck = DialogFrame.CreateCheck("Keep offsets", false, d.OnKeepOffsetsChanged);
            d.RuleHeader = d.CreateHeading("Elevation rule");
            d.MatchRuleCheck = DialogFrame.CreateCheck("Match", false, d.OnRuleChanged);
            d.OffsetRuleCheck = DialogFrame.CreateCheck("Offset", false, d.OnRuleChanged);
            d.ModeNote = d.CreateWrappedLabel(0);
            d.ScopeNote = d.CreateWrappedLabel(0);
            d.OptionLabel = d.CreateHeading(string.Empty);
            d.ChangeModelCheck = DialogFrame.CreateCheck("Change the model (otherwise only report what would change)", true, d.OnChangeModelToggled);
            d.ConfirmCheck = DialogFrame.CreateCheck("Preview first, and ask before changing", true, d.OnOptionChanged);
            d.ConfirmCheck.Margin = new Padding(d.ScaleValue(20), 0, 0, 0);
            d.ReplaceDuplicatesCheck = DialogFrame.CreateCheck("Replace duplicates", false, d.OnOptionChanged);
            d.SummaryCheck = DialogFrame.CreateCheck("Summary", false, d.OnOptionChanged);
            d.ResultLabel = d.CreateWrappedLabel(0);
            d.StatusLabel = d.CreateWrappedLabel(0);
            d.SourceCombo.SelectedIndexChanged += d.OnSourceChanged;
            d.TargetCombo.SelectedIndexChanged += d.OnTargetChanged;

            Button ok = ButtonFactory.CreateButton("Change level", true, v => d.ScaleValue(v));
            Button cancel = ButtonFactory.CreateButton("Cancel", false, v => d.ScaleValue(v));
            ok.Click += d.OnConfirmClicked;
            cancel.Click += d.OnCancelClicked;
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Top, Margin = new Padding(0, d.ScaleValue(10), 0, 0) };
            buttons.Controls.AddRange(new Control[] { ok, cancel });

            TableLayoutPanel column = d.CreateColumn(600,
                d.CreateHeading(DialogTitle), d.PairModeCheck, d.FromLabel, d.SourceCombo, d.ElevationLabel, d.ToLabel, d.TargetCombo, d.ChangeLabel,
                d.ModeHeader, d.ApplyAllCheck, d.OffsetHeader, d.KeepOffsetsCheck, d.RuleHeader, d.MatchRuleCheck, d.OffsetRuleCheck,
                d.ModeNote, d.ScopeNote, d.OptionLabel, d.ChangeModelCheck, d.ConfirmCheck, d.ReplaceDuplicatesCheck, d.SummaryCheck,
                d.ResultLabel, d.StatusLabel, buttons);
            // Undocked, so the auto-sized form grows to the column's width.
            column.Dock = DockStyle.None;
            form.Controls.Add(column);
            d.SourceCombo.SelectedIndex = levels.Count > 0 ? 0 : -1;
            d.TargetCombo.SelectedIndex = levels.Count > 1 ? 1 : -1;
            d.RefreshLabels();
            d.RefreshResultText();
            return form.ShowDialog(owner) == DialogResult.OK ? d.Result : null;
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
                bool both = source is not null && target is not null;
                ElevationLabel.Text = both ? "Level difference: " + FormatNumber(target.DisplayElevation() - source.DisplayElevation()) + " m" : string.Empty;
                ChangeLabel.Text = both ? source.Name() + StringTable.GetArrowSeparator() + target.Name() : string.Empty;
            }
        }
    }
}
