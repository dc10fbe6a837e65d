/*
 * Builds and runs a modal WinForms dialog that has two modes. In one mode the user picks model
 * files to link, and in the other the user picks existing links from the project; the dialog then
 * returns a LinkSettings or null. Show sets up the form and a DPI scale, then lets
 * ImportDialog.Build create and lay out the controls. After ShowDialog returns, Show reads
 * ImportDialog.Result, which only the confirm handler sets. ImportDialog keeps two index pairs in
 * step: Paths (de-duplicated by normalized path and sorted) with the file checklist, and
 * LinkEntries with the link checklist. Confirmation reads both lists by position. DelegateCache
 * stores delegates in static fields on first use so they are reused.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Speech;
using App.Strings;
using Embedded;

namespace DuplicateScan
{
    internal static partial class FileListing
    {
        /// <summary>
        /// Serves as the form caption, the dialog heading and the links section caption.
        /// </summary>
        public const string LinksLabel = "Links";

        /// <summary>
        /// Starts from the entry's title and appends the kind and the note, each with its own
        /// separator, only when that part is non-empty; for example title "A", empty kind and note
        /// "n" give "A", separator, "n".
        /// </summary>
        private static string Describe(FileEntry entry)
        {
            string text = entry.Title();
            if (entry.Kind().Length > 0)
                text = string.Concat(text, StringTable.GetString3206(), entry.Kind());
            if (entry.Note().Length > 0)
                text = string.Concat(text, StringTable.GetString114(), entry.Note());
            return text;
        }

        /// <summary>
        /// Lists files in the folder matching the string-table search pattern, optionally through
        /// subfolders, drops blank paths and sorts them case-insensitively. Any exception, such as
        /// a missing folder or denied access, yields an empty list instead of propagating.
        /// </summary>
        public static List<string> ListFiles(string folder, bool recursive)
        {
            try
            {
                return Directory.GetFiles(folder, StringTable.GetString1476(),
                        recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                    .Where(DelegateCache.NonEmptyFilter ??= DelegateCache.Instance.IsNotBlank)
                    .OrderBy(DelegateCache.IdentityMapper ??= DelegateCache.Instance.Identity, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
            catch
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// The same normalization is used for duplicate checks and for the linked-path lookup, so
        /// both agree on what counts as the same file.
        /// </summary>
        private static string NormalizePath(string path)
        {
            return TextUtil.NormalizePath(path);
        }

        /// <summary>
        /// One shared instance supplies predicate and identity methods, and the static fields cache
        /// delegates to them through ??= so each delegate is created once.
        /// </summary>
        private sealed class DelegateCache
        {
            public static Func<int, bool> CheckAllFilter;
            public static Func<int, bool> CheckNoneFilter;
            public static Func<string, bool> NonEmptyFilter;
            public static Func<string, string> IdentityMapper;
            public static readonly DelegateCache Instance = new DelegateCache();

            internal bool AlwaysTrue(int index) => true;

            internal bool AlwaysFalse(int index) => false;

            internal bool IsNotBlank(string path) => !TextUtil.IsBlank(path);

            internal string Identity(string path) => path;
        }

        /// <summary>
        /// Shows the links dialog: model files to link, then the project's links (entries) to
        /// unload. Files whose path is in linkedPaths are listed unchecked. Returns
        /// the chosen settings, or null when the dialog is cancelled.
        /// </summary>
        public static LinkSettings Show(IWin32Window owner, List<FileEntry> entries, HashSet<string> linkedPaths)
        {
            // AutoSize with GrowAndShrink makes the form fit the page panel that Build adds.
            using var form = new Form
            {
                Text = LinksLabel, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
                MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = ThemeColors.PrimaryTextColor,
            };
            // Graphics is used only to read the screen DPI for scaling.
            using var graphics = form.CreateGraphics();
            // Scale is DPI over 96; at 144 DPI it is 1.5, so a 380-pixel width becomes 570.
            // PositioningOptions holds every enum value in declaration order, and combo indexes
            // map into this array.
            var dialog = new ImportDialog
            {
                Scale = graphics.DpiX / 96.0, OwnerForm = form, Paths = new List<string>(), LinkedPaths = linkedPaths,
                FolderPath = string.Empty, LinkEntries = entries, PositioningOptions = (LinkPositioning[])Enum.GetValues(typeof(LinkPositioning)),
            };
            dialog.Build();
            // Cancel or closing the window leaves Result unset, so null is returned; only
            // OnConfirmClicked sets Result before closing with OK.
            return form.ShowDialog(owner) == DialogResult.OK ? dialog.Result : null;
        }

        private sealed partial class ImportDialog
        {
            public double Scale;
            public CheckedListBox FileChecklist;
            public List<string> Paths;
            public HashSet<string> LinkedPaths;
            public Label ModeLabel;
            public string FolderPath;
            public ComboBox PositioningCombo;
            public Label PositioningNoteLabel;
            public Label HintLabel;
            public Label HeaderLabel;
            public CheckedListBox LinkChecklist;
            public Label CountLabel;
            public List<Control> LeftControls;
            public List<Control> RightControls;
            public Label TitleLabel;
            public Label SubtitleLabel;
            public Label SectionLabel;
            public Label FileSectionLabel;
            public Label LinkSectionLabel;
            public Label OptionLabel;
            public Label StatusLabel;
            public Form OwnerForm;
            public Func<int, bool> SelectionFilter;
            public EventHandler SelectionChanged;

            /// <summary>
            /// Uses Math.Round's default to-even rounding; 14 at scale 1.25 is 17.5 and becomes 18.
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
            /// A zero maximum height with a fixed maximum width of 656 minus the indent, scaled,
            /// makes the auto-sized label wrap its text and grow downward.
            /// </summary>
            internal Label CreateWrappedLabel(int indent)
            {
                return new Label
                {
                    AutoSize = true,
                    MaximumSize = new Size(ScaleValue(656 - indent), 0),
                    UseMnemonic = false,
                    ForeColor = ThemeColors.AccentBackColor,
                    Margin = new Padding(ScaleValue(indent), ScaleValue(4), 0, ScaleValue(2))
                };
            }

            internal void RefreshPositioningNote()
            {
                // With no selection the index is -1; clamping to 0 falls back to the first positioning
                // option instead of throwing.
                var positioning = PositioningOptions[Math.Max(0, PositioningCombo.SelectedIndex)];
                PositioningNoteLabel.ForeColor = ThemeColors.AccentBackColor;
                // The note text comes from LinkStatusText for the positioning option in effect.
                PositioningNoteLabel.Text = LinkStatusText.Describe(positioning);
            }

            /// <summary>
            /// Adds the chosen folder's files to the current Paths rather than replacing them, and
            /// remembers the folder so the subfolder toggle can list it again.
            /// </summary>
            internal void BrowseFolder(object sender, EventArgs e)
            {
                using (var dialog = new FolderBrowserDialog { Description = StringTable.GetString3960() })
                {
                    if (dialog.ShowDialog(OwnerForm) != DialogResult.OK)
                        return;
                    FolderPath = dialog.SelectedPath;
                    AddPaths(ListFiles(FolderPath, IncludeSubfoldersCheck.Checked));
                    RefreshFiles();
                }
            }

            /// <summary>
            /// Adds the chosen files to the current list and leaves FolderPath unchanged.
            /// </summary>
            internal void BrowseFiles(object sender, EventArgs e)
            {
                using (var dialog = new OpenFileDialog { Filter = StringTable.GetString3961(), Multiselect = true, CheckFileExists = true })
                {
                    if (dialog.ShowDialog(OwnerForm) != DialogResult.OK)
                        return;
                    AddPaths(dialog.FileNames);
                    RefreshFiles();
                }
            }

            /// <summary>
            /// Empties the file list and forgets the folder, so the subfolder toggle does nothing
            /// until a folder is chosen again.
            /// </summary>
            internal void ClearFolder(object sender, EventArgs e)
            {
                Paths.Clear();
                FolderPath = string.Empty;
                RefreshFiles();
            }

            /// <summary>
            /// Runs when the subfolder option changes. It does nothing without a folder; otherwise
            /// it clears Paths first, which also drops files added through BrowseFiles, and lists
            /// the folder again.
            /// </summary>
            internal void RefreshFolderFiles(object sender, EventArgs e)
            {
                if (FolderPath.Length == 0)
                    return;
                Paths.Clear();
                AddPaths(ListFiles(FolderPath, IncludeSubfoldersCheck.Checked));
                RefreshFiles();
            }

            /// <summary>
            /// Skips blank paths and any path whose normalized form is already in Paths. It sorts
            /// once after the whole batch so the order matches the checklist that RefreshFiles
            /// rebuilds.
            /// </summary>
            internal void AddPaths(IEnumerable<string> paths)
            {
                foreach (var path in paths)
                {
                    var entry = new PathEntry { Path = path };
                    // A new PathEntry supplies MatchesPath as the predicate that compares
                    // normalized forms against each existing path.
                    if (!TextUtil.IsBlank(entry.Path) && !Paths.Any(entry.MatchesPath))
                        Paths.Add(entry.Path);
                }
                Paths.Sort(StringComparer.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Sets each link item's check state from a predicate on its index.
            /// </summary>
            internal void ApplyItemFilter(Func<int, bool> filter)
            {
                for (int i = 0; i < LinkChecklist.Items.Count; i++)
                    LinkChecklist.SetItemChecked(i, filter(i));
            }

            internal void CheckAll(object sender, EventArgs e)
            {
                ApplyItemFilter(DelegateCache.CheckAllFilter ??= DelegateCache.Instance.AlwaysTrue);
            }

            internal void UncheckAll(object sender, EventArgs e)
            {
                ApplyItemFilter(DelegateCache.CheckNoneFilter ??= DelegateCache.Instance.AlwaysFalse);
            }

            internal void CheckBySelection(object sender, EventArgs e)
            {
                // The delegate to IsSelectableAt is created on first use and kept in
                // SelectionFilter.
                ApplyItemFilter(SelectionFilter ??= IsSelectableAt);
            }

            /// <summary>
            /// The index is valid for LinkEntries because Build adds link items in LinkEntries
            /// order. Entries whose kind equals that string-table value are left unchecked.
            /// </summary>
            internal bool IsSelectableAt(int index)
            {
                return LinkEntries[index].Kind() != StringTable.GetString1295();
            }

            internal void OnPositioningChanged(object sender, EventArgs e)
            {
                RefreshPositioningNote();
            }

            internal void ResetSelection(object sender, EventArgs e)
            {
                Reset();
            }

            /// <summary>
            /// Keeps ShowDialogCheck usable only while AutoOpenCheck is checked and clears it
            /// otherwise; any shown error is cleared.
            /// </summary>
            internal void OnOptionToggled(object sender, EventArgs e)
            {
                ShowDialogCheck.Enabled = AutoOpenCheck.Checked;
                if (!AutoOpenCheck.Checked)
                    ShowDialogCheck.Checked = false;
                StatusLabel.Text = string.Empty;
            }

            /// <summary>
            /// Builds a single column of the scaled absolute width, with one auto-sized row per
            /// control in the order given.
            /// </summary>
            internal TableLayoutPanel CreateColumn(int width, params Control[] controls)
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
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ScaleValue(width)));
                panel.RowCount = controls.Length;
                for (int i = 0; i < controls.Length; i++)
                {
                    panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    panel.Controls.Add(controls[i], 0, i);
                }
                return panel;
            }

            /// <summary>
            /// Lays the controls out left to right on one line without wrapping, with a scaled
            /// bottom margin.
            /// </summary>
            internal FlowLayoutPanel CreateRow(params Control[] controls)
            {
                var panel = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.LeftToRight,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    WrapContents = false,
                    BackColor = Color.Transparent,
                    Margin = new Padding(0, 0, 0, ScaleValue(6))
                };
                panel.Controls.AddRange(controls);
                return panel;
            }

            /// <summary>
            /// Shows the message in the error colour; RefreshFiles, Reset, OnModeChanged and
            /// OnOptionToggled blank it again.
            /// </summary>
            internal void ShowError(string message)
            {
                StatusLabel.ForeColor = ThemeColors.DisabledColor;
                StatusLabel.Text = message;
            }

            /// <summary>
            /// Validates according to the mode checkbox: file mode needs at least one checked file,
            /// and links mode needs at least one checked link. On failure it shows a message and
            /// keeps the dialog open. On success it fills a LinkSettings, stores it in Result and
            /// closes with OK.
            /// </summary>
            internal void OnConfirmClicked(object sender, EventArgs e)
            {
                bool useFiles = FileModeCheck.Checked;
                var files = new List<string>();
                var ids = new List<long>();
                if (useFiles)
                {
                    // The bound uses both counts so a checklist index never reads past Paths.
                    for (int i = 0; i < FileChecklist.Items.Count && i < Paths.Count; i++)
                    {
                        if (FileChecklist.GetItemChecked(i))
                            files.Add(Paths[i]);
                    }
                    if (files.Count == 0)
                    {
                        ShowError(StringTable.GetString3962());
                        return;
                    }
                }
                else
                {
                    for (int i = 0; i < LinkChecklist.Items.Count; i++)
                    {
                        if (LinkChecklist.GetItemChecked(i))
                            ids.Add(LinkEntries[i].ElementId());
                    }
                    // In links mode at least one link must be checked.
                    if (ids.Count == 0)
                    {
                        ShowError(StringTable.GetString3963());
                        return;
                    }
                }

                var settings = new LinkSettings();
                // File mode maps to Load and links mode to Unload.
                settings.Scope = useFiles ? StreamVerb.Load : StreamVerb.Unload;
                // Same clamping as the positioning note: with no selection the first option is
                // used.
                settings.Positioning = PositioningOptions[Math.Max(0, PositioningCombo.SelectedIndex)];
                settings.Placement = PlacementCheck.Checked ? SiteMatchMode.Shared : SiteMatchMode.Origin;
                settings.IsEnabled = EnabledCheck.Checked;
                // Receives the folder path, which is empty when files came only from BrowseFiles
                // or after ClearFolder.
                settings.Filter = FolderPath;
                // Both lists are always set; in file mode Ids is empty and in links mode Names is
                // empty.
                settings.Names = files;
                settings.Ids = ids;
                settings.AutoOpen = AutoOpenCheck.Checked;
                // ShowDialog is true only when AutoOpen is also checked.
                settings.ShowDialog = ShowDialogCheck.Checked && AutoOpenCheck.Checked;
                Result = settings;
                // Setting DialogResult before Close is what makes form.ShowDialog in Show return
                // OK.
                OwnerForm.DialogResult = DialogResult.OK;
                OwnerForm.Close();
            }

            internal void OnCancelClicked(object sender, EventArgs e)
            {
                OwnerForm.DialogResult = DialogResult.Cancel;
                OwnerForm.Close();
            }

            public CheckBox FileModeCheck;
            public CheckBox IncludeSubfoldersCheck;
            public CheckBox PlacementCheck;
            public CheckBox EnabledCheck;
            public CheckBox AutoOpenCheck;
            public CheckBox ShowDialogCheck;
            /// <summary>
            /// Index-aligned with LinkChecklist items.
            /// </summary>
            public List<FileEntry> LinkEntries;
            /// <summary>
            /// Index-aligned with PositioningCombo items.
            /// </summary>
            public LinkPositioning[] PositioningOptions;
            /// <summary>
            /// Stays null until a successful confirm.
            /// </summary>
            public LinkSettings Result;

            /// <summary>
            /// Lists Paths in the file checklist in the same order; a file already linked
            /// (LinkedPaths) starts unchecked, every other one checked.
            /// </summary>
            internal void RefreshFiles()
            {
                FileChecklist.Items.Clear();
                foreach (var path in Paths)
                    FileChecklist.Items.Add(path, !LinkedPaths.Contains(NormalizePath(path)));
                // Shows how many paths are listed, whether or not they are checked.
                CountLabel.Text = Paths.Count.ToString();
                StatusLabel.Text = string.Empty;
            }

            /// <summary>Puts the options back to the settings' defaults and checks the links by selection.</summary>
            internal void Reset()
            {
                var defaults = new LinkSettings();
                // IndexOf returns -1 when the default option is not in the array, which leaves no
                // selection; the -1 is then clamped wherever it is read.
                PositioningCombo.SelectedIndex = Array.IndexOf(PositioningOptions, defaults.Positioning);
                PlacementCheck.Checked = defaults.Placement == SiteMatchMode.Shared;
                EnabledCheck.Checked = defaults.IsEnabled;
                AutoOpenCheck.Checked = defaults.AutoOpen;
                ShowDialogCheck.Checked = defaults.ShowDialog;
                // Link checks are recomputed from IsSelectableAt, so manual check changes are
                // lost.
                CheckBySelection(this, EventArgs.Empty);
                StatusLabel.Text = string.Empty;
            }

            /// <summary>Only the side of the checked mode can be used: files to link, or the links.</summary>
            internal void OnModeChanged(object sender, EventArgs e)
            {
                // Left controls are the file buttons, the subfolder option and the file checklist;
                // right controls are the link checklist and its buttons.
                foreach (var control in LeftControls)
                    control.Enabled = FileModeCheck.Checked;
                foreach (var control in RightControls)
                    control.Enabled = !FileModeCheck.Checked;
                StatusLabel.Text = string.Empty;
            }

            internal Button CreateButton(string text, bool primary, EventHandler click)
            {
                // ButtonFactory receives ScaleValue so the button's sizes follow the dialog's DPI
                // scale.
                var button = ButtonFactory.CreateButton(text, primary, ScaleValue);
                button.Click += click;
                return button;
            }

            /// <summary>
            /// Every check box is created unchecked and wired to the given change handler.
            /// </summary>
            internal CheckBox CreateCheck(string text, EventHandler changed) => DialogFrame.CreateCheck(text, false, changed);

            /// <summary>Makes the controls, fills the lists and lays them out on OwnerForm.</summary>
            internal void Build()
            {
                TitleLabel = CreateHeading(LinksLabel);
                // Caption texts are the member names taken through nameof.
                FileSectionLabel = CreateCaption(nameof(Paths));
                LinkSectionLabel = CreateCaption(LinksLabel);
                OptionLabel = CreateCaption(nameof(LinkSettings));
                CountLabel = CreateCaption(string.Empty);
                PositioningNoteLabel = CreateWrappedLabel(0);
                StatusLabel = CreateWrappedLabel(0);
                FileModeCheck = CreateCheck(nameof(FileModeCheck), OnModeChanged);
                IncludeSubfoldersCheck = CreateCheck(nameof(IncludeSubfoldersCheck), RefreshFolderFiles);
                PlacementCheck = CreateCheck(nameof(LinkSettings.Placement), OnOptionToggled);
                EnabledCheck = CreateCheck(nameof(LinkSettings.IsEnabled), OnOptionToggled);
                AutoOpenCheck = CreateCheck(nameof(LinkSettings.AutoOpen), OnOptionToggled);
                ShowDialogCheck = CreateCheck(nameof(LinkSettings.ShowDialog), OnOptionToggled);
                FileChecklist = new CheckedListBox { CheckOnClick = true, Width = ScaleValue(380), Height = ScaleValue(120), HorizontalScrollbar = true };
                LinkChecklist = new CheckedListBox { CheckOnClick = true, Width = ScaleValue(380), Height = ScaleValue(120), HorizontalScrollbar = true };
                // Link items are added in LinkEntries order, which keeps indexes aligned for
                // IsSelectableAt and OnConfirmClicked.
                foreach (var entry in LinkEntries)
                    LinkChecklist.Items.Add(Describe(entry));
                PositioningCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = ScaleValue(380) };
                foreach (var option in PositioningOptions)
                    PositioningCombo.Items.Add(option);
                // The handler is attached before Reset, so a change of selection made by Reset
                // also fills the positioning note.
                PositioningCombo.SelectedIndexChanged += OnPositioningChanged;

                var fileButtons = CreateRow(CreateButton(nameof(BrowseFolder), false, BrowseFolder), CreateButton(nameof(BrowseFiles), false, BrowseFiles),
                    CreateButton(nameof(ClearFolder), false, ClearFolder));
                var linkButtons = CreateRow(CreateButton(nameof(CheckAll), false, CheckAll), CreateButton(nameof(UncheckAll), false, UncheckAll),
                    CreateButton(nameof(CheckBySelection), false, CheckBySelection));
                var ok = CreateButton(DialogResult.OK.ToString(), true, OnConfirmClicked);
                var cancel = CreateButton(DialogResult.Cancel.ToString(), false, OnCancelClicked);
                // These lists drive OnModeChanged; section labels and the options stay enabled in
                // both modes.
                LeftControls = new List<Control> { fileButtons, IncludeSubfoldersCheck, FileChecklist };
                RightControls = new List<Control> { LinkChecklist, linkButtons };

                // Every control sits in one scaled 400-wide column in this order, with the option
                // check boxes and the OK, cancel and reset buttons each grouped in a row.
                var page = CreateColumn(400, TitleLabel, FileSectionLabel, FileModeCheck, fileButtons, IncludeSubfoldersCheck, FileChecklist, CountLabel,
                    LinkSectionLabel, LinkChecklist, linkButtons, OptionLabel, PositioningCombo, PositioningNoteLabel,
                    CreateRow(PlacementCheck, EnabledCheck, AutoOpenCheck, ShowDialogCheck), StatusLabel,
                    CreateRow(ok, cancel, CreateButton(nameof(Reset), false, ResetSelection)));
                // Undocking lets the auto-sized form size itself to the panel instead of
                // stretching the panel.
                page.Dock = DockStyle.None;
                page.Padding = new Padding(ScaleValue(12));
                OwnerForm.Controls.Add(page);
                // Enter clicks OK and so runs the same validation, and Escape clicks cancel.
                OwnerForm.AcceptButton = ok;
                OwnerForm.CancelButton = cancel;
                // Reset sets the defaults and link checks first; OnModeChanged then enables one
                // side. FileModeCheck starts unchecked, so the links side starts enabled.
                Reset();
                OnModeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Wraps one path so its MatchesPath method can serve as a predicate for duplicate checks.
        /// </summary>
        private sealed class PathEntry
        {
            public string Path;

            internal bool MatchesPath(string other)
            {
                // Two spellings that normalize to the same string count as one file.
                return NormalizePath(other) == NormalizePath(Path);
            }
        }
    }
}
