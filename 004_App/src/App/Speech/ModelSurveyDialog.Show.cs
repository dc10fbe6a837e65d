/*
 * Builds the room finder's options dialog in code and returns the choices, or null. Show makes a
 * fixed dialog form and a ModelSurveyForm that holds its controls and DPI scale, fills a checked
 * list with every offered category ticked, and wires the option checks to toggle handlers. It then
 * stacks the controls in one column. OK runs OnConfirm, which checks the input, stores a
 * SurveyOptions in Result and closes with OK. Show hands back Result only when ShowDialog reports
 * OK. Item i of the list box is always Categories[i], and OnConfirm relies on this.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using App.Strings;
using Autodesk.Revit.DB;

namespace App.Speech;

/// <summary>
/// The room finder's dialog: the categories to search, the two fall-back searches FindRoom offers
/// (the room's own height, the nearest room within a distance) and whether the room's name and
/// number are written into the elements.
/// </summary>
internal static partial class ModelSurveyDialog
{
    /// <summary>What the dialog hands to the room finder. MaxDistance is in feet; 0 means no nearest-room search.</summary>
    internal sealed class SurveyOptions
    {
        /// <summary>
        /// Starts as an empty list rather than null; OnConfirm fills it with at least one category.
        /// </summary>
        public List<Category> Categories = new();
        public bool ExpandHeight;
        /// <summary>
        /// OnConfirm sets this to 0 whenever the nearest-room check is off, whatever the distance
        /// box holds.
        /// </summary>
        public double MaxDistance;
        public bool WriteValues;
        /// <summary>
        /// Read from its check even when WriteValues is off.
        /// </summary>
        public bool Overwrite;
    }

    /// <summary>Opens the dialog over the categories offered, all ticked; Cancel or closing gives null.</summary>
    internal static SurveyOptions Show(IWin32Window owner, IList<Category> categories)
    {
        using var form = new Form
        {
            Text = ModelSurveyCaption, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen,
            MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            BackColor = ThemeColors.PrimaryTextColor,
        };
        // DpiX over the 96-dpi baseline gives ScaleFactor; at 144 dpi it is 1.5.
        using var graphics = form.CreateGraphics();
        // The categories are copied once here, and the list box items below are added in the same
        // order so that indices line up.
        var f = new ModelSurveyForm { ScaleFactor = graphics.DpiX / 96.0, OwnerForm = form, Categories = categories.ToList() };

        f.CategoryList = new CheckedListBox { CheckOnClick = true, IntegralHeight = false, Width = f.ScaleValue(420), Height = f.ScaleValue(180) };
        // Every category starts ticked, with its name as the item text.
        foreach (Category category in f.Categories) f.CategoryList.Items.Add(category.Name, true);
        var all = ButtonFactory.CreateLinkLabel("All", () => f.SetAll(true));
        var none = ButtonFactory.CreateLinkLabel("None", () => f.SetAll(false));

        f.RoomHeightCheck = f.CreateCheck("Search at the room's height as well", true);
        f.HeightHint = f.CreateIndentedLabel(20);
        f.HeightHint.Text = "An element below a room's volume (at floor level, in the slab) is tried again one foot above the room's base.";
        f.NearestRoomCheck = f.CreateCheck("Take the nearest room for an element in none", false);
        f.WithinLabel = f.CreateBodyLabel("Within");
        // The distance starts at 1 foot, written in the current culture.
        f.DistanceBox = new TextBox { Text = 1.ToString(CultureInfo.CurrentCulture), Width = f.ScaleValue(60) };
        f.DistanceUnitLabel = f.CreateBodyLabel("feet, measured in plan from the room's outline");
        f.NearestHint = f.CreateIndentedLabel(20);
        f.NearestHint.Text = "Nearest matches are marked in the report.";
        f.WriteValuesCheck = f.CreateCheck("Write the room's name and number into the elements", true);
        f.OverwriteCheck = f.CreateCheck("Replace values already set", false);
        // Indented 20 scaled pixels under the write-values check.
        f.OverwriteCheck.Margin = new Padding(f.ScaleValue(20), 0, 0, 0);
        f.MessageLabel = f.CreateIndentedLabel(0);

        f.NearestRoomCheck.CheckedChanged += f.OnOptionToggled;
        f.RoomHeightCheck.CheckedChanged += f.OnSectionToggled;
        f.WriteValuesCheck.CheckedChanged += f.OnDependencyToggled;
        // The checks got their starting values before these handlers were attached, so no
        // CheckedChanged has fired yet. These two calls set the initial state by hand.
        f.ToggleDetailVisibility();
        f.OnDependencyToggled(null, EventArgs.Empty);

        // Button captions are the enum names, "OK" and "Cancel".
        var ok = ButtonFactory.CreateButton(DialogResult.OK.ToString(), true, f.ScaleValue);
        ok.Click += f.OnConfirm;
        var cancel = ButtonFactory.CreateButton(DialogResult.Cancel.ToString(), false, f.ScaleValue);
        cancel.Click += f.OnCancel;

        // The order of the arguments is the top-to-bottom order on screen.
        DialogFrame.AddStack(form, f.ScaleValue,
            f.CreateHeadingLabel(ModelSurveyCaption), f.CategoryList, Row(all, none),
            f.RoomHeightCheck, f.HeightHint,
            f.NearestRoomCheck, Row(f.WithinLabel, f.DistanceBox, f.DistanceUnitLabel), f.NearestHint,
            f.WriteValuesCheck, f.OverwriteCheck,
            f.MessageLabel, Row(ok, cancel));
        // Enter presses OK, so it goes through OnConfirm's checks too.
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        // Any result other than OK, including closing the window, gives null even if Result was
        // set.
        return form.ShowDialog(owner) == DialogResult.OK ? f.Result : null;
    }

    /// <summary>
    /// A one-line row with no wrapping and no outer margin, used for the link pair, the distance
    /// line and the buttons.
    /// </summary>
    private static FlowLayoutPanel Row(params Control[] controls)
    {
        var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
        row.Controls.AddRange(controls);
        return row;
    }

    private sealed partial class ModelSurveyForm
    {
        public CheckedListBox CategoryList;
        public List<Category> Categories;
        public SurveyOptions Result;

        internal CheckBox CreateCheck(string text, bool isChecked)
        {
            // UseMnemonic is false so an ampersand in the text shows as written. The top margin is
            // 8 scaled pixels.
            return new CheckBox { Text = text, Checked = isChecked, AutoSize = true, UseMnemonic = false, ForeColor = ThemeColors.LinkColor, Margin = new Padding(0, ScaleValue(8), 0, 0) };
        }

        internal void SetAll(bool isChecked)
        {
            // Ticks or clears every item, then sets the message label from the string table.
            for (int i = 0; i < CategoryList.Items.Count; i++) CategoryList.SetItemChecked(i, isChecked);
            MessageLabel.Text = StringTable.GetString113();
        }

        /// <summary>
        /// Refuses to close with no category ticked, or with a distance that is not a number of
        /// feet, 0 or more, while the nearest-room search is on.
        /// </summary>
        internal void OnConfirm(object? sender, EventArgs e)
        {
            // CheckedIndices come in ascending order, so the chosen categories keep the list's
            // order.
            List<Category> chosen = CategoryList.CheckedIndices.Cast<int>().Select(i => Categories[i]).ToList();
            if (chosen.Count == 0) { ShowMessage(StringTable.GetNoItemsSelectedMessage()); return; }
            double distance = 0d;
            string text = DistanceBox.Text.Trim();
            // The current culture is tried first, then the invariant one. In a comma-decimal
            // culture, "1,5" parses first time and "1.5" falls through to the invariant parse. The
            // distance is only checked while nearest-room is on; otherwise it stays 0.
            if (NearestRoomCheck.Checked && (!(double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out distance)
                || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out distance)) || distance < 0d))
            {
                ShowMessage("The distance must be a number of feet, 0 or more.");
                return;
            }
            // Result is only set once every check has passed.
            Result = new SurveyOptions
            {
                Categories = chosen,
                ExpandHeight = RoomHeightCheck.Checked,
                MaxDistance = NearestRoomCheck.Checked ? distance : 0d,
                WriteValues = WriteValuesCheck.Checked,
                Overwrite = OverwriteCheck.Checked,
            };
            // Setting DialogResult before Close makes ShowDialog in Show return OK.
            OwnerForm.DialogResult = DialogResult.OK;
            OwnerForm.Close();
        }
    }
}
