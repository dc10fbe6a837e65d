using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace App.Speech;

internal sealed partial class ProgressDialog
{
    /// <summary>
    /// Opens the progress window, not modal, over the job that reports into it: a title line, the
    /// current item with the percent beside it, the bar and a status line. Dispose closes it.
    /// </summary>
    public ProgressDialog(string title)
    {
        _window = new Form
        {
            Text = title, FormBorderStyle = FormBorderStyle.FixedToolWindow, StartPosition = FormStartPosition.CenterScreen,
            ShowInTaskbar = false, ClientSize = new Size(420, 118), BackColor = Color.White
        };
        _subtitle = new Label { Left = 16, Top = 12, Width = 388, AutoEllipsis = true, UseMnemonic = false, ForeColor = Navy, Font = new Font(_window.Font, FontStyle.Bold) };
        _element = new Label { Left = 16, Top = 34, Width = 300, AutoEllipsis = true, UseMnemonic = false, ForeColor = Muted };
        _percent = new Label { Left = 320, Top = 34, Width = 84, TextAlign = ContentAlignment.TopRight, ForeColor = Navy };
        _track = new Panel { Left = 16, Top = 58, Width = 388, Height = 14, BackColor = Color.White };
        _track.Paint += (_, e) => e.Graphics.DrawRectangle(new Pen(Border), 0, 0, _track.Width - 1, _track.Height - 1);
        _fill = new Panel { Left = 0, Top = 0, Width = 0, Height = 14 };
        _fill.Paint += (_, e) =>
        {
            if (_fill.Width <= 0) return;
            using var brush = new LinearGradientBrush(_fill.ClientRectangle, FillStart, FillEnd, LinearGradientMode.Horizontal);
            e.Graphics.FillRectangle(brush, _fill.ClientRectangle);
        };
        _track.Controls.Add(_fill);
        _counts = new Label { Left = 16, Top = 84, Width = 388, AutoEllipsis = true, UseMnemonic = false, ForeColor = Muted };
        _window.Controls.AddRange([_subtitle, _element, _percent, _track, _counts]);
        _window.FormClosing += OnClosing;
        _window.Show();
        Refresh(force: true);
    }
}
