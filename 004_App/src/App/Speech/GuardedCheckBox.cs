using System.Windows.Forms;

namespace App.Speech;

/// <summary>
/// CheckBox whose "locked" mode refuses to be unchecked.
/// </summary>
internal sealed class GuardedCheckBox : CheckBox
{
    public bool IsLocked { get; set; }
    public bool AllowsUnchecking { get; }

    protected override void OnClick(EventArgs e)
    {
        // While locked, a click on a checked box is swallowed, so it can never be unchecked by the
        // user.
        if (IsLocked && Checked) return;
        base.OnClick(e);
    }
}
