using System.Windows.Media;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using App.Speech;

namespace AlriLin.Revit;

/// <summary>
/// The add-in's start: the host creates it from the .addin manifest, calls OnStartup once, and
/// OnShutdown when it closes. It builds the ribbon panel with one push button per command and hooks
/// the request bridge to the host on its first idle turn, where a UIApplication is at hand.
/// </summary>
public class AddInApplication : IExternalApplication
{
    /// <summary>Each command's ToolId and its class, in the order of the ribbon.</summary>
    private static readonly (string ToolId, string ClassName)[] Commands =
    [
        ("duplicates", "AlriLin.Revit.Duplicates.DuplicatesCommand"),
        ("level-change", "AlriLin.Revit.LevelChange.LevelChangeCommand"),
        ("grid-level-sync", "AlriLin.Revit.GridLevel.GridLevelCommand"),
        ("links", "AlriLin.Revit.Links.LinksCommand"),
        ("model-health", "AlriLin.Revit.ModelHealth.ModelHealthCommand"),
        ("room-finder", "AlriLin.Revit.RoomElements.RoomElementsCommand"),
        ("section-maker", "AlriLin.Revit.Sections.SectionCommand"),
        ("element-sheets", "AlriLin.Revit.Sheets.ElementSheetCommand"),
        ("view-dependencies", "AlriLin.Revit.Views.ViewAuditCommand"),
        ("worksets", "AlriLin.Revit.Worksets.WorksetsCommand"),
        ("sheet-annotations", "AlriLin.Revit.Annotations.AnnotationCommand"),
        ("cable-length", "AlriLin.Revit.Cables.CableLengthCommand"),
        ("connector-rescue", "AlriLin.Revit.Connectors.RescueCommand"),
        ("duct-weight", "AlriLin.Revit.DuctWeight.DuctWeightCommand"),
        ("nested-families", "AlriLin.Revit.Families.NestedFamilyCommand"),
        ("voice-assistant", "AlriLin.Revit.VoiceAssistant.AssistantCommand"),
    ];

    public Result OnStartup(UIControlledApplication application)
    {
        RibbonPanel panel = application.CreateRibbonPanel("AlriLin");
        string assemblyPath = typeof(AddInApplication).Assembly.Location;
        var buttons = new List<PushButton>();
        foreach (var command in Commands)
        {
            buttons.Add((PushButton)panel.AddItem(new PushButtonData(command.ToolId, command.ToolId, assemblyPath, command.ClassName)));
        }
        VoiceAssistant.AssistantCommand.Button = buttons.Find(b => b.Name == VoiceAssistant.AssistantCommand.ToolId);

        application.Idling += HookBridge;

        // The icons are drawn last, so a host without WPF still gets every button.
        RibbonIcons.Apply(buttons);
        return Result.Succeeded;
    }

    public Result OnShutdown(UIControlledApplication application)
    {
        application.Idling -= HookBridge;
        VoiceAssistant.AssistantCommand.CloseBadge();
        ExternalRequestBridge.Detach();
        return Result.Succeeded;
    }

    /// <summary>The first idle turn hands over the UIApplication the bridge runs its requests in.</summary>
    private static void HookBridge(object sender, IdlingEventArgs e)
    {
        if (sender is not UIApplication app) return;
        app.Idling -= HookBridge;
        ExternalRequestBridge.Initialize(app);
    }
}

/// <summary>
/// The toolbar icons (WPF), kept apart from the application class so that a host without WPF can
/// still load it and build the ribbon.
/// </summary>
internal static class RibbonIcons
{
    /// <summary>Sets each button's icons, in the order of the commands.</summary>
    public static void Apply(List<PushButton> buttons)
    {
        Func<int, ImageSource>[] icons =
        [
            IconFactory.StackIcon, IconFactory.LayersIcon, IconFactory.GridIcon, IconFactory.LinkIcon,
            IconFactory.ShieldCheckIcon, IconFactory.HomeSearchIcon, IconFactory.ColumnsIcon, IconFactory.PictureIcon,
            IconFactory.WindowIcon, IconFactory.PackageIcon, IconFactory.LocationPinIcon, IconFactory.RouteIcon,
            IconFactory.ToggleIcon, IconFactory.SlidersIcon, IconFactory.TreeIcon, IconFactory.MicrophoneIcon,
        ];
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].LargeImage = icons[i](32);
            buttons[i].Image = icons[i](16);
        }
    }
}
