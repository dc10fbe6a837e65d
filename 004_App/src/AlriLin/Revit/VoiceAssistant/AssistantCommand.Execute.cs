using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using App.Speech;

namespace AlriLin.Revit.VoiceAssistant;

public partial class AssistantCommand
{
    /// <summary>The open assistant window; null while it is closed.</summary>
    private static Form _window;

    /// <summary>
    /// The button toggles the assistant: it opens the window (modeless, so the host stays usable)
    /// or, while it is open, closes it. The button's text follows the window.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        if (_window != null)
        {
            CloseBadge();
            return Result.Succeeded;
        }

        var form = new AssistantForm(commandData.Application) { Text = AppName };
        form.FormClosed += (_, _) =>
        {
            if (_window == form) _window = null;
            SetButton(false);
        };
        _window = form;
        form.Show();
        SetButton(true);
        return Result.Succeeded;
    }
}
