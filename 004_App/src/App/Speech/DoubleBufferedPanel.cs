using System.Windows.Forms;

namespace App.Speech;

/// <summary>
/// Panel with double buffering enabled to reduce flicker.
/// </summary>
internal sealed class DoubleBufferedPanel : Panel
{
    /// <summary>
    /// Set in the constructor so painting is buffered before the panel is first drawn.
    /// </summary>
    public DoubleBufferedPanel() { DoubleBuffered = true; }
}
