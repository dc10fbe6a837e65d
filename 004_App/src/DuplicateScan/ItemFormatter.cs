/*
 * Builds and runs the Windows Forms dialog for picking a link and the rows to act on, then turns
 * its state into SyncSettings. ShowSyncDialog has DialogBuilder.Build lay out the form. Choosing a
 * link or a mode calls the scan delegate again, while typing a name only re-lists the last
 * ProcessResult through TypeFilter and a name match. GridList and Shown are filled side by side,
 * so a checked index maps straight to its record when OK is pressed. The mode checkboxes are not
 * exclusive: GetSelectedMode takes the first checked in the order grids, planes, levels, and
 * otherwise falls back to all.
 */
using System.Drawing;
using System.Windows.Forms;
using App.Speech;
using App.Strings;
using HostTypes;

namespace DuplicateScan;

internal static partial class ItemFormatter
{
    /// <summary>
    /// The command uses this text for the dialog title, the progress window and the transaction
    /// name.
    /// </summary>
    public const string DisplayTitle = "Grids & Levels";

    /// <summary>
    /// Planes covers both reference planes and scope boxes; All, and any other value, shows every
    /// category.
    /// </summary>
    internal static bool IsVisibleFor(ExportMode mode, RecordCategory category) => mode switch
    {
        ExportMode.Grids => category == RecordCategory.Grid,
        ExportMode.Planes => category == RecordCategory.ReferencePlane || category == RecordCategory.ScopeBox,
        ExportMode.Levels => category == RecordCategory.Level,
        _ => true
    };

    /// <summary>
    /// The kind name is upper-cased and padded to at least five characters, so a four-letter kind
    /// gets one trailing space and names line up in the monospace list; a row with an empty name
    /// shows its type name instead.
    /// </summary>
    internal static string FormatLabel(IElementRecord record)
    {
        var text = string.Concat(
            ProcessResult.KindName(record.Kind, false).ToUpperInvariant().PadRight(5),
            StringTable.GetNameSeparator(),
            record.Name.Length > 0 ? record.Name : record.TypeName);
        text = string.Concat(text, StringTable.GetCategorySeparator(), ProcessResult.CategoryName(record.Category));
        // The detail, linked and pinned parts are appended only when present, in that order.
        if (record.Detail.Length > 0)
        {
            text = string.Concat(text, StringTable.GetDetailSeparator(), record.Detail);
        }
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

    /// <summary>
    /// Shows the grids and levels dialog for the host's loaded links: the chosen link is scanned
    /// at once and its differing rows listed, all checked, under the chosen mode. OK fills the
    /// settings (mode, link, checked rows) and returns true; Cancel or closing returns false.
    /// </summary>
    internal static bool ShowSyncDialog(List<(long, string)> links, SyncSettings settings, Func<long, ProcessResult> scan)
    {
        var builder = new DialogBuilder { Links = links, Scan = scan };
        using var form = builder.Build();
        // Even after OK, the method returns false and leaves settings untouched when no link is
        // selected.
        if (form.ShowDialog() != DialogResult.OK || builder.LinkCombo.SelectedIndex < 0)
        {
            return false;
        }
        var mode = builder.GetSelectedMode();
        settings.Mode = mode;
        settings.LinkId = links[builder.LinkCombo.SelectedIndex].Item1;
        // Grids are included only in Grids or All mode, so Planes mode leaves both include flags
        // false.
        settings.IncludeGrids = mode == ExportMode.Grids || mode == ExportMode.All;
        // Levels need the sync-levels checkbox as well as Levels or All mode.
        settings.IncludeLevels = builder.SyncLevelsCheck.Checked && (mode == ExportMode.Levels || mode == ExportMode.All);
        // Each checked index is mapped through Shown, whose order matches GridList; Element rows
        // are kept only while keep-in-place is checked, and every other checked row's id is kept.
        // For example, with a checked grid and a checked element and keep-in-place off, only the
        // grid's id is stored.
        settings.SelectedIds = new HashSet<long>(builder.GridList.CheckedIndices.Cast<int>()
            .Select(i => builder.Shown[i])
            .Where(r => r.Kind != RowKind.Element || builder.KeepInPlaceCheck.Checked)
            .Select(r => r.Id));
        return true;
    }

    private sealed class ItemAccessors
    {
        public static readonly ItemAccessors Instance = new ItemAccessors();

        internal RowKind GetStatus(IElementRecord record) => record.Kind;

        /// <summary>
        /// UpdatePreview matches the name box text against this value.
        /// </summary>
        internal string GetName(IElementRecord record) => record.Name;
    }

    private sealed partial class DialogBuilder
    {
        /// <summary>
        /// This DPI factor is set in Build from the form's horizontal DPI, and ToPixels depends on
        /// it, so it must be set before any sized control is created.
        /// </summary>
        public double Scale;

        public TextBox NameBox;

        public CheckedListBox GridList;

        public Label CountLabel;

        public ComboBox LinkCombo;

        public List<(long, string)> Links;

        public Button SelectAllButton;

        public Button ClearAllButton;

        public Label TitleLabel;

        public Label SummaryLabel;

        public Label MessageLabel;

        public Label StatusLabel;

        public Form DialogForm;

        /// <summary>
        /// Holds OnModeChanged; each mode checkbox subscribes this handler to its CheckedChanged
        /// event.
        /// </summary>
        public EventHandler ChangeHandler;

        public CheckBox GridsModeCheck;

        public CheckBox PlanesModeCheck;

        public CheckBox LevelsModeCheck;

        /// <summary>Bring levels in line.</summary>
        public CheckBox SyncLevelsCheck;

        /// <summary>Keep the checked elements on a moved level in place.</summary>
        public CheckBox KeepInPlaceCheck;

        /// <summary>Scans the link with the given instance id.</summary>
        public Func<long, ProcessResult> Scan;

        /// <summary>
        /// Null until a link is chosen; every RunScan replaces it.
        /// </summary>
        public ProcessResult LastResult;

        /// <summary>The records listed in GridList, in its order.</summary>
        public List<IElementRecord> Shown = new List<IElementRecord>();

        /// <summary>
        /// Logical 96-DPI units are scaled and rounded: at Scale 1.5, 14 becomes 21, and at Scale
        /// 1.25, 5 becomes 6 (from 6.25).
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
        /// The maximum width of 676 minus the indent keeps text inside the 680-wide stack and wraps
        /// longer text; a height of 0 leaves the height unbounded.
        /// </summary>
        internal Label CreateIndentedLabel(int indent) => new Label
        {
            AutoSize = true,
            MaximumSize = new Size(ToPixels(676 - indent), 0),
            UseMnemonic = false,
            ForeColor = ThemeColors.AccentBackColor,
            Margin = new Padding(ToPixels(indent), ToPixels(4d), 0, ToPixels(2d))
        };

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
            // Any single-kind mode counts as filtered, and only then are the check-all and
            // uncheck-all buttons shown.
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
            // The message is cleared before UpdatePreview, which shows it again if the current
            // result carries an error.
            MessageLabel.Text = StringTable.GetString113();
            UpdatePreview();
        }

        internal void OnSelectionChanged(object sender, EventArgs e)
        {
            StatusLabel.ForeColor = ThemeColors.AccentBackColor;
            // Refresh repaints the form so the working text is visible before the scan, which runs
            // on the UI thread and blocks until it is done.
            StatusLabel.Text = LinkCombo.SelectedIndex < 0 ? StringTable.GetString113() : StringTable.GetWorkingText();
            DialogForm.Refresh();
            RunScan();
            // The status shows the warning text only when the result reports warnings; otherwise
            // it is cleared.
            StatusLabel.Text = LastResult != null && LastResult.HasWarnings ? StringTable.GetWarningText() : StringTable.GetString113();
        }

        /// <summary>
        /// A mode change scans the chosen link again and then re-lists its rows.
        /// </summary>
        internal void OnModeChanged(object sender, EventArgs e) => RunScan();

        /// <summary>
        /// Typing in the name box re-lists the last result without scanning again.
        /// </summary>
        internal void OnNameFilterChanged(object sender, EventArgs e) => RefreshLabels();

        internal void OnCheckAll(object sender, EventArgs e)
        {
            // Only the listed rows are checked; rows hidden by the mode or the name filter are not
            // in GridList, so they never reach the selection.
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
            // Keep-in-place is usable only while levels are synced; unchecking level sync also
            // clears it, so ShowSyncDialog then drops every Element row.
            KeepInPlaceCheck.Enabled = SyncLevelsCheck.Checked;
            if (!SyncLevelsCheck.Checked)
            {
                KeepInPlaceCheck.Checked = false;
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
            // The stack has one column of fixed scaled width, and each control gets its own
            // auto-sized row in argument order.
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
            // Messages are drawn in the disabled color.
            MessageLabel.ForeColor = ThemeColors.DisabledColor;
            MessageLabel.Text = text;
        }

        internal void OnCancel(object sender, EventArgs e)
        {
            // With Cancel set, ShowDialog returns Cancel and ShowSyncDialog returns false.
            DialogForm.DialogResult = DialogResult.Cancel;
            DialogForm.Close();
        }

        /// <summary>Scans the chosen link (nothing chosen: no result) and shows it under the current mode.</summary>
        internal void RunScan()
        {
            // The scan runs synchronously, and RefreshLabels then re-lists its rows under the
            // current mode.
            LastResult = LinkCombo.SelectedIndex < 0 ? null : Scan(Links[LinkCombo.SelectedIndex].Item1);
            RefreshLabels();
        }

        /// <summary>
        /// Lists the rows of the last scan that the mode shows and whose name holds the name box's
        /// text, all checked; a scan error is shown as the message.
        /// </summary>
        internal void UpdatePreview()
        {
            var filter = new TypeFilter { Mode = GetSelectedMode() };
            var text = NameBox.Text.Trim();
            GridList.BeginUpdate();
            // Items and Shown are cleared and refilled together so that GridList index i is always
            // Shown[i]; every row is re-added checked, so unchecks made before a mode or name
            // change are lost.
            GridList.Items.Clear();
            Shown.Clear();
            // A null LastResult lists nothing, and an empty name box matches every row because
            // IndexOf of an empty string returns 0; the match is an ordinal, case-insensitive
            // substring test.
            foreach (var record in LastResult?.GetRows() ?? new ExportRow[0])
            {
                if (filter.Accepts(record) && ItemAccessors.Instance.GetName(record).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Shown.Add(record);
                    GridList.Items.Add(FormatLabel(record), true);
                }
            }
            GridList.EndUpdate();
            CountLabel.Text = Shown.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // A scan error is shown only after the list has been rebuilt, which leaves the list
            // empty or partial as the result gives it.
            if (LastResult?.GetError() != null)
            {
                ShowMessage(LastResult.GetError());
            }
        }

        internal Form Build()
        {
            DialogForm = new Form
            {
                Text = DisplayTitle, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen,
                MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = ThemeColors.PrimaryTextColor
            };
            using (var graphics = DialogForm.CreateGraphics())
            {
                // 96 DPI gives Scale 1 and 120 DPI gives 1.25.
                Scale = graphics.DpiX / 96.0;
            }
            TitleLabel = CreateHeading(string.Empty);
            SummaryLabel = CreateCaption(string.Empty);
            LinkCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = ToPixels(400d) };
            foreach (var (_, title) in Links)
            {
                LinkCombo.Items.Add(title);
            }
            // ChangeHandler is assigned before ModeCheck runs, so each mode checkbox subscribes
            // the mode handler.
            ChangeHandler = OnModeChanged;
            CheckBox ModeCheck(RecordCategory category)
            {
                var check = new CheckBox { Text = ProcessResult.CategoryName(category), AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.AccentBackColor };
                check.CheckedChanged += ChangeHandler;
                return check;
            }
            GridsModeCheck = ModeCheck(RecordCategory.Grid);
            PlanesModeCheck = ModeCheck(RecordCategory.ReferencePlane);
            LevelsModeCheck = ModeCheck(RecordCategory.Level);
            var modes = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
            modes.Controls.AddRange([GridsModeCheck, PlanesModeCheck, LevelsModeCheck]);
            NameBox = new TextBox { Width = ToPixels(400d) };
            NameBox.TextChanged += OnNameFilterChanged;
            GridList = new CheckedListBox { CheckOnClick = true, IntegralHeight = false, Width = ToPixels(660d), Height = ToPixels(260d), Font = new Font(FontFamily.GenericMonospace, 9f) };
            // The button captions are enum names: "Checked" and "Unchecked" here, and "OK" and
            // "Cancel" below.
            SelectAllButton = ButtonFactory.CreateButton(CheckState.Checked.ToString(), false, ToPixels);
            SelectAllButton.Click += OnCheckAll;
            ClearAllButton = ButtonFactory.CreateButton(CheckState.Unchecked.ToString(), false, ToPixels);
            ClearAllButton.Click += OnUncheckAll;
            CountLabel = CreateCaption(string.Empty);
            var listButtons = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
            listButtons.Controls.AddRange([SelectAllButton, ClearAllButton, CountLabel]);
            // Both level options start checked, so by default levels are synced and elements on
            // moved levels stay in place.
            SyncLevelsCheck = new CheckBox { Text = ProcessResult.KindName(RowKind.Level, true), Checked = true, AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.AccentBackColor };
            SyncLevelsCheck.CheckedChanged += OnToggleSubOption;
            KeepInPlaceCheck = new CheckBox { Text = ProcessResult.KindName(RowKind.Element, true), Checked = true, AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.AccentBackColor, Margin = new Padding(ToPixels(20d), 0, 0, 0) };
            MessageLabel = CreateIndentedLabel(0);
            StatusLabel = CreateIndentedLabel(0);
            var ok = ButtonFactory.CreateButton(DialogResult.OK.ToString(), true, ToPixels);
            // Setting DialogResult on the OK button closes the form with OK without any click
            // handler.
            ok.DialogResult = DialogResult.OK;
            var cancel = ButtonFactory.CreateButton(DialogResult.Cancel.ToString(), false, ToPixels);
            cancel.Click += OnCancel;
            var buttons = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0, ToPixels(10d), 0, 0) };
            buttons.Controls.AddRange([ok, cancel]);
            var stack = CreateStack(680, TitleLabel, SummaryLabel, LinkCombo, modes, NameBox, GridList, listButtons,
                SyncLevelsCheck, KeepInPlaceCheck, MessageLabel, StatusLabel, buttons);
            // The outer stack sizes the form, so it is not docked.
            stack.Dock = DockStyle.None;
            stack.Margin = new Padding(ToPixels(12d));
            DialogForm.Controls.Add(stack);
            // Enter triggers OK and Esc triggers Cancel.
            DialogForm.AcceptButton = ok;
            DialogForm.CancelButton = cancel;
            // The handler is attached only after every control exists, because it touches
            // StatusLabel, GridList and the mode checkboxes; Links must not be empty, or selecting
            // index 0 throws.
            LinkCombo.SelectedIndexChanged += OnSelectionChanged;
            // Choosing the first link runs its scan through OnSelectionChanged.
            LinkCombo.SelectedIndex = 0;
            return DialogForm;
        }
    }

    private sealed partial class TypeFilter
    {
        public ExportMode Mode;

        /// <summary>
        /// Unsupported rows are hidden even in All mode, where IsVisibleFor accepts every category.
        /// </summary>
        internal bool Accepts(IElementRecord record) =>
            IsVisibleFor(Mode, record.Category) && record.Category != RecordCategory.Unsupported;
    }
}
