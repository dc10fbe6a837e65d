using System.Drawing;
using System.Windows.Forms;
using App.Speech;
using App.Strings;
using HostTypes;

namespace DuplicateScan;

internal static partial class ItemFormatter
{
    public const string DisplayTitle = "Grids & Levels";

    /// <summary>
    /// Modes without a case here, such as All, show every category; Planes covers both reference
    /// planes and scope boxes.
    /// </summary>
    internal static bool IsVisibleFor(ExportMode mode, RecordCategory category) => mode switch
    {
        ExportMode.Grids => category == RecordCategory.Grid,
        ExportMode.Planes => category == RecordCategory.ReferencePlane || category == RecordCategory.ScopeBox,
        ExportMode.Levels => category == RecordCategory.Level,
        _ => true
    };

    internal static string FormatLabel(IElementRecord record)
    {
        // The kind name is padded to 5 characters so names line up in a monospaced list; an empty
        // name falls back to the type name.
        var text = string.Concat(
            ProcessResult.KindName(record.Kind, false).ToUpperInvariant().PadRight(5),
            StringTable.GetNameSeparator(),
            record.Name.Length > 0 ? record.Name : record.TypeName);
        text = string.Concat(text, StringTable.GetCategorySeparator(), ProcessResult.CategoryName(record.Category));
        // The detail separator is only added when there is detail, so no trailing separator
        // appears.
        if (record.Detail.Length > 0)
        {
            text = string.Concat(text, StringTable.GetDetailSeparator(), record.Detail);
        }
        // Linked and pinned suffixes are appended in that order, so a linked pinned item shows
        // both.
        if (record.IsLinked)
        {
            text += StringTable.GetLinkedSuffix();
        }
        if (record.IsPinned)
        {
            text += StringTable.GetPinnedSuffix();
        }
        return text;
    }

    private sealed class ItemAccessors
    {
        public static readonly ItemAccessors Instance = new ItemAccessors();

        internal RowKind GetStatus(IElementRecord record) => record.Kind;

        internal string GetName(IElementRecord record) => record.Name;
    }

    private sealed partial class DialogBuilder
    {
        public double Scale;

        public TextBox NameBox;

        public CheckedListBox GridList;

        public Label CountLabel;

        public ComboBox LevelCombo;

        public List<(long, string)> ChoiceItems;

        public Button SelectAllButton;

        public Button ClearAllButton;

        public Label TitleLabel;

        public Label SummaryLabel;

        public Label MessageLabel;

        public Label StatusLabel;

        public Form DialogForm;

        public EventHandler ChangeHandler;

        /// <summary>
        /// Scales logical units to device pixels and rounds to the nearest pixel; at Scale 1.5, 14
        /// becomes 21.
        /// </summary>
        internal int ToPixels(double value) => (int)Math.Round(value * Scale);

        internal Label CreateHeading(string text) => new Label
        {
            Text = text,
            AutoSize = true,
            UseMnemonic = false,
            ForeColor = ThemeColors.LinkColor,
            Font = new Font(StringTable.GetString317(), 10.5f, FontStyle.Bold),
            Margin = new Padding(0, ToPixels(14d), 0, ToPixels(5d))
        };

        internal Label CreateCaption(string text) => new Label
        {
            Text = text,
            AutoSize = true,
            UseMnemonic = false,
            ForeColor = ThemeColors.AccentBackColor,
            Margin = new Padding(0, ToPixels(5d), 0, ToPixels(2d))
        };

        /// <summary>
        /// The maximum width shrinks by the indent, keeping the label's right edge at 676 scaled
        /// units; height 0 leaves height unlimited so text wraps.
        /// </summary>
        internal Label CreateIndentedLabel(int indent) => new Label
        {
            AutoSize = true,
            MaximumSize = new Size(ToPixels(676 - indent), 0),
            UseMnemonic = false,
            ForeColor = ThemeColors.AccentBackColor,
            Margin = new Padding(ToPixels(indent), ToPixels(4d), 0, ToPixels(2d))
        };

        /// <summary>
        /// Checks are made in a fixed order, so if more than one mode box is checked, Grids wins
        /// over Planes and Planes over Levels; none checked means All.
        /// </summary>
        internal ExportMode GetSelectedMode()
        {
            if (GridsModeCheck.Checked)
            {
                return ExportMode.Grids;
            }
            if (PlanesModeCheck.Checked)
            {
                return ExportMode.Planes;
            }
            if (LevelsModeCheck.Checked)
            {
                return ExportMode.Levels;
            }
            return ExportMode.All;
        }

        internal void RefreshLabels()
        {
            var mode = GetSelectedMode();
            // Select-all and clear-all only make sense when a single category is being chosen, so
            // they are hidden in All mode.
            var filtered = mode != ExportMode.All;
            foreach (var control in new Control[] { SelectAllButton, ClearAllButton })
            {
                control.Visible = filtered;
            }
            TitleLabel.Text = mode switch
            {
                ExportMode.Grids => StringTable.GetGridsTitle(),
                ExportMode.Planes => StringTable.GetPlanesTitle(),
                ExportMode.Levels => StringTable.GetLevelsTitle(),
                _ => StringTable.GetAllTitle()
            };
            SummaryLabel.Text = filtered ? StringTable.GetSummaryChoose() : StringTable.GetSummaryAll();
            // The message is reset before the preview updates, so stale text from an earlier mode
            // is not left behind.
            MessageLabel.Text = StringTable.GetString113();
            UpdatePreview();
        }

        internal void OnSelectionChanged(object sender, EventArgs e)
        {
            StatusLabel.ForeColor = ThemeColors.AccentBackColor;
            // The working text is set and the form repainted before the scan, so it shows while
            // the scan runs on this thread.
            StatusLabel.Text = LevelCombo.SelectedIndex < 0 ? StringTable.GetString113() : StringTable.GetWorkingText();
            DialogForm.Refresh();
            RunScan();
            // After the scan the status is either the warning text or cleared.
            StatusLabel.Text = LastResult != null && LastResult.HasWarnings ? StringTable.GetWarningText() : StringTable.GetString113();
        }

        internal void OnCheckChanged(object sender, EventArgs e) => RunScan();

        internal void OnRefreshClicked(object sender, EventArgs e) => RefreshLabels();

        internal void OnCheckAll(object sender, EventArgs e)
        {
            // Each SetItemChecked call can raise ItemCheck, so handlers run once per item.
            for (var i = 0; i < GridList.Items.Count; i++)
            {
                GridList.SetItemChecked(i, true);
            }
        }

        internal void OnUncheckAll(object sender, EventArgs e)
        {
            for (var i = 0; i < GridList.Items.Count; i++)
            {
                GridList.SetItemChecked(i, false);
            }
        }

        internal void OnToggleSubOption(object sender, EventArgs e)
        {
            // The sub-option is disabled and cleared with its parent, so it is never left checked
            // while disabled.
            SubOptionCheck.Enabled = ParentOptionCheck.Checked;
            if (!ParentOptionCheck.Checked)
            {
                SubOptionCheck.Checked = false;
            }
        }

        internal TableLayoutPanel CreateStack(int width, params Control[] controls)
        {
            var panel = new TableLayoutPanel
            {
                ColumnCount = 1,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Top,
                BackColor = Color.Transparent,
                Margin = new Padding(0)
            };
            // One absolute-width column of scaled width; each row auto-sizes to its control.
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ToPixels(width)));
            panel.RowCount = controls.Length;
            for (var i = 0; i < controls.Length; i++)
            {
                panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                panel.Controls.Add(controls[i], 0, i);
            }
            return panel;
        }

        internal void ShowMessage(string text)
        {
            MessageLabel.ForeColor = ThemeColors.DisabledColor;
            MessageLabel.Text = text;
        }

        internal void OnCancel(object sender, EventArgs e)
        {
            // Setting DialogResult before Close makes ShowDialog return Cancel.
            DialogForm.DialogResult = DialogResult.Cancel;
            DialogForm.Close();
        }
    }

    private sealed partial class TypeFilter
    {
        /// <summary>
        /// Unsupported records are excluded even in All mode, where every category is otherwise
        /// visible.
        /// </summary>
        internal bool Accepts(IElementRecord record) =>
            IsVisibleFor(Mode, record.Category) && record.Category != RecordCategory.Unsupported;
    }
}
