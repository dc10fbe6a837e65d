/*
 * Styles the license dialogs and builds their controls so they look the same in each dialog. The
 * constructor fixes the form's look and works out one DPI factor from it. The instance helpers use
 * that factor to turn layout sizes written for 96 DPI into device pixels. The static members are
 * the colour values and the font and link helpers, which need no form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using App.Text;

namespace AlriLin.Licensing;

/// <summary>
/// Shared style helpers for the license dialogs.
/// Provides DPI-scaled controls, colour tokens, and link handling;
/// each dialog owns its own content.
/// </summary>
internal sealed class FormTheme
{
    // ── Colour tokens ──────────────────────────────────────────────
    public static readonly Color TextColor = Color.FromArgb(17, 24, 39);
    public static readonly Color MutedColor = Color.FromArgb(107, 114, 128);
    public static readonly Color BorderColor = Color.FromArgb(229, 231, 235);
    public static readonly Color SurfaceColor = Color.FromArgb(249, 250, 251);
    public static readonly Color AccentColor = Color.FromArgb(37, 99, 235);
    public static readonly Color DangerColor = Color.FromArgb(220, 38, 38);
    public static readonly Color SuccessColor = Color.FromArgb(22, 163, 74);

    // ── State ──────────────────────────────────────────────────────
    private readonly double dpiScale;

    /// <summary>
    /// Turns off WinForms auto-scaling so the pixel values from Scale are not scaled a second time,
    /// then sets a fixed dialog frame with no icon, taskbar entry, minimize or maximize.
    /// </summary>
    public FormTheme(Form form)
    {
        // Disable auto-scaling so our explicit device-pixel values are honoured.
        form.AutoScaleMode = AutoScaleMode.None;
        // The factor never drops below 1.0: 144 DPI gives 1.5, and 72 DPI gives 1.0, not 0.75.
        dpiScale = Math.Max(1.0, form.DeviceDpiOrDefault() / 96.0);
        form.Font = CreateFont(9.5);
        form.ForeColor = TextColor;
        form.BackColor = Color.White;
        form.ShowIcon = false;
        form.ShowInTaskbar = false;
        form.FormBorderStyle = FormBorderStyle.FixedDialog;
        form.MaximizeBox = false;
        form.MinimizeBox = false;
    }

    // ── DPI-scaled helpers ─────────────────────────────────────────

    public int Scale(double value) =>
        (int)Math.Round(value * dpiScale);

    /// <summary>
    /// The size is in points, which the font system already adjusts for DPI, so it does not go
    /// through Scale. The emphasis flag only picks a different family name from the string table.
    /// </summary>
    public static Font CreateFont(double size, bool emphasis = false) =>
        new(emphasis ? StringTable.GetString96() : StringTable.GetString95(), (float)size);

    /// <summary>
    /// The width is in 96-DPI units: a width of 200 at a factor of 1.5 becomes 300 pixels. The
    /// bottom margin leaves space before the next stacked control.
    /// </summary>
    public TextBox CreateTextBox(int width)
    {
        TextBox box = new();
        box.Width = Scale(width);
        box.BorderStyle = BorderStyle.FixedSingle;
        box.Font = CreateFont(11);
        box.Margin = new Padding(0, Scale(2.0), 0, Scale(10.0));
        return box;
    }

    /// <summary>
    /// A primary button is filled with the accent colour, has no border and uses the emphasis font.
    /// Any other button is white with a grey border and a hover colour.
    /// </summary>
    public Button CreateButton(string text, bool primary = false)
    {
        Button button = new();
        button.Text = text;
        button.AutoSize = true;
        button.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        button.FlatStyle = FlatStyle.Flat;
        button.Cursor = Cursors.Hand;
        button.UseVisualStyleBackColor = false;
        // Only the left margin is set, which spaces the buttons apart in a row.
        button.Margin = new Padding(Scale(6.0), 0, 0, 0);
        if (primary) {
            button.Padding = new Padding(Scale(16.0), Scale(5.0), Scale(16.0), Scale(5.0));
            button.BackColor = AccentColor;
            button.ForeColor = Color.White;
            button.Font = CreateFont(9.5, true);
            button.FlatAppearance.BorderSize = 0;
        } else {
            button.Padding = new Padding(Scale(12.0), Scale(4.0), Scale(12.0), Scale(4.0));
            button.BackColor = Color.White;
            button.FlatAppearance.BorderColor = BorderColor;
            button.FlatAppearance.MouseOverBackColor = SurfaceColor;
        }
        return button;
    }

    /// <summary>
    /// Stacks the given controls top to bottom without wrapping and fills the form. The bottom
    /// padding is smaller than the top padding.
    /// </summary>
    public FlowLayoutPanel CreateFlowPanel(params Control[] ctrls)
    {
        FlowLayoutPanel panel = new()
        {
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Dock = DockStyle.Fill,
            Padding = new Padding(Scale(28.0), Scale(24.0), Scale(28.0), Scale(8.0)),
            BackColor = Color.White,
        };
        panel.Controls.AddRange(ctrls);
        return panel;
    }

    /// <summary>
    /// Controls flow right to left, so the first button passed sits at the right edge of the bottom
    /// strip.
    /// </summary>
    public FlowLayoutPanel CreateButtonRow(params Control[] buttons)
    {
        FlowLayoutPanel panel = new()
        {
            FlowDirection = FlowDirection.RightToLeft,
            Dock = DockStyle.Bottom,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            BackColor = SurfaceColor,
            Padding = new Padding(Scale(20.0), Scale(12.0), Scale(20.0), Scale(12.0)),
        };
        panel.Controls.AddRange(buttons);
        return panel;
    }

    // ── Link helper ────────────────────────────────────────────────

    public static void OpenUrl(string url)
    {
        try {
            // UseShellExecute makes the system's default handler open the URL. Without it,
            // Process.Start would try to run the URL as a program.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        } catch (Exception) {
            // When no handler starts, the URL is shown in a message box so the user can still
            // reach it by hand.
            MessageBox.Show(url, StringTable.GetString97());
        }
    }
}
