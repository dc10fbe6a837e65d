/*
 * Runs a modal dialog for duct weight settings and turns what the user picks into a WeightSettings
 * value and a MaterialSpec. Show builds the form, runs it and reads the form's Result and Material
 * fields only when it closes with OK. The constructor lays out the controls, with ticks taken from
 * a fresh WeightSettings. PopulateComboBoxes fills the lists from the catalogue, and
 * ConfirmSelection copies every control back into Result. The lists' positions carry the choices:
 * the material's index points into the catalogue's presets, and the gauge and grouping indices are
 * stored as numbers.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using App.Speech;
using HtmlReport;
using GroupingMode = HostTypes.GroupingMode;

namespace DuplicateScan
{
    internal static partial class DuctWeightFilter
    {
        /// <summary>
        /// Opens the dialog over the catalogue's materials and gauges. Returns the weight settings
        /// and the chosen material, or null when the dialog is cancelled. The waste allowance typed
        /// in goes into the catalogue.
        /// </summary>
        public static (WeightSettings Settings, MaterialSpec Material)? Show(MaterialCatalog catalog, string heading)
        {
            var dialog = new DuctWeightForm(catalog, heading);
            using (dialog.OwnerForm)
            {
                // ShowDialog blocks until the form closes. Result and Material are plain fields of
                // the form object, not controls, so they can still be read here before the using
                // block disposes the form.
                return dialog.OwnerForm.ShowDialog() == DialogResult.OK ? (dialog.Result, dialog.Material) : null;
            }
        }

        private sealed partial class DuctWeightForm
        {
            public CheckBox FittingsCheckBox;
            public CheckBox FlexDuctsCheckBox;
            public CheckBox RoundDownCheckBox;
            public CheckBox WarningsCheckBox;
            public CheckBox CsvCheckBox;
            /// <summary>
            /// A fresh WeightSettings supplies the starting ticks and list positions, so the dialog
            /// opens on that type's defaults rather than on any earlier run.
            /// </summary>
            public WeightSettings Result = new WeightSettings();
            public MaterialSpec Material;
            /// <summary>
            /// This is the caller's catalogue object, not a copy made here, so the waste allowance
            /// written in ConfirmSelection is seen by the caller after the dialog closes.
            /// </summary>
            private readonly MaterialCatalog _catalog;

            /// <summary>
            /// Lays the dialog out in one column: the heading, the material, gauge and waste
            /// allowance, the elements to take (fittings, and flex ducts under them), the report
            /// options with the grouping, the status line and the buttons. The ticks start from the
            /// settings' defaults.
            /// </summary>
            public DuctWeightForm(MaterialCatalog catalog, string heading)
            {
                _catalog = catalog;
                OwnerForm = FilterDialogFrame.CreateForm(DuctWeightTitle);
                // This is the scale against the 96 DPI baseline; for example, a 144 DPI screen
                // gives 1.5.
                PixelScale = OwnerForm.DeviceDpiOrDefault() / 96.0;

                HeaderLabel = CreateHeadingLabel(heading);
                MaterialComboBox = CreateComboBox(300);
                GaugeComboBox = CreateComboBox(300);
                GroupingComboBox = CreateComboBox(300);
                // The allowance is shown in the current culture, which is the same culture
                // ConfirmSelection parses it with, so the value round-trips. For example, 12.5 is
                // shown as "12,5" under a comma-decimal culture and is read back as 12.5.
                WasteTextBox = new TextBox { Width = ToPixels(100), Text = catalog.WastePercent.ToString(CultureInfo.CurrentCulture), ForeColor = SystemColors.WindowText, BackColor = SystemColors.Window };
                FittingsCheckBox = new CheckBox { Text = "Include duct fittings", AutoSize = true, Checked = Result.IncludeFittings };
                FlexDuctsCheckBox = new CheckBox { Text = "Include flex ducts", AutoSize = true, Checked = Result.IncludeFlexDucts, Margin = new Padding(ToPixels(20), 0, 0, 0) };
                RoundDownCheckBox = new CheckBox { Text = "Round weights down to whole kilograms", AutoSize = true, Checked = Result.RoundDownWeights };
                WarningsCheckBox = new CheckBox { Text = "List the elements that could not be measured", AutoSize = true, Checked = Result.ShowWarnings };
                CsvCheckBox = new CheckBox { Text = "Also save the rows as CSV", AutoSize = true, Checked = Result.ExportCsv };
                StatusLabel = CreateIndentedLabel(0);
                var okButton = FilterDialogFrame.CreateButton("OK");
                var cancelButton = FilterDialogFrame.CreateButton("Cancel");

                OwnerForm.Shown += OnShown;
                FittingsCheckBox.CheckedChanged += UpdateDependentControls;
                okButton.Click += ConfirmSelection;
                cancelButton.Click += CancelDialog;

                var dialogButtons = FilterDialogFrame.CreateDialogButtons(OwnerForm, okButton, cancelButton, ToPixels(10));
                var column = CreateColumnPanel(400,
                    HeaderLabel, CreateHeadingLabel("Material"), MaterialComboBox, CreateNoteLabel("Sheet gauge"), GaugeComboBox,
                    CreateNoteLabel("Waste allowance (%)"), WasteTextBox,
                    CreateHeadingLabel("Elements"), CreateNoteLabel("Duct runs are always taken."), FittingsCheckBox, FlexDuctsCheckBox,
                    CreateHeadingLabel("Report"), CreateNoteLabel("Group the rows by"), GroupingComboBox, RoundDownCheckBox, WarningsCheckBox, CsvCheckBox,
                    StatusLabel, dialogButtons);
                FilterDialogFrame.AddColumn(OwnerForm, column, ToPixels(14));
                // CheckedChanged fires only on later changes, so the handler is called once here
                // to match the dependent controls to the starting tick.
                UpdateDependentControls(this, EventArgs.Empty);
            }

            /// <summary>
            /// The materials (the catalogue's default chosen), the gauges with their thickness (the
            /// settings' gauge chosen) and the groupings.
            /// </summary>
            internal void PopulateComboBoxes()
            {
                MaterialComboBox.Items.AddRange(_catalog.Presets.Select(p => (object)p.Material).ToArray());
                // FindIndex returns -1 when the default material is not among the presets;
                // Math.Max turns that into 0, so the first material is chosen.
                MaterialComboBox.SelectedIndex = Math.Max(0, _catalog.Presets.ToList().FindIndex(p => p.Material == _catalog.DefaultMaterial));
                GaugeComboBox.Items.AddRange(DuctAreaCalculator.GetGauges(_catalog).Select(g => (object)$"{g.Key} ({g.Value.ToString(CultureInfo.CurrentCulture)} mm)").ToArray());
                GaugeComboBox.SelectedIndex = (int)Result.GaugeIndex;
                // The items are in the order Category, then Type. The selected index is cast back
                // to GroupingMode in ConfirmSelection, so this order must match that enum's values
                // 0 and 1.
                GroupingComboBox.Items.AddRange(new object[] { "Category", "Type" });
                GroupingComboBox.SelectedIndex = (int)Result.Grouping;
            }

            /// <summary>
            /// The waste allowance must be a number; otherwise the dialog stays open and says so.
            /// </summary>
            internal void ConfirmSelection(object sender, EventArgs e)
            {
                // NumberStyles.Float accepts a sign, a decimal point, an exponent and surrounding
                // spaces, but not thousands separators. So "1,000" fails under a culture where the
                // comma groups digits.
                if (!double.TryParse(WasteTextBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double waste))
                {
                    ShowStatus("The waste allowance must be a number.");
                    return;
                }
                // The catalogue is written only after the parse succeeds, so a rejected entry
                // leaves the catalogue's allowance unchanged.
                _catalog.WastePercent = waste;
                // This relies on the material list holding the presets in catalogue order, as
                // PopulateComboBoxes adds them.
                Material = _catalog.Presets[MaterialComboBox.SelectedIndex];
                Result.GaugeIndex = GaugeComboBox.SelectedIndex;
                Result.Grouping = (GroupingMode)GroupingComboBox.SelectedIndex;
                Result.IncludeFittings = FittingsCheckBox.Checked;
                Result.IncludeFlexDucts = FlexDuctsCheckBox.Checked;
                Result.RoundDownWeights = RoundDownCheckBox.Checked;
                Result.ShowWarnings = WarningsCheckBox.Checked;
                Result.ExportCsv = CsvCheckBox.Checked;
                // Setting DialogResult to OK before Close makes ShowDialog return OK, which is the
                // result Show checks for.
                OwnerForm.DialogResult = DialogResult.OK;
                OwnerForm.Close();
            }
        }
    }
}
