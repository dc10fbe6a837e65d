/*
 * Builds the health check window and runs the checks from it. The constructor creates the settings
 * fields and toggles and lays them out in two scrolling-free columns between a configuration bar
 * on top and a status and button bar at the bottom. It then loads the stored configuration names,
 * applies the active configuration and records it as the saved state. Only after that does it wire
 * the picker's selection event. The caller's models are held in _models and their tick boxes in
 * _modelToggles, paired by index. OnRunClick relies on that pairing when it collects the ticked
 * models for the runner.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Strings;
using Embedded;

namespace App.Speech;

/// <summary>
/// The health check form's construction: the configuration bar, the two columns of settings, and
/// Run, which hands the settings and the ticked models to the command's runner and shows what it
/// returns in the status line.
/// </summary>
internal sealed partial class HealthCheckForm
{
    /// <summary>
    /// Supplied by the caller: it takes the settings read from the form and the ticked models and
    /// returns the text shown in the status line. An exception it throws is shown as an error
    /// status instead.
    /// </summary>
    private readonly Func<CheckSettings, List<ModelSnapshot>, string> _run;

    /// <summary>The elevation bases, each with its label: the choices of the elevation picker.</summary>
    static HealthCheckForm()
    {
        // Filled once for the type, before any form exists. Each tuple is a base kind and its
        // label, and the picker shows the label (Item2).
        _elevationBases = ModelChecks.ElevationBases();
    }

    public HealthCheckForm(List<ModelSnapshot> models, Func<CheckSettings, List<ModelSnapshot>, string> run)
    {
        _run = run;
        // The factor is clamped at 1, so a screen below 96 DPI never shrinks the layout: 120 DPI
        // gives 1.25, and 72 DPI gives 1.0.
        _dpiScale = Math.Max(1.0, this.DeviceDpiOrDefault() / 96.0);
        _font = new System.Drawing.Font(StringTable.GetString206(), 9f);
        Text = WindowTitle;
        Font = _font;
        BackColor = ThemeColors.PrimaryBackColor;
        StartPosition = FormStartPosition.CenterScreen;
        MinimizeBox = false;
        ClientSize = new System.Drawing.Size(Scaled(960), Scaled(720));

        _configurationPicker = CreateComboBox(240);
        _status = new Label { AutoSize = true, UseMnemonic = false, MaximumSize = new System.Drawing.Size(Scaled(900), 0), Margin = new Padding(Scaled(4)) };
        _modelPicker = CreateComboBox(290);
        _folderPath = CreateTextBox("", 330);
        // The 24 text boxes are identical and are handed out by position in tuple order. Adding a
        // field means raising the count and extending a tuple so that every index is used once.
        TextBox[] texts = Enumerable.Range(0, 24).Select(_ => CreateTextBox("")).ToArray();
        (_sheetPrefix, _familyPrefix, _materialPrefix, _forbiddenWords, _required3dView, _requiredSchedules, _statusParameter, _statusValues) = (texts[0], texts[1], texts[2], texts[3], texts[4], texts[5], texts[6], texts[7]);
        (_modelNamePattern, _levelNamePattern, _viewNamePattern, _roomSchedulePattern, _equipmentParameter, _requiredGrids, _equipmentCategories, _allowedTextTypes) = (texts[8], texts[9], texts[10], texts[11], texts[12], texts[13], texts[14], texts[15]);
        (_extraProjectInfo, _tempWorksetWords, _allowedWorksets, _linkWorksetPrefix, _gridsWorkset, _scopeBoxWorkset, _skipLevelWorksets, _levelExemptFamilies) = (texts[16], texts[17], texts[18], texts[19], texts[20], texts[21], texts[22], texts[23]);
        TextBox[] numbers = Enumerable.Range(0, 6).Select(_ => CreateTextBox("", 120)).ToArray();
        (_fileSizeMb, _maxFamilyEdges, _levelToleranceMm, _coordToleranceMm, _duplicateToleranceMm, _familySizeMb) = (numbers[0], numbers[1], numbers[2], numbers[3], numbers[4], numbers[5]);
        // The six coordinate boxes are placed three to a row, for X, Y and Z of each point.
        TextBox[] point = Enumerable.Range(0, 6).Select(_ => CreateTextBox("", 130)).ToArray();
        (_basePointX, _basePointY, _basePointZ, _surveyPointX, _surveyPointY, _surveyPointZ) = (point[0], point[1], point[2], point[3], point[4], point[5]);
        _levelGrid = CreateLevelGrid();
        // Mono's grid paints its cells with the cell style's own font, which would otherwise be unset.
        _levelGrid.DefaultCellStyle.Font = _font;
        _elevationBasePicker = CreateComboBox(240);
        // Labels go in the same order as _elevationBases, so the picker's index is also the index
        // into that array. ElevationBases returns three entries, so index 0 exists.
        foreach (var choice in _elevationBases) _elevationBasePicker.Items.Add(choice.Item2);
        _elevationBasePicker.SelectedIndex = 0;
        _referenceLevelsToggle = Toggle("Compare with the reference model's levels instead");
        _flagNegativeLevels = Toggle("Flag levels below zero");
        _skipGroupedDuplicates = Toggle("Skip elements in groups when looking for duplicates");
        _requireBasePointMatch = Toggle("Base points must match (else a warning)");
        _compareBoundingBoxes = Toggle("Compare bounding boxes when looking for duplicates");
        _ignoreAnnotationFamilies = Toggle("Ignore annotation families");

        // _models and _modelToggles are filled together in the same order, which keeps toggle i
        // bound to model i. Any code that reorders one must reorder the other.
        _models.AddRange(models);
        foreach (var model in models)
        {
            _modelPicker.Items.Add(model.DisplayName);
            _modelToggles.Add(Toggle(model.DisplayName + " (" + model.ModeLabel + ")"));
        }
        // Only selected when there is a model, because setting index 0 on an empty combo box would
        // throw.
        if (_models.Count > 0) _modelPicker.SelectedIndex = 0;
        ResetModelToggles();
        // One toggle per catalog entry, keyed by the entry's key. The Checks section later lists
        // them in the dictionary's value order.
        foreach (var entry in ParameterCatalog.All) _parameterToggles[entry.Key] = Toggle(entry.GetValue());

        var left = new List<Control> { CreateSectionHeading("Models to check") };
        left.AddRange(_modelToggles);
        left.Add(Row(ButtonFactory.CreateLinkLabel("Reset", ResetModelToggles)));
        left.Add(CreateSectionHeading("Checks"));
        left.AddRange(_parameterToggles.Values);
        // All and None apply CheckParameter or UncheckParameter to every catalog entry.
        left.Add(Row(ButtonFactory.CreateLinkLabel("All", () => ParameterCatalog.All.ForEach(CheckParameter)), ButtonFactory.CreateLinkLabel("None", () => ParameterCatalog.All.ForEach(UncheckParameter))));
        left.AddRange([CreateSectionHeading("Report"), CreateCaption("Report folder"), Row(_folderPath, ButtonFactory.CreateLinkLabel("Browse...", BrowseFolder))]);
        left.Add(CreateSectionHeading("Naming"));
        left.AddRange(Captioned(("Sheet number prefix", _sheetPrefix), ("Family name prefix", _familyPrefix), ("Material name prefix", _materialPrefix),
            ("Forbidden words (comma-separated)", _forbiddenWords), ("Required 3D view", _required3dView), ("Required schedules (semicolon-separated)", _requiredSchedules),
            ("Schedule status parameter", _statusParameter), ("Allowed status values (semicolon-separated)", _statusValues), ("Model name pattern", _modelNamePattern),
            ("Level name pattern", _levelNamePattern), ("View name pattern", _viewNamePattern), ("Room schedule pattern", _roomSchedulePattern), ("Equipment parameter", _equipmentParameter)));
        left.Add(CreateSectionHeading("File and families"));
        left.AddRange(Captioned(("Largest file size (MB)", _fileSizeMb), ("Most edges per family instance", _maxFamilyEdges), ("Largest family size (MB)", _familySizeMb)));
        left.Add(_ignoreAnnotationFamilies);

        var right = new List<Control>
        {
            CreateSectionHeading("Levels and grids"), CreateCaption("Reference model"), Row(_modelPicker, ButtonFactory.CreateLinkLabel("Import levels", () => OnImportLevelsClick(this, EventArgs.Empty))),
            _referenceLevelsToggle, CreateCaption("Elevations in mm from"), _elevationBasePicker, _levelGrid,
            Row(ButtonFactory.CreateLinkLabel("Sort", SortLevels), ButtonFactory.CreateLinkLabel("Remove selected", RemoveSelectedLevels), ButtonFactory.CreateLinkLabel("Clear", ClearLevels)),
        };
        right.AddRange(Captioned(("Level tolerance (mm)", _levelToleranceMm), ("Skip levels on worksets containing (comma-separated)", _skipLevelWorksets),
            ("Required grids (comma-separated)", _requiredGrids)));
        right.Add(_flagNegativeLevels);
        right.AddRange([CreateSectionHeading("Coordinates"), CreateCaption("Project base point, shared X, Y, Z (mm)"), Row(_basePointX, _basePointY, _basePointZ),
            CreateCaption("Survey point, shared X, Y, Z (mm)"), Row(_surveyPointX, _surveyPointY, _surveyPointZ), CreateNote("Leave a point empty to skip it.")]);
        right.AddRange(Captioned(("Coordinate tolerance (mm)", _coordToleranceMm)));
        right.AddRange([_requireBasePointMatch, CreateSectionHeading("Worksets")]);
        right.AddRange(Captioned(("Temporary workset words", _tempWorksetWords), ("Allowed worksets", _allowedWorksets), ("Link workset prefix", _linkWorksetPrefix),
            ("Grids workset", _gridsWorkset), ("Scope box workset", _scopeBoxWorkset)));
        right.Add(CreateSectionHeading("Other"));
        right.AddRange(Captioned(("Equipment categories", _equipmentCategories), ("Allowed text types (semicolon-separated)", _allowedTextTypes),
            ("Extra project information fields", _extraProjectInfo), ("Families exempt from level checks", _levelExemptFamilies), ("Duplicate tolerance (mm)", _duplicateToleranceMm)));
        right.AddRange([_compareBoundingBoxes, _skipGroupedDuplicates]);

        // The two control lists become stacks placed side by side, and that card fills the space
        // between the top and bottom bars.
        var card = TwoColumns(Stack(left.ToArray()), Stack(right.ToArray()));
        card.Dock = DockStyle.Fill;
        var top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(Scaled(16), Scaled(10), Scaled(16), Scaled(4)) };
        top.Controls.AddRange([CreateCaption("Configuration"), _configurationPicker, MakeButton("Save", OnSaveClick), MakeButton("Save as...", OnSaveAsClick),
            MakeButton("Delete", OnDeleteClick), MakeButton("Import...", OnImportClick), MakeButton("Export...", OnExportClick)]);
        var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.TopDown, Padding = new Padding(Scaled(16), Scaled(6), Scaled(16), Scaled(10)) };
        var runButton = MakeButton("Run checks", OnRunClick);
        var closeButton = MakeButton("Close", OnCancelClick);
        bottom.Controls.AddRange([_status, Row(runButton, closeButton)]);
        // The last added docks first, so the card fills what the two bars leave.
        Controls.AddRange([card, top, bottom]);
        // Enter runs the checks, and Esc runs OnCancelClick through the Close button.
        AcceptButton = runButton;
        CancelButton = closeButton;

        // The configurations kept so far, the active one shown; a first start shows the default one.
        var names = _store.Names.ToList();
        // With no stored configurations, a single name from StringTable.GetString2992 is listed,
        // so the picker is never empty and names[0] exists.
        if (names.Count == 0) names.Add(StringTable.GetString2992());
        foreach (var name in names) _configurationPicker.Items.Add(name);
        // The active name is matched ignoring case, so a stored "Office" matches an active
        // "office". When nothing matches, the first name is used.
        _selectedConfiguration = names.Find(name => string.Equals(name, _store.Active, StringComparison.OrdinalIgnoreCase)) ?? names[0];
        _suppressSelectionChanged = true;
        _configurationPicker.SelectedItem = _selectedConfiguration;
        _suppressSelectionChanged = false;
        ApplySettings(_store.Get(_selectedConfiguration));
        // The JSON of the settings just applied becomes the saved baseline.
        _lastSavedJson = SerializeCurrent();
        // The handler is attached only after the first configuration has been selected, applied
        // and recorded, so loading raises no selection event.
        _configurationPicker.SelectedIndexChanged += OnConfigurationSelected;
    }

    /// <summary>
    /// Runs the checks with what the form shows: a field warning, every check switched off or no
    /// model ticked stops it with a message; otherwise the runner's answer, or its error, is shown.
    /// </summary>
    private void OnRunClick(object sender, EventArgs e)
    {
        // All settings are read first. Only the first warning is shown, and any warning stops the
        // run before the runner is reached.
        var settings = ReadSettings(out var warnings);
        if (warnings.Count > 0)
        {
            SetStatus(warnings[0], true);
            return;
        }
        // Parameters maps each check to its switch, and a run needs at least one true value.
        if (!settings.Parameters.ContainsValue(true))
        {
            SetStatus("Every check is switched off: switch on at least one.", true);
            return;
        }
        // The indexed Where keeps a model when the toggle at the same index is checked. For
        // example, three models with toggles [on, off, on] give models 0 and 2.
        var chosen = _models.Where((model, i) => _modelToggles[i].Checked).ToList();
        if (chosen.Count == 0)
        {
            SetStatus("Tick at least one model to check.", true);
            return;
        }

        // The runner works on the UI thread under a wait cursor. The finally block restores the
        // cursor even when the runner throws.
        Cursor = Cursors.WaitCursor;
        try
        {
            SetStatus(_run(settings, chosen));
        }
        catch (Exception ex)
        {
            // A runner exception is shown by its message as an error status, and the form stays
            // open.
            SetStatus(ex.Message, true);
        }
        finally
        {
            Cursor = Cursors.Default;
        }
    }

    /// <summary>
    /// New toggles start unchecked. UseMnemonic is false so that an "&amp;" in a model name shows
    /// literally rather than underlining the next letter.
    /// </summary>
    private CheckBox Toggle(string text) =>
        new() { Text = text, AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.AccentBackColor, Margin = new Padding(0, 0, 0, Scaled(2)) };

    private Button MakeButton(string text, EventHandler click)
    {
        var button = new Button
        {
            Text = text,
            AutoSize = true,
            FlatStyle = FlatStyle.Flat,
            BackColor = ThemeColors.PrimaryTextColor,
            ForeColor = ThemeColors.BorderColor,
            Margin = new Padding(0, 0, Scaled(8), 0),
        };
        button.Click += click;
        return button;
    }

    /// <summary>
    /// Flattens the pairs into caption and field, in order. For example, two pairs give four
    /// controls: caption, field, caption, field.
    /// </summary>
    private IEnumerable<Control> Captioned(params (string Caption, Control Field)[] fields) =>
        fields.SelectMany(field => new[] { CreateCaption(field.Caption), field.Field });
}
