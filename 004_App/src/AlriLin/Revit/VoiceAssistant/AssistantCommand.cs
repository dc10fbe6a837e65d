/*
 * Keeps the voice assistant's tool id and app name, a static reference to its ribbon button, and
 * the static `_window` field. CloseBadge tears that window down, and SetButton switches the
 * button's caption and tooltip between an "on" and an "off" pair of strings.
 */
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Text.Json;
using System.Text.Json.Nodes;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using AlriLin.Core;
using AlriLin.Licensing;
using App.Speech;
using App.Strings;

namespace AlriLin.Revit.VoiceAssistant;

[Transaction(TransactionMode.Manual)]
public partial class AssistantCommand : IExternalCommand
{
    public const string ToolId = "voice-assistant";

    private const string AppName = "VORTEX Assistant";

    internal static PushButton Button;

    /// <summary>
    /// Clears `_window` even when Close or Dispose throws, so a later call never works on a stale
    /// window.
    /// </summary>
    internal static void CloseBadge()
    {
        // Close and Dispose may throw if the window is already gone; the field is cleared either
        // way.
        try { _window?.Close(); _window?.Dispose(); } catch { }
        _window = null;
    }

    private static void SetButton(bool on)
    {
        // Does nothing until Button has been assigned.
        if (Button == null) return;
        Button.ItemText = on ? StringTable.fqj() : StringTable.GetString91();
        Button.ToolTip = on ? StringTable.fqk() : StringTable.GetString342();
    }
}
