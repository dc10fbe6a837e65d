/*
 * Provides a dialog for editing named sets of model health-check settings. Widgets are built
 * through DPI-scaled helpers. ReadSettings gathers every field into a CheckSettings and collects
 * validation warnings, and ApplySettings pushes a CheckSettings back into the same fields.
 * Switching, saving, saving as, deleting, importing and exporting configurations all go through
 * _store. Unsaved edits are found by comparing the current fields, serialized to JSON, with
 * _lastSavedJson. _suppressSelectionChanged must be raised around any change the code itself makes
 * to the configuration picker, so that SwitchConfiguration does not run again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using App.Strings;
using Embedded;

namespace App.Speech;

internal sealed partial class HealthCheckForm : Form
{
    public const string WindowTitle = "Model Health Check";

    /// <summary>
    /// Multiplier that Scaled applies to design-pixel sizes. At 1.5, a 260-pixel drop-down height
    /// becomes 390.
    /// </summary>
    private readonly double _dpiScale;
    /// <summary>
    /// Font for owner-drawn combo items; when null, ComboHolder falls back to the combo's own font.
    /// </summary>
    private readonly System.Drawing.Font _font;
    /// <summary>
    /// Name of the configuration whose values the fields show. Save, delete and export act on it,
    /// and it changes only after a switch goes through.
    /// </summary>
    private string _selectedConfiguration;
    /// <summary>
    /// JSON of the fields as they stood right after the last save; HasUnsavedChanges compares
    /// against it.
    /// </summary>
    private string _lastSavedJson;
    /// <summary>
    /// Set while code changes the picker selection itself, so the selection handler returns at once
    /// instead of prompting or reloading.
    /// </summary>
    private bool _suppressSelectionChanged;

    // Widgets
    private readonly ComboBox _configurationPicker;
    /// <summary>
    /// Status line that SetStatus writes; its colour tells errors from normal messages.
    /// </summary>
    private readonly Label _status;
    /// <summary>
    /// Its item index lines up with _models, and ReadSettings and ImportLevelsFromModel use that
    /// index into _models.
    /// </summary>
    private readonly ComboBox _modelPicker;
    private readonly TextBox _folderPath;
    private readonly TextBox _sheetPrefix;
    private readonly TextBox _familyPrefix;
    private readonly TextBox _materialPrefix;
    private readonly TextBox _forbiddenWords;
    private readonly TextBox _required3dView;
    private readonly TextBox _requiredSchedules;
    private readonly TextBox _statusParameter;
    private readonly TextBox _statusValues;
    private readonly TextBox _modelNamePattern;
    private readonly TextBox _levelNamePattern;
    private readonly TextBox _viewNamePattern;
    private readonly TextBox _roomSchedulePattern;
    private readonly TextBox _equipmentParameter;
    private readonly TextBox _fileSizeMb;
    private readonly TextBox _maxFamilyEdges;
    private readonly TextBox _levelToleranceMm;
    private readonly TextBox _requiredGrids;
    private readonly TextBox _coordToleranceMm;
    private readonly TextBox _equipmentCategories;
    private readonly TextBox _allowedTextTypes;
    private readonly TextBox _extraProjectInfo;
    private readonly TextBox _tempWorksetWords;
    private readonly TextBox _allowedWorksets;
    private readonly TextBox _linkWorksetPrefix;
    private readonly TextBox _gridsWorkset;
    private readonly TextBox _scopeBoxWorkset;
    private readonly TextBox _skipLevelWorksets;
    /// <summary>
    /// Two columns, name then elevation; ReadLevels reads them by position 0 and 1.
    /// </summary>
    private readonly DataGridView _levelGrid;
    /// <summary>
    /// Its item index lines up with _elevationBases, which ElevationBase and ApplySettings rely on.
    /// </summary>
    private readonly ComboBox _elevationBasePicker;
    private readonly ComboBox _choicePicker2;
    private readonly TextBox _duplicateToleranceMm;
    private readonly TextBox _levelExemptFamilies;
    private readonly TextBox _familySizeMb;
    private readonly TextBox _basePointX;
    private readonly TextBox _basePointY;
    private readonly TextBox _basePointZ;
    private readonly TextBox _surveyPointX;
    private readonly TextBox _surveyPointY;
    private readonly TextBox _surveyPointZ;

    /// <summary>
    /// Item1 of each pair is the value stored in CheckSettings.Units; ApplySettings finds the
    /// picker index by matching it.
    /// </summary>
    private static readonly (string, string)[] _elevationBases;

    /// <summary>
    /// Rounds the scaled value to whole pixels. At a scale of 1.25, 260 gives 325 and 6 gives 7.5,
    /// which rounds to 8.
    /// </summary>
    private int Scaled(double value)
    {
        return (int)Math.Round(value * _dpiScale);
    }

    /// <summary>
    /// Builds an owner-drawn, read-only drop-down. A ComboHolder keeps the combo and this form
    /// together so that its draw handler can reach both the items and _font.
    /// </summary>
    private ComboBox CreateComboBox(int width)
    {
        var holder = new ComboHolder { owner = this };
        holder.comboBox = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Width = Scaled(width),
            FlatStyle = FlatStyle.Flat,
            BackColor = ThemeColors.SecondaryTextColor,
            ForeColor = ThemeColors.AccentTextColor,
            IntegralHeight = false,
            DropDownHeight = Scaled(260),
            Margin = new System.Windows.Forms.Padding(0, 0, 0, Scaled(6)),
            DrawMode = DrawMode.OwnerDrawFixed,
            ItemHeight = Scaled(20),
        };
        // With OwnerDrawFixed the combo paints no item text itself, so this handler is what makes
        // items visible.
        holder.comboBox.DrawItem += holder.OnDrawItem;
        return holder.comboBox;
    }

    /// <summary>
    /// The width is in design pixels, 410 by default. height is applied only to multiline boxes,
    /// because a single-line box takes its height from the font.
    /// </summary>
    private TextBox CreateTextBox(string text, int width = 410, bool multiline = false, int height = 0)
    {
        var field = new TextBox
        {
            Text = text,
            Width = Scaled(width),
            BackColor = ThemeColors.SecondaryTextColor,
            ForeColor = ThemeColors.AccentTextColor,
            BorderStyle = BorderStyle.FixedSingle,
            Multiline = multiline,
            Margin = new System.Windows.Forms.Padding(0, 0, 0, Scaled(6)),
        };
        if (multiline)
        {
            field.Height = Scaled(height);
            field.ScrollBars = ScrollBars.Vertical;
            field.AcceptsReturn = true;
        }
        return field;
    }

    /// <summary>
    /// Bold heading label. UseMnemonic is off so an ampersand in the text shows as written, not as
    /// an access-key marker.
    /// </summary>
    private Label CreateSectionHeading(string text)
    {
        return new Label
        {
            Text = text,
            AutoSize = true,
            UseMnemonic = false,
            ForeColor = ThemeColors.LinkColor,
            Font = new System.Drawing.Font(StringTable.GetString317(), 10.5f, FontStyle.Bold),
            Margin = new System.Windows.Forms.Padding(0, Scaled(14), 0, Scaled(4)),
        };
    }

    /// <summary>
    /// Caption placed above a field, with small top and bottom margins that keep it close to the
    /// field.
    /// </summary>
    private Label CreateCaption(string text)
    {
        return new Label
        {
            Text = text,
            AutoSize = true,
            UseMnemonic = false,
            ForeColor = ThemeColors.AccentBackColor,
            Margin = new System.Windows.Forms.Padding(0, Scaled(4), 0, Scaled(2)),
        };
    }

    /// <summary>
    /// Small-font note. AutoSize with a MaximumSize width of 420 and height 0 makes long text wrap
    /// at that width instead of widening the column.
    /// </summary>
    private Label CreateNote(string text)
    {
        return new Label
        {
            Text = text,
            AutoSize = true,
            MaximumSize = new System.Drawing.Size(Scaled(420), 0),
            UseMnemonic = false,
            ForeColor = ThemeColors.AccentBackColor,
            Font = new System.Drawing.Font(StringTable.GetString206(), 8.75f),
            Margin = new System.Windows.Forms.Padding(0, Scaled(2), 0, Scaled(6)),
        };
    }

    /// <summary>
    /// Shorthand for a stack 430 design pixels wide.
    /// </summary>
    private TableLayoutPanel Stack(params Control[] controls)
    {
        return Stack(430, controls);
    }

    /// <summary>
    /// One fixed-width column with one auto-sized row per control, placed in the order given. The
    /// right margin separates it from a neighbouring stack.
    /// </summary>
    private TableLayoutPanel Stack(int width, params Control[] controls)
    {
        var stack = new TableLayoutPanel
        {
            ColumnCount = 1,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            BackColor = System.Drawing.Color.Transparent,
            Margin = new System.Windows.Forms.Padding(0, 0, Scaled(10), 0),
        };
        stack.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, Scaled(width)));
        stack.RowCount = controls.Length;
        for (int row = 0; row < controls.Length; row++)
        {
            stack.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            stack.Controls.Add(controls[row], 0, row);
        }
        return stack;
    }

    /// <summary>
    /// Lays controls out side by side without wrapping.
    /// </summary>
    private FlowLayoutPanel Row(params Control[] controls)
    {
        var row = new FlowLayoutPanel
        {
            AutoSize = true,
            WrapContents = false,
            BackColor = System.Drawing.Color.Transparent,
            Margin = new System.Windows.Forms.Padding(0),
        };
        foreach (var control in controls)
        {
            if (control is LinkLabel)
            {
                // Gives a link next to a field a left gap and a small drop so it lines up with the
                // text box. Any margin the caller set on the link is replaced.
                control.Margin = new System.Windows.Forms.Padding(Scaled(8), Scaled(4), 0, 0);
            }
            row.Controls.Add(control);
        }
        return row;
    }

    /// <summary>
    /// Puts two stacks in fixed 450-pixel columns inside a double-buffered panel that scrolls when
    /// the content is taller than the panel. Only the inner table is docked; the caller sizes and
    /// places the returned panel.
    /// </summary>
    private Panel TwoColumns(Control left, Control right)
    {
        var columns = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Dock = DockStyle.Top,
            ColumnCount = 2,
            RowCount = 1,
            BackColor = System.Drawing.Color.Transparent,
        };
        columns.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, Scaled(450)));
        columns.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, Scaled(450)));
        columns.Controls.Add(left, 0, 0);
        columns.Controls.Add(right, 1, 0);

        var cardContainer = new DoubleBufferedPanel
        {
            AutoScroll = true,
            BackColor = ThemeColors.PrimaryTextColor,
            Padding = new System.Windows.Forms.Padding(Scaled(22), Scaled(4), Scaled(22), Scaled(16)),
        };
        cardContainer.Controls.Add(columns);
        return cardContainer;
    }

    /// <summary>
    /// Editable level table. AllowUserToAddRows leaves a blank new row at the bottom for typing,
    /// and ReadLevels and RemoveSelectedLevels skip that row.
    /// </summary>
    private DataGridView CreateLevelGrid()
    {
        var grid = new DataGridView
        {
            Width = Scaled(410),
            Height = Scaled(210),
            RowHeadersVisible = false,
            AllowUserToAddRows = true,
            AllowUserToResizeRows = false,
            BackgroundColor = ThemeColors.SecondaryTextColor,
            BorderStyle = BorderStyle.FixedSingle,
            GridColor = ThemeColors.BorderColor,
            EnableHeadersVisualStyles = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
            ColumnHeadersHeight = Scaled(28),
            CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal,
            Margin = new System.Windows.Forms.Padding(0, Scaled(2), 0, Scaled(4)),
            RowTemplate = { Height = Scaled(26) },
            ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None,
        };
        grid.ColumnHeadersDefaultCellStyle = new DataGridViewCellStyle
        {
            BackColor = ThemeColors.PrimaryBackColor,
            ForeColor = ThemeColors.AccentBackColor,
            SelectionBackColor = ThemeColors.PrimaryBackColor,
            SelectionForeColor = ThemeColors.AccentBackColor,
            Font = new System.Drawing.Font(StringTable.GetString317(), 9f),
            Padding = new System.Windows.Forms.Padding(Scaled(4), 0, 0, 0),
        };
        grid.DefaultCellStyle = new DataGridViewCellStyle
        {
            BackColor = ThemeColors.SecondaryTextColor,
            ForeColor = ThemeColors.AccentTextColor,
            SelectionBackColor = ColorTranslator.FromHtml(StringTable.GetString3074()),
            SelectionForeColor = ThemeColors.AccentTextColor,
            Padding = new System.Windows.Forms.Padding(Scaled(4), 0, Scaled(4), 0),
        };
        // The name column is added first because ReadLevels and ShowLevels treat cell 0 as the
        // name; fill weights split the width 64 to 36.
        grid.Columns.Add(new DataGridViewTextBoxColumn
        {
            Name = StringTable.GetString237(),
            HeaderText = StringTable.GetString3075(),
            FillWeight = 64f,
        });
        // Elevation column, right-aligned; it is cell 1 for ReadLevels and ShowLevels.
        grid.Columns.Add(new DataGridViewTextBoxColumn
        {
            Name = StringTable.GetString3076(),
            HeaderText = StringTable.GetString3077(),
            FillWeight = 36f,
            DefaultCellStyle = new DataGridViewCellStyle { Alignment = DataGridViewContentAlignment.MiddleRight },
        });
        return grid;
    }

    /// <summary>
    /// Shows text in the status line, using DisabledColor for errors and AccentBackColor otherwise.
    /// </summary>
    private void SetStatus(string text, bool isError = false)
    {
        _status.Text = text;
        _status.ForeColor = isError ? ThemeColors.DisabledColor : ThemeColors.AccentBackColor;
    }

    /// <summary>
    /// Uses invariant culture so the text parses back through the invariant-culture TryParse calls
    /// in ReadNumber, ReadPoint and ReadLevels.
    /// </summary>
    private static string FormatNumber(double value)
    {
        return value.ToString(StringTable.GetString608(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Opens the folder picker at the current path only if that folder exists, and changes the
    /// field only when the user confirms.
    /// </summary>
    private void BrowseFolder()
    {
        using var dialog = new FolderBrowserDialog
        {
            Description = StringTable.GetString3078(),
            UseDescriptionForTitle = true,
        };
        if (Directory.Exists(_folderPath.Text))
        {
            dialog.SelectedPath = _folderPath.Text;
        }
        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
            _folderPath.Text = dialog.SelectedPath;
        }
    }

    private void RemoveSelectedLevels()
    {
        foreach (DataGridViewRow row in _levelGrid.SelectedRows)
        {
            // The uncommitted new row cannot be removed, so it is skipped even when selected.
            if (!row.IsNewRow)
            {
                _levelGrid.Rows.Remove(row);
            }
        }
    }

    /// <summary>
    /// Rewrites the grid in elevation order. Rows whose elevation does not parse are dropped,
    /// because ReadLevels leaves them out and its error list is discarded here. OrderBy is stable,
    /// so equal elevations keep their grid order.
    /// </summary>
    private void SortLevels()
    {
        var levels = ReadLevels(out _);
        ShowLevels(levels.OrderBy(level => level.Elevation).ToList());
    }

    /// <summary>
    /// Writes the three coordinates with FormatNumber, or the same StringTable text in all three
    /// fields when there is no point.
    /// </summary>
    private static void ShowPoint(CoordinateTriple point, TextBox xField, TextBox yField, TextBox zField)
    {
        xField.Text = point == null ? StringTable.GetString113() : FormatNumber(point.X);
        yField.Text = point == null ? StringTable.GetString113() : FormatNumber(point.Y);
        zField.Text = point == null ? StringTable.GetString113() : FormatNumber(point.Z);
    }

    /// <summary>
    /// Turns every widget into one CheckSettings. Each number must parse and lie within its
    /// inclusive range; otherwise its label goes into warnings and the range minimum is stored. For
    /// example, a file size of "900" adds the GetString3086 label and stores 0.001. Settings are
    /// returned even when warnings exist: SerializeCurrent depends on that, while the save paths
    /// check the warnings themselves.
    /// </summary>
    private CheckSettings ReadSettings(out List<string> warnings)
    {
        var collector = new WarningCollector { owner = this, messages = new List<string>() };
        var settings = new CheckSettings();
        settings.FolderPath = _folderPath.Text.Trim();
        // Mode holds one of two StringTable values, chosen by the reference-levels checkbox;
        // ApplySettings compares it with the first one.
        settings.Mode = _referenceLevelsToggle.Checked ? StringTable.GetString419() : StringTable.GetString422();
        // The model is stored by title, not by index, and ApplySettings later finds it again by
        // that title.
        settings.ModelTitle = _modelPicker.SelectedIndex >= 0 ? _models[_modelPicker.SelectedIndex].Title : StringTable.GetString113();
        // One entry per catalog key. A key with no checkbox on the form records false, because
        // IsChecked fails the lookup.
        settings.Parameters = ParameterCatalog.All.ToDictionary(entry => entry.Key, entry => collector.IsChecked(entry));
        settings.Text01 = _sheetPrefix.Text.Trim();
        settings.Text02 = _familyPrefix.Text.Trim();
        settings.Text03 = _materialPrefix.Text.Trim();
        settings.Text04 = _forbiddenWords.Text.Trim();
        settings.Text05 = _required3dView.Text.Trim();
        settings.Text06 = _requiredSchedules.Text.Trim();
        settings.Text07 = _statusParameter.Text.Trim();
        settings.Text08 = _statusValues.Text.Trim();
        settings.Text09 = _modelNamePattern.Text.Trim();
        settings.Text10 = _levelNamePattern.Text.Trim();
        settings.Text11 = _viewNamePattern.Text.Trim();
        settings.Text12 = _roomSchedulePattern.Text.Trim();
        settings.Text13 = _equipmentParameter.Text.Trim();
        settings.Number01 = collector.ReadNumber(_fileSizeMb, StringTable.GetString3086(), 0.001, 800d);
        // Range-checked as a double and then rounded, so "12.6" is stored as 13.
        settings.Number02 = (int)Math.Round(collector.ReadNumber(_maxFamilyEdges, StringTable.GetString3087(), 1d, 10000d));
        settings.Number03 = collector.ReadNumber(_levelToleranceMm, StringTable.GetString3088(), 0.001, 1d);
        settings.Flag01 = _flagNegativeLevels.Checked;
        settings.Flag02 = _skipGroupedDuplicates.Checked;
        settings.Text14 = _requiredGrids.Text.Trim();
        settings.Number04 = collector.ReadNumber(_coordToleranceMm, StringTable.GetString3089(), 0.001, 3d);
        settings.Flag03 = _requireBasePointMatch.Checked;
        settings.Text15 = _equipmentCategories.Text.Trim();
        settings.Text16 = _allowedTextTypes.Text.Trim();
        settings.Text17 = _extraProjectInfo.Text.Trim();
        settings.Text18 = _tempWorksetWords.Text.Trim();
        settings.Text19 = _allowedWorksets.Text.Trim();
        settings.Text20 = _linkWorksetPrefix.Text.Trim();
        settings.Text21 = _gridsWorkset.Text.Trim();
        settings.Text22 = _scopeBoxWorkset.Text.Trim();
        settings.Text23 = _skipLevelWorksets.Text.Trim();
        // The names of unparsed level rows are held back and appended at the end, so field
        // warnings come first in the list.
        settings.Levels = ReadLevels(out var levelErrors);
        settings.Units = ElevationBase();
        settings.Number05 = collector.ReadNumber(_duplicateToleranceMm, StringTable.GetString3090(), 0d, 5d);
        settings.Flag04 = _compareBoundingBoxes.Checked;
        settings.Text24 = _levelExemptFamilies.Text.Trim();
        settings.Number06 = collector.ReadNumber(_familySizeMb, StringTable.GetString3091(), 0.001, 10d);
        settings.Flag05 = _ignoreAnnotationFamilies.Checked;
        settings.PointA = collector.ReadPoint(_basePointX, _basePointY, _basePointZ, StringTable.GetString3092());
        settings.PointB = collector.ReadPoint(_surveyPointX, _surveyPointY, _surveyPointZ, StringTable.GetString3093());
        // The save paths show only warnings[0], so when both kinds exist the user sees a field
        // warning before any level name.
        collector.messages.AddRange(levelErrors);
        warnings = collector.messages;
        return settings;
    }

    /// <summary>
    /// Warnings are ignored here, so invalid fields serialize with their range minimums in place.
    /// </summary>
    private string SerializeCurrent()
    {
        return JsonSerializer.Serialize(ReadSettings(out _));
    }

    /// <summary>
    /// Reads and serializes every widget on each call. Any difference in the JSON text counts as a
    /// change, and a null baseline always counts as one.
    /// </summary>
    private bool HasUnsavedChanges => SerializeCurrent() != _lastSavedJson;

    /// <summary>
    /// Runs when the picker selection changes. If the current fields differ from the last save, it
    /// asks whether to save first.
    /// </summary>
    private void SwitchConfiguration()
    {
        if (_suppressSelectionChanged)
        {
            return;
        }
        // Reselecting the configuration already shown does nothing.
        if (_configurationPicker.SelectedItem is not string name || name == _selectedConfiguration)
        {
            return;
        }

        if (HasUnsavedChanges)
        {
            var answer = MessageBox.Show(this,
                StringTable.GetString3094() + _selectedConfiguration + StringTable.GetString3095(),
                StringTable.GetString413(), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            // Cancel, or Yes followed by a failed save, puts the picker back on the old name and
            // keeps the edits. No falls through and discards them.
            if (answer == DialogResult.Cancel || (answer == DialogResult.Yes && !SaveConfiguration(false)))
            {
                // Without the flag, setting SelectedItem would call back into this method with the
                // old name.
                _suppressSelectionChanged = true;
                _configurationPicker.SelectedItem = _selectedConfiguration;
                _suppressSelectionChanged = false;
                return;
            }
        }

        // The name is updated before loading, so later saves go to the newly chosen configuration.
        _selectedConfiguration = name;
        ApplySettings(_store.Get(_selectedConfiguration));
        _store.Activate(_selectedConfiguration);
        SetStatus(StringTable.GetString3096() + _selectedConfiguration + StringTable.GetString731());
    }

    /// <summary>
    /// Refuses to save while any field is invalid and shows the first warning. Otherwise it stores
    /// the settings under the current name, activates that name and resets the unsaved-changes
    /// baseline. The return value lets SwitchConfiguration abort the switch when the save fails.
    /// </summary>
    private bool SaveConfiguration(bool reportStatus)
    {
        var settings = ReadSettings(out var warnings);
        if (warnings.Count > 0)
        {
            SetStatus(warnings[0], true);
            return false;
        }

        try
        {
            _store.Put(_selectedConfiguration, settings);
            _store.Activate(_selectedConfiguration);
            // The baseline is taken by reading the widgets again, the same way HasUnsavedChanges
            // does, so right after a save no change is reported.
            _lastSavedJson = SerializeCurrent();
            if (reportStatus)
            {
                SetStatus(StringTable.GetString3097() + _selectedConfiguration + StringTable.GetString731());
            }
            return true;
        }
        catch (Exception ex)
        {
            // Storage errors are shown in the status line instead of being thrown out of the click
            // handler.
            SetStatus(StringTable.GetString3098() + ex.Message, true);
            return false;
        }
    }

    /// <summary>
    /// Looks the name up without regard to case and adds it only if it is missing, then selects the
    /// picker's own spelling. With "Default" listed, the name "default" selects "Default" and
    /// _selectedConfiguration becomes "Default".
    /// </summary>
    private void SelectConfiguration(string name)
    {
        if (!_configurationPicker.Items.Cast<string>().Any(item => item.Equals(name, StringComparison.OrdinalIgnoreCase)))
        {
            _configurationPicker.Items.Add(name);
        }
        _suppressSelectionChanged = true;
        _configurationPicker.SelectedItem = _configurationPicker.Items.Cast<string>().First(item => item.Equals(name, StringComparison.OrdinalIgnoreCase));
        _suppressSelectionChanged = false;
        _selectedConfiguration = (string)_configurationPicker.SelectedItem;
    }

    /// <summary>
    /// Validates first, then asks for a name. The suggested name is empty text for the
    /// GetString2992 configuration and the current name plus a suffix otherwise. The name is
    /// normalized, and the user is asked before a different existing configuration is overwritten.
    /// </summary>
    private void SaveConfigurationAs()
    {
        var settings = ReadSettings(out var warnings);
        if (warnings.Count > 0)
        {
            SetStatus(warnings[0], true);
            return;
        }

        string name = FocusHandlers.AskText(this, StringTable.GetString3099(), StringTable.GetString3100(),
            _selectedConfiguration == StringTable.GetString2992() ? StringTable.GetString113() : _selectedConfiguration + StringTable.GetString3101());
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        name = SettingsStorage.NormalizeName(name);
        // No overwrite prompt appears when the normalized name matches the current configuration
        // ignoring case, since that is an ordinary save.
        if (_store.Contains(name) && !name.Equals(_selectedConfiguration, StringComparison.OrdinalIgnoreCase) &&
            MessageBox.Show(this, StringTable.GetString3102() + name + StringTable.GetString3103(), StringTable.GetString413(),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }

        try
        {
            _store.Put(name, settings);
        }
        catch (Exception ex)
        {
            SetStatus(StringTable.GetString3098() + ex.Message, true);
            return;
        }
        // The picker is updated only after Put succeeds, so a failed write leaves the picker and
        // the fields as they were.
        SelectConfiguration(name);
        _store.Activate(name);
        _lastSavedJson = SerializeCurrent();
        SetStatus(StringTable.GetString3097() + name + StringTable.GetString731());
    }

    /// <summary>
    /// Refuses to delete the last remaining configuration. Otherwise, after confirmation, it
    /// removes the configuration from the store and the picker, selects the first remaining one and
    /// loads it.
    /// </summary>
    private void DeleteConfiguration()
    {
        if (_configurationPicker.Items.Count <= 1)
        {
            SetStatus(StringTable.GetString3104(), true);
            return;
        }

        if (MessageBox.Show(this, StringTable.GetString3105() + _selectedConfiguration + StringTable.GetString3106(),
                StringTable.GetString413(), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
        {
            return;
        }

        _store.Remove(_selectedConfiguration);
        _suppressSelectionChanged = true;
        _configurationPicker.Items.Remove(_selectedConfiguration);
        // Index 0 is the first remaining item; the flag stops this change from starting a switch
        // prompt.
        _configurationPicker.SelectedIndex = 0;
        _suppressSelectionChanged = false;
        _selectedConfiguration = (string)_configurationPicker.SelectedItem;
        ApplySettings(_store.Get(_selectedConfiguration));
        _store.Activate(_selectedConfiguration);
        SetStatus(StringTable.GetString3107() + _selectedConfiguration + StringTable.GetString731());
    }

    /// <summary>
    /// Loads settings from a chosen file and asks for a name, suggesting the file name without its
    /// extension. It then stores them under the normalized name and shows them. A load failure or a
    /// blank name ends the import without changing anything.
    /// </summary>
    private void ImportConfiguration()
    {
        using var dialog = new OpenFileDialog
        {
            Filter = StringTable.GetString3108(),
            Title = StringTable.GetString3109(),
        };
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        CheckSettings settings;
        try
        {
            settings = SettingsStorage.Load(dialog.FileName);
        }
        catch (Exception ex)
        {
            SetStatus(StringTable.GetString3110() + ex.Message, true);
            return;
        }

        string name = FocusHandlers.AskText(this, StringTable.GetString3111(), StringTable.GetString3112(),
            Path.GetFileNameWithoutExtension(dialog.FileName));
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        name = SettingsStorage.NormalizeName(name);
        try
        {
            _store.Put(name, settings);
        }
        catch (Exception ex)
        {
            SetStatus(StringTable.GetString3110() + ex.Message, true);
            return;
        }
        SelectConfiguration(name);
        // SelectConfiguration suppresses the selection handler, so the imported values are put
        // into the fields here.
        ApplySettings(settings);
        _store.Activate(name);
        SetStatus(StringTable.GetString3113() + name + StringTable.GetString731());
    }

    /// <summary>
    /// Writes the current, validated fields to a file chosen by the user. The suggested file name
    /// is the configuration name plus a StringTable extension. The store itself is not changed.
    /// </summary>
    private void ExportConfiguration()
    {
        var settings = ReadSettings(out var warnings);
        if (warnings.Count > 0)
        {
            SetStatus(warnings[0], true);
            return;
        }

        using var dialog = new SaveFileDialog
        {
            Filter = StringTable.GetString3108(),
            FileName = _selectedConfiguration + StringTable.GetString561(),
            Title = StringTable.GetString3114(),
        };
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            SettingsStorage.Save(dialog.FileName, settings);
            SetStatus(StringTable.GetString3115());
        }
        catch (Exception ex)
        {
            SetStatus(StringTable.GetString3116() + ex.Message, true);
        }
    }

    private void OnImportClick(object sender, EventArgs e)
    {
        ImportConfiguration();
    }

    private void OnExportClick(object sender, EventArgs e)
    {
        ExportConfiguration();
    }

    private void OnDeleteClick(object sender, EventArgs e)
    {
        DeleteConfiguration();
    }

    private void OnSaveClick(object sender, EventArgs e)
    {
        SaveConfiguration(true);
    }

    private void OnSaveAsClick(object sender, EventArgs e)
    {
        SaveConfigurationAs();
    }

    /// <summary>
    /// Checks each model toggle whose model has IsPrimary set. Toggle i belongs to _models[i], so
    /// the toggle list must not be longer than the model list.
    /// </summary>
    private void ResetModelToggles()
    {
        for (int i = 0; i < _modelToggles.Count; i++)
        {
            _modelToggles[i].Checked = _models[i].IsPrimary;
        }
    }

    private void CheckParameter(ParameterEntry entry)
    {
        // The dictionary indexer throws KeyNotFoundException when no checkbox exists for the key.
        _parameterToggles[entry.Key].Checked = true;
    }

    private void UncheckParameter(ParameterEntry entry)
    {
        _parameterToggles[entry.Key].Checked = false;
    }

    private void ClearLevels()
    {
        _levelGrid.Rows.Clear();
    }

    private void OnImportLevelsClick(object sender, EventArgs e)
    {
        ImportLevelsFromModel();
    }

    private void OnCancelClick(object sender, EventArgs e)
    {
        // Sets the result before closing, so a caller that used ShowDialog sees Cancel.
        DialogResult = DialogResult.Cancel;
        Close();
    }

    private void OnConfigurationSelected(object sender, EventArgs e)
    {
        SwitchConfiguration();
    }

    private readonly CheckBox _referenceLevelsToggle;
    private readonly CheckBox _flagNegativeLevels;
    private readonly CheckBox _skipGroupedDuplicates;
    private readonly CheckBox _requireBasePointMatch;
    private readonly CheckBox _compareBoundingBoxes;
    private readonly CheckBox _ignoreAnnotationFamilies;
    /// <summary>
    /// Models offered by _modelPicker and _modelToggles, in the same order as their items.
    /// </summary>
    private readonly List<ModelSnapshot> _models = new();
    private readonly List<CheckBox> _modelToggles = new();
    /// <summary>
    /// Checkbox for each check, keyed by ParameterEntry.Key; ReadSettings, ApplySettings and the
    /// check helpers look toggles up through it.
    /// </summary>
    private readonly Dictionary<string, CheckBox> _parameterToggles = new();
    /// <summary>
    /// Named configurations; Put, Get, Remove, Contains and Activate are all called with
    /// configuration names.
    /// </summary>
    private readonly SettingsStorage _store = new();

    /// <summary>Grid rows as levels; a row whose elevation does not parse is left out and its name reported.</summary>
    private List<LevelEntry> ReadLevels(out List<string> errors)
    {
        var levels = new List<LevelEntry>();
        errors = new List<string>();
        foreach (DataGridViewRow row in _levelGrid.Rows)
        {
            // The blank row kept for typing new entries is not a level.
            if (row.IsNewRow) continue;
            // An empty name cell becomes StringTable text rather than null.
            string name = Convert.ToString(row.Cells[0].Value)?.Trim() ?? StringTable.GetString113();
            // Parsing uses invariant culture and does not allow thousands separators, so "12,5"
            // and an empty cell both fail and add the row name to errors.
            if (double.TryParse(Convert.ToString(row.Cells[1].Value), NumberStyles.Float, CultureInfo.InvariantCulture, out double elevation))
                levels.Add(new LevelEntry { Name = name, Elevation = elevation });
            else
                errors.Add(name);
        }
        return levels;
    }

    /// <summary>
    /// Replaces every row, writing each elevation through FormatNumber so it parses back.
    /// </summary>
    private void ShowLevels(List<LevelEntry> levels)
    {
        _levelGrid.Rows.Clear();
        foreach (var level in levels)
            _levelGrid.Rows.Add(level.Name, FormatNumber(level.Elevation));
    }

    /// <summary>The elevation base chosen: the kind ModelChecks.ElevationIn measures levels from.</summary>
    private string ElevationBase()
        => _elevationBasePicker.SelectedIndex >= 0 && _elevationBasePicker.SelectedIndex < _elevationBases.Length ? _elevationBases[_elevationBasePicker.SelectedIndex].Item1 : StringTable.GetString113();

    /// <summary>
    /// Does the reverse of ReadSettings: each stored value goes into the widget it was read from.
    /// </summary>
    private void ApplySettings(CheckSettings settings)
    {
        _folderPath.Text = settings.FolderPath;
        _referenceLevelsToggle.Checked = settings.Mode == StringTable.GetString419();
        // A check the configuration holds no switch for shows its default.
        var config = settings.ToCheckConfig();
        foreach (var toggle in _parameterToggles)
            toggle.Value.Checked = config.IsRuleEnabled(toggle.Key);
        // Position i in this array must hold the field that ReadSettings stores in Text(i+1). For
        // example, position 13 is _requiredGrids, which is read into Text14.
        TextBox[] texts = [_sheetPrefix, _familyPrefix, _materialPrefix, _forbiddenWords, _required3dView, _requiredSchedules, _statusParameter, _statusValues, _modelNamePattern, _levelNamePattern, _viewNamePattern, _roomSchedulePattern,
            _equipmentParameter, _requiredGrids, _equipmentCategories, _allowedTextTypes, _extraProjectInfo, _tempWorksetWords, _allowedWorksets, _linkWorksetPrefix, _gridsWorkset, _scopeBoxWorkset, _skipLevelWorksets, _levelExemptFamilies];
        string[] values = [settings.Text01, settings.Text02, settings.Text03, settings.Text04, settings.Text05, settings.Text06,
            settings.Text07, settings.Text08, settings.Text09, settings.Text10, settings.Text11, settings.Text12, settings.Text13,
            settings.Text14, settings.Text15, settings.Text16, settings.Text17, settings.Text18, settings.Text19, settings.Text20,
            settings.Text21, settings.Text22, settings.Text23, settings.Text24];
        // A missing text value shows as StringTable text instead of null.
        for (int i = 0; i < texts.Length; i++) texts[i].Text = values[i] ?? StringTable.GetString113();
        _fileSizeMb.Text = FormatNumber(settings.Number01);
        // The integer edge count goes through the double formatter, so it shows with the same
        // number format as the other numbers.
        _maxFamilyEdges.Text = FormatNumber(settings.Number02);
        _levelToleranceMm.Text = FormatNumber(settings.Number03);
        _coordToleranceMm.Text = FormatNumber(settings.Number04);
        _duplicateToleranceMm.Text = FormatNumber(settings.Number05);
        _familySizeMb.Text = FormatNumber(settings.Number06);
        _flagNegativeLevels.Checked = settings.Flag01;
        _skipGroupedDuplicates.Checked = settings.Flag02;
        _requireBasePointMatch.Checked = settings.Flag03;
        _compareBoundingBoxes.Checked = settings.Flag04;
        _ignoreAnnotationFamilies.Checked = settings.Flag05;
        // An unknown Units value leaves the picker where it was; the count check also guards
        // against a picker holding fewer items than _elevationBases.
        int unit = Array.FindIndex(_elevationBases, choice => choice.Item1 == settings.Units);
        if (unit >= 0 && unit < _elevationBasePicker.Items.Count) _elevationBasePicker.SelectedIndex = unit;
        // The model is matched by exact title; if none matches, the model picker keeps its current
        // selection.
        int model = _models.FindIndex(m => m.Title == settings.ModelTitle);
        if (model >= 0) _modelPicker.SelectedIndex = model;
        // Null levels give an empty grid instead of an error.
        ShowLevels(settings.Levels ?? new List<LevelEntry>());
        ShowPoint(settings.PointA, _basePointX, _basePointY, _basePointZ);
        ShowPoint(settings.PointB, _surveyPointX, _surveyPointY, _surveyPointZ);
    }

    /// <summary>
    /// Fills the grid with the levels of the chosen model, lowest first, in millimetres from the
    /// chosen elevation base, as the levels check measures them.
    /// </summary>
    private void ImportLevelsFromModel()
    {
        // With no model chosen, the grid is left as it is. Otherwise its rows are replaced with
        // whatever LevelsOf returns.
        if (_modelPicker.SelectedIndex < 0) return;
        ShowLevels(ModelChecks.LevelsOf(_models[_modelPicker.SelectedIndex].Document, ElevationBase()));
    }

    private sealed partial class ComboHolder
    {
        /// <summary>
        /// The combo this holder draws; its items and fore colour supply the text and colour.
        /// </summary>
        public ComboBox comboBox;
        /// <summary>
        /// Supplies _font when one is set.
        /// </summary>
        public HealthCheckForm owner;

        /// <summary>
        /// Paints the background, then the item text vertically centred. Index -1, which is passed
        /// when there is nothing to draw, gets only the background.
        /// </summary>
        internal void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
                TextRenderer.DrawText(e.Graphics, Convert.ToString(comboBox.Items[e.Index]), owner._font ?? comboBox.Font, e.Bounds,
                    comboBox.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
        }
    }

    private sealed partial class WarningCollector
    {
        /// <summary>
        /// Labels of the invalid fields, in the order they were read; ReadSettings returns this
        /// list as its warnings.
        /// </summary>
        public List<string> messages;
        /// <summary>
        /// Form whose parameter checkboxes IsChecked reads.
        /// </summary>
        public HealthCheckForm owner;

        /// <summary>
        /// Returns false when there is no checkbox for the key.
        /// </summary>
        public bool IsChecked(ParameterEntry entry) => owner._parameterToggles.TryGetValue(entry.Key, out var toggle) && toggle.Checked;

        /// <summary>Reads a number within [min, max]; otherwise the label is reported and min is used.</summary>
        public double ReadNumber(TextBox field, string label, double min, double max)
        {
            // Both bounds are inclusive. "NaN" parses but fails both comparisons, so it is
            // reported like any other bad value.
            if (double.TryParse(field.Text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) && value >= min && value <= max)
                return value;
            messages.Add(label);
            return min;
        }

        /// <summary>Three empty fields give no point; a point with a field that does not parse is reported.</summary>
        public CoordinateTriple ReadPoint(TextBox x, TextBox y, TextBox z, string label)
        {
            // All three fields blank means no point and no warning.
            if (x.Text.Trim().Length == 0 && y.Text.Trim().Length == 0 && z.Text.Trim().Length == 0) return null;
            double[] v = new double[3];
            TextBox[] fields = [x, y, z];
            for (int i = 0; i < 3; i++)
            {
                // Stops at the first coordinate that does not parse. With X "1", Y blank and Z
                // "3", the label is reported once and no point is returned.
                if (!double.TryParse(fields[i].Text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                {
                    messages.Add(label);
                    return null;
                }
            }
            return new CoordinateTriple { X = v[0], Y = v[1], Z = v[2] };
        }
    }
}
