/*
 * Builds a modal dialog for changing levels either between one source and one target level (pair
 * mode) or across all levels, returning a LevelChangeOptions. The source and target combos index
 * into Levels, so a selected index maps straight to a LevelInfo. Change handlers clear the status
 * line and refresh the visible controls, preview and result text. OnConfirmClicked validates the
 * choices for the current mode, stores the options in Result and closes the form with OK.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using App.Speech;
using App.Strings;
using Embedded;

namespace DuplicateScan
{
    internal static partial class SafeLevelChange
    {
        /// <summary>
        /// Title text for the dialog.
        /// </summary>
        public const string DialogTitle = "Safe Level Change";

        /// <summary>
        /// Formats with the string-table format and invariant culture, so the decimal separator is
        /// always a period whatever the user's locale.
        /// </summary>
        private static string FormatNumber(double value)
        {
            return value.ToString(StringTable.GetString699(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Joins the level name, a separator, the formatted display elevation and a trailing
        /// string-table text.
        /// </summary>
        private static string Describe(LevelInfo level)
        {
            return string.Concat(level.Name(), StringTable.GetString3247(), FormatNumber(level.DisplayElevation()), StringTable.GetString1363());
        }

        /// <summary>
        /// Single shared instance whose methods read a level's elevation and name.
        /// </summary>
        private sealed class LevelAccessors
        {
            public static readonly LevelAccessors Instance = new LevelAccessors();

            internal double GetElevation(LevelInfo level) => level.Elevation();

            internal string GetName(LevelInfo level) => level.Name();
        }

        private sealed partial class SafeLevelChangeDialog
        {
            public double Scale;
            public ComboBox SourceCombo;
            public ComboBox TargetCombo;
            public Label ChangeLabel;
            public Label FromLabel;
            public Label ToLabel;
            public Label ElevationLabel;
            public Label ModeHeader;
            public Label OffsetHeader;
            public Label RuleHeader;
            public Label ModeNote;
            public Label ScopeNote;
            public Label StatusLabel;
            public Label OptionLabel;
            public Label ResultLabel;
            public Form OwnerForm;

            /// <summary>
            /// Scales a design-time size by the DPI factor and rounds to whole pixels.
            /// </summary>
            internal int ScaleValue(double value) => (int)Math.Round(value * Scale);

            internal Label CreateHeading(string text)
            {
                return new Label
                {
                    Text = text,
                    AutoSize = true,
                    UseMnemonic = false,
                    ForeColor = ThemeColors.LinkColor,
                    Font = new Font(StringTable.GetString317(), 10.5f, FontStyle.Bold),
                    Margin = new Padding(0, ScaleValue(14), 0, ScaleValue(5))
                };
            }

            internal Label CreateCaption(string text)
            {
                return new Label
                {
                    Text = text,
                    AutoSize = true,
                    UseMnemonic = false,
                    ForeColor = ThemeColors.AccentBackColor,
                    Margin = new Padding(0, ScaleValue(5), 0, ScaleValue(2))
                };
            }

            /// <summary>
            /// Wraps text at 600 minus the indent, scaled, and lets the height grow.
            /// </summary>
            internal Label CreateWrappedLabel(int indent)
            {
                return new Label
                {
                    AutoSize = true,
                    MaximumSize = new Size(ScaleValue(600 - indent), 0),
                    UseMnemonic = false,
                    ForeColor = ThemeColors.AccentBackColor,
                    Margin = new Padding(ScaleValue(indent), ScaleValue(4), 0, ScaleValue(2))
                };
            }

            /// <summary>
            /// DropDownList allows only listed levels to be picked; IntegralHeight is off so the
            /// scaled 300-pixel drop-down height is used as given.
            /// </summary>
            internal ComboBox CreateLevelCombo()
            {
                return new ComboBox
                {
                    DropDownStyle = ComboBoxStyle.DropDownList,
                    Width = ScaleValue(600),
                    FlatStyle = FlatStyle.Flat,
                    BackColor = ThemeColors.PrimaryBackColor,
                    ForeColor = ThemeColors.AccentTextColor,
                    IntegralHeight = false,
                    DropDownHeight = ScaleValue(300),
                    Margin = new Padding(0, 0, 0, ScaleValue(4))
                };
            }

            /// <summary>
            /// Returns null when nothing is selected; otherwise the index is read from Levels,
            /// which assumes the combo lists levels in Levels order.
            /// </summary>
            internal LevelInfo SelectedLevel(ComboBox combo)
            {
                if (combo.SelectedIndex < 0)
                    return null;
                return Levels[combo.SelectedIndex];
            }

            /// <summary>
            /// Shows the source and target controls only in pair mode and the all-levels controls
            /// only otherwise, resets the notes and status, picks the option caption for the mode
            /// and refreshes the preview.
            /// </summary>
            internal void RefreshLabels()
            {
                bool pairMode = PairModeCheck.Checked;
                foreach (Control control in new Control[] { FromLabel, ToLabel, SourceCombo, ElevationLabel, TargetCombo, ChangeLabel })
                    control.Visible = pairMode;
                foreach (Control control in new Control[] { ModeHeader, ApplyAllCheck, OffsetHeader, KeepOffsetsCheck, RuleHeader })
                    control.Visible = !pairMode;
                ModeNote.Text = StringTable.GetString3971();
                ScopeNote.Text = StringTable.GetString3673();
                StatusLabel.Text = string.Empty;
                OptionLabel.Text = pairMode ? StringTable.GetString3973() : StringTable.GetString3972();
                RefreshPreview();
            }

            internal void RefreshResultText()
            {
                // Summary takes precedence over the match rule, and the remaining text is used
                // when neither is checked.
                ResultLabel.Text = SummaryCheck.Checked
                    ? StringTable.GetString3976()
                    : MatchRuleCheck.Checked ? StringTable.GetString3975() : StringTable.GetString3974();
            }

            internal void OnModeChanged(object sender, EventArgs e)
            {
                RefreshLabels();
            }

            internal void OnScopeChanged(object sender, EventArgs e)
            {
                RefreshLabels();
            }

            /// <summary>
            /// Clears any error shown by ShowError.
            /// </summary>
            internal void ResetStatus()
            {
                StatusLabel.Text = string.Empty;
            }

            internal void OnSourceChanged(object sender, EventArgs e)
            {
                ResetStatus();
                RefreshPreview();
            }

            internal void OnTargetChanged(object sender, EventArgs e)
            {
                ResetStatus();
                RefreshPreview();
            }

            /// <summary>
            /// Only clears the status line.
            /// </summary>
            internal void OnResetClicked(object sender, EventArgs e)
            {
                ResetStatus();
            }

            internal void OnClearClicked(object sender, EventArgs e)
            {
                ResetStatus();
            }

            internal void OnOptionChanged(object sender, EventArgs e)
            {
                RefreshResultText();
            }

            internal void OnRuleChanged(object sender, EventArgs e)
            {
                RefreshResultText();
            }

            internal void OnKeepOffsetsChanged(object sender, EventArgs e)
            {
                RefreshResultText();
            }

            internal void OnChangeModelToggled(object sender, EventArgs e)
            {
                // Confirmation only applies when the model is changed, so it is disabled and
                // cleared without it.
                ConfirmCheck.Enabled = ChangeModelCheck.Checked;
                if (!ChangeModelCheck.Checked)
                    ConfirmCheck.Checked = false;
            }

            /// <summary>
            /// Builds a single scaled column with one auto-sized row per control in the given
            /// order.
            /// </summary>
            internal TableLayoutPanel CreateColumn(int width, params Control[] controls)
            {
                var t = new TableLayoutPanel
                {
                    ColumnCount = 1,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Dock = DockStyle.Top,
                    BackColor = Color.Transparent,
                    Margin = new Padding(0)
                };
                t.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ScaleValue(width)));
                t.RowCount = controls.Length;
                for (int i = 0; i < controls.Length; i++)
                {
                    t.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    t.Controls.Add(controls[i], 0, i);
                }
                return t;
            }

            /// <summary>
            /// Shows the message in the error colour and keeps the dialog open.
            /// </summary>
            internal void ShowError(string message)
            {
                StatusLabel.ForeColor = ThemeColors.DisabledColor;
                StatusLabel.Text = message;
            }

            /// <summary>
            /// Validates in order and stops at the first failure. Pair mode needs two selected
            /// levels that differ, and all mode needs at least two levels. Either mode needs
            /// ChangeModel or ReplaceDuplicates checked.
            /// </summary>
            internal void OnConfirmClicked(object sender, EventArgs e)
            {
                bool pairMode = PairModeCheck.Checked;
                LevelInfo source = SelectedLevel(SourceCombo);
                LevelInfo target = SelectedLevel(TargetCombo);
                if (pairMode)
                {
                    if (source is null || target is null)
                    {
                        ShowError(StringTable.GetString3977());
                        return;
                    }
                    // Picking the same level on both sides is rejected by comparing ids.
                    if (source.Id() == target.Id())
                    {
                        ShowError(StringTable.GetString3978());
                        return;
                    }
                }
                else if (Levels.Count < 2)
                {
                    // All-levels mode needs at least two levels to work between.
                    ShowError(StringTable.GetString3979());
                    return;
                }
                // Confirming with both actions unchecked would do nothing, so it is rejected.
                if (!ChangeModelCheck.Checked && !ReplaceDuplicatesCheck.Checked)
                {
                    ShowError(StringTable.GetString3980());
                    return;
                }

                var options = new LevelChangeOptions();
                options.Mode = pairMode ? LevelChangeMode.Pair : LevelChangeMode.All;
                // Ids fall back to 0 when no level is selected, which can happen in all-levels
                // mode.
                options.SourceId = source?.Id() ?? 0L;
                options.TargetId = target?.Id() ?? 0L;
                // Pair mode always applies to all; in all-levels mode the checkbox decides.
                options.ApplyAll = pairMode || ApplyAllCheck.Checked;
                // KeepOffsets is only honoured outside pair mode.
                options.KeepOffsets = !pairMode && KeepOffsetsCheck.Checked;
                // Match takes precedence over Offset, and Keep is used when neither is checked.
                options.ElevationRule = MatchRuleCheck.Checked
                    ? ElevationRuleKind.Match
                    : OffsetRuleCheck.Checked ? ElevationRuleKind.Offset : ElevationRuleKind.Keep;
                options.ChangeModel = ChangeModelCheck.Checked;
                options.ReplaceDuplicates = ReplaceDuplicatesCheck.Checked;
                // ConfirmFirst is forced off whenever the model is not to be changed.
                options.ConfirmFirst = ConfirmCheck.Checked && ChangeModelCheck.Checked;
                Result = options;
                // Setting DialogResult before Close makes the caller's ShowDialog return OK.
                OwnerForm.DialogResult = DialogResult.OK;
                OwnerForm.Close();
            }

            internal void OnCancelClicked(object sender, EventArgs e)
            {
                // Closes with Cancel and leaves Result unset.
                OwnerForm.DialogResult = DialogResult.Cancel;
                OwnerForm.Close();
            }
        }
    }
}
