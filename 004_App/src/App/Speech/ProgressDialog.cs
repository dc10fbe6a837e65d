/*
 * Shows a small modeless window with a gradient progress bar, a percent label and three text lines
 * while a long job runs on the same thread. The caller marks each step with Begin, giving it a
 * slice of the 0..100 range, then calls Report or SetStatus within that step. Repaints are
 * throttled and pump the message queue, which lets the user press close; that only sets
 * CancelRequested, which the caller has to check.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace App.Speech;

internal sealed partial class ProgressDialog : IDisposable
{
    private static readonly Color Border = ColorTranslator.FromHtml("#323B69");
    private static readonly Color FillStart = ColorTranslator.FromHtml("#322AD3");
    private static readonly Color FillEnd = ColorTranslator.FromHtml("#66ABEA");
    private static readonly Color Navy = ColorTranslator.FromHtml("#1A2340");
    private static readonly Color Muted = ColorTranslator.FromHtml("#5A6376");

    private readonly Form _window;
    private readonly Label _subtitle;
    private readonly Label _step;
    private readonly Label _status;
    private readonly Label _percent;
    /// <summary>
    /// Start and width of the current step in percent, set by Begin and used by Report.
    /// </summary>
    private double _stepStart;
    private double _stepSpan;
    private readonly Panel _track;
    private readonly Panel _fill;
    /// <summary>
    /// Time of the last repaint in UTC, used to throttle unforced refreshes.
    /// </summary>
    private DateTime _lastRefresh;

    public bool CancelRequested { get; private set; }

    /// <summary>Opens the progress window, not modal, under the given title; Dispose closes it.</summary>
    public ProgressDialog(string title)
    {
        _window = new Form
        {
            Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false,
            ShowInTaskbar = false, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(420, 120), BackColor = Color.White
        };
        _subtitle = new Label { Location = new Point(16, 12), AutoSize = true, ForeColor = Navy, Font = new Font(_window.Font, FontStyle.Bold) };
        _step = new Label { Location = new Point(16, 34), AutoSize = true, ForeColor = Muted };
        _track = new Panel { Location = new Point(16, 60), Size = new Size(340, 14), BackColor = Color.White };
        // Placed inside the track, so its origin is the track's corner and its width alone shows
        // progress.
        _fill = new Panel { Location = Point.Empty, Size = new Size(0, 14) };
        _percent = new Label { Location = new Point(364, 59), AutoSize = true, ForeColor = Navy };
        _status = new Label { Location = new Point(16, 86), AutoSize = true, ForeColor = Muted };
        _track.Paint += (_, e) =>
        {
            using var pen = new Pen(Border);
            // Drawn one pixel in, so the right and bottom edges stay inside the panel.
            e.Graphics.DrawRectangle(pen, 0, 0, _track.Width - 1, _track.Height - 1);
        };
        _fill.Paint += (_, e) =>
        {
            // Skipped at zero width, since a gradient brush cannot be made from an empty
            // rectangle.
            if (_fill.Width <= 0) return;
            using var brush = new System.Drawing.Drawing2D.LinearGradientBrush(_fill.ClientRectangle, FillStart, FillEnd, 0f);
            e.Graphics.FillRectangle(brush, _fill.ClientRectangle);
        };
        _track.Controls.Add(_fill);
        _window.Controls.AddRange(new Control[] { _subtitle, _step, _track, _percent, _status });
        _window.FormClosing += OnClosing;
        // Show rather than ShowDialog, so the constructor returns and the caller keeps working
        // while the window stays up.
        _window.Show();
        Refresh(force: true);
    }

    /// <summary>Sets the bar and the percent label to value (0..100).</summary>
    private void ApplyPercent(double value)
    {
        double percent = Math.Clamp(value, 0, 100);
        // With the track 340 pixels wide, 25 percent gives a fill of 85 pixels.
        _fill.Width = (int)Math.Round(_track.ClientSize.Width * percent / 100);
        _percent.Text = (percent / 100).ToString("P0", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Repaints and pumps messages at most every 100 ms unless forced, so the job stays fast.</summary>
    private void Refresh(bool force)
    {
        if (!force && (DateTime.UtcNow - _lastRefresh).TotalMilliseconds < 100) return;
        _lastRefresh = DateTime.UtcNow;
        _window.Refresh();
        // Pumping messages here is what lets paints and the close button be handled while the job
        // holds the thread.
        Application.DoEvents();
    }

    private void OnClosing(object? sender, FormClosingEventArgs e)
    {
        // Only a user close is intercepted; closes for other reasons go ahead.
        if (e.CloseReason == CloseReason.UserClosing)
        {
            CancelRequested = true;
            // Closing is cancelled so the window stays open; setting the flag is the only effect.
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Starts a step that spans stepSpan units beginning at stepStart; the bar jumps
    /// there and repaints at once.
    /// </summary>
    public void Begin(string subtitle, string step, double stepStart, double stepSpan)
    {
        _subtitle.Text = subtitle;
        _step.Text = step;
        _status.Text = string.Empty;
        _stepStart = stepStart;
        _stepSpan = stepSpan;
        ApplyPercent(stepStart);
        Refresh(force: true);
    }

    public void SetStatus(string status)
    {
        _status.Text = status;
        // Unforced, so frequent status updates cost little between throttled repaints.
        Refresh(force: false);
    }

    public void Report(string status, double fraction)
    {
        _status.Text = status;
        // Maps the step's fraction into overall progress: with start 40, span 20 and fraction
        // 0.5, the bar shows 50. Out-of-range fractions are clamped to 0..1.
        ApplyPercent(_stepStart + _stepSpan * Math.Clamp(fraction, 0, 1));
        Refresh(force: false);
    }

    public void Dispose()
    {
        try
        {
            // Any exception from hiding or disposing is swallowed, so Dispose never throws.
            _window.Hide();
            _window.Dispose();
        }
        catch
        {
        }
    }
}
