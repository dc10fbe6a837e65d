using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using App.Speech;

namespace DuplicateScan
{
    internal static partial class ConnectorRescueFilter
    {
        /// <summary>
        /// Opens the dialog over the given options. Returns them as set in the dialog, the largest
        /// gap (mm) between two connectors that still match, and whether the pairs are to be
        /// reconnected, or null when the dialog is cancelled.
        /// </summary>
        public static (RescueReport.RescueOptions Options, double Distance, bool Reconnect)? Show(RescueReport.RescueOptions options)
        {
            var dialog = new ConnectorRescueForm(options);
            using (dialog.OwnerForm)
            {
                return dialog.OwnerForm.ShowDialog() == DialogResult.OK ? (options, dialog.Distance, dialog.ModeIndex == 0) : null;
            }
        }

        private sealed partial class ConnectorRescueForm
        {
            public double Distance;
            private readonly RescueReport.RescueOptions _options;
            private readonly CheckBox[] _kinds;

            /// <summary>
            /// Lays the dialog out in one column: the kinds of element, the matching distance, what
            /// to do with the pairs, the report title (shown with its option) and the file name's
            /// prefix and suffix (the suffix with its option), the status line and the buttons.
            /// </summary>
            public ConnectorRescueForm(RescueReport.RescueOptions options)
            {
                _options = options;
                OwnerForm = FilterDialogFrame.CreateForm(ConnectorRescueTitle);
                PixelScale = OwnerForm.DeviceDpiOrDefault() / 96.0;

                _kinds = new[]
                {
                    new CheckBox { Text = "Pipes", AutoSize = true, Checked = options.ReportPipes },
                    new CheckBox { Text = "Ducts", AutoSize = true, Checked = options.ReportDucts },
                    new CheckBox { Text = "Conduits", AutoSize = true, Checked = options.ReportConduits },
                    new CheckBox { Text = "Cable trays", AutoSize = true, Checked = options.ReportTrays },
                    new CheckBox { Text = "Fittings", AutoSize = true, Checked = options.ReportFittings },
                };
                var kinds = new FlowLayoutPanel { AutoSize = true, Margin = new Padding(0) };
                kinds.Controls.AddRange(_kinds);
                DistanceTextBox = CreateTextBox("10");
                var distance = new FlowLayoutPanel { AutoSize = true, Margin = new Padding(0) };
                distance.Controls.AddRange(new Control[] { DistanceTextBox, new Label { Text = "mm", AutoSize = true } });
                var reconnect = new RadioButton { Text = "Reconnect the pairs", AutoSize = true, Checked = true };
                var reportOnly = new RadioButton { Text = "Only report them", AutoSize = true };
                reconnect.CheckedChanged += (s, e) => ModeIndex = reconnect.Checked ? 0 : 1;

                TitleCheckBox = new CheckBox { Text = "Title the report", AutoSize = true, Checked = true };
                TitleHeading = CreateHeadingLabel("Report title");
                TitleTextBox = CreateTextBox(options.Header);
                TitleTextBox.Width = ToPixels(400);
                TitleNote = CreateNoteLabel("Shown at the top of the report page; without it, the page takes the dialog's title.");
                PrefixTextBox = CreateTextBox(options.Prefix);
                SuffixCheckBox = new CheckBox { Text = "Add a suffix", AutoSize = true, Checked = !string.IsNullOrEmpty(options.Suffix) };
                SuffixTextBox = CreateTextBox(options.Suffix);
                SuffixNote = CreateNoteLabel("Put after the model's title in the report's file name.");
                StatusLabel = CreateIndentedLabel(0);
                var okButton = FilterDialogFrame.CreateButton("OK");
                var cancelButton = FilterDialogFrame.CreateButton("Cancel");

                TitleCheckBox.CheckedChanged += OnOptionChanged;
                SuffixCheckBox.CheckedChanged += OnToggleChanged;
                okButton.Click += ConfirmOptions;
                cancelButton.Click += CancelDialog;

                var dialogButtons = FilterDialogFrame.CreateDialogButtons(OwnerForm, okButton, cancelButton, ToPixels(10));
                var column = CreateColumnPanel(600,
                    CreateHeadingLabel("Elements"), kinds,
                    CreateHeadingLabel("Matching"),
                    CreateNoteLabel("Open ends of the same profile and size whose centres lie at most this far apart are a pair:"), distance,
                    reconnect, reportOnly,
                    CreateHeadingLabel("Report"), TitleCheckBox, TitleHeading, TitleTextBox, TitleNote,
                    CreateNoteLabel("Put before the model's title in the report's file name:"), PrefixTextBox,
                    SuffixCheckBox, SuffixTextBox, SuffixNote,
                    StatusLabel, dialogButtons);
                FilterDialogFrame.AddColumn(OwnerForm, column, ToPixels(14));
                RefreshVisibility();
            }

            /// <summary>
            /// The distance must be a number of millimetres above zero; the options then take the
            /// ticked kinds, the title (the dialog's own when the title option is off) and the
            /// file name's prefix and suffix (none when the suffix option is off).
            /// </summary>
            internal void ConfirmOptions(object sender, EventArgs e)
            {
                if (!double.TryParse(DistanceTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out Distance) || !(Distance > 0))
                {
                    ShowStatus("Enter the distance in millimetres, a number above 0.");
                    return;
                }
                bool[] kinds = _kinds.Select(k => k.Checked).ToArray();
                _options.ReportPipes = kinds[0];
                _options.ReportDucts = kinds[1];
                _options.ReportConduits = kinds[2];
                _options.ReportTrays = kinds[3];
                _options.ReportFittings = kinds[4];
                _options.Header = TitleCheckBox.Checked ? TitleTextBox.Text : ConnectorRescueTitle;
                _options.Prefix = PrefixTextBox.Text;
                _options.Suffix = SuffixCheckBox.Checked ? SuffixTextBox.Text : string.Empty;
                OwnerForm.DialogResult = DialogResult.OK;
                OwnerForm.Close();
            }
        }
    }
}
