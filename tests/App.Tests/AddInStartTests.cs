/*
 * Starts the add-in on a bare host and checks the ribbon it builds: sixteen push buttons, each
 * naming its own command class in the add-in's assembly.
 */
using AlriLin.Revit;
using Autodesk.Revit.UI;

namespace App.Tests;

public class AddInStartTests
{
    [Fact]
    public void OnStartup_BuildsOneButtonPerCommand()
    {
        var startup = new UIControlledApplication(new UIApplication(new Autodesk.Revit.ApplicationServices.Application("test")));
        // Under Mono the WPF icons fail after the buttons are made; the host reports that and carries on.
        try { new AddInApplication().OnStartup(startup); } catch (System.IO.FileNotFoundException) { }

        var buttons = startup.GetRibbonPanels().SelectMany(p => p.GetItems()).OfType<PushButton>().ToList();
        Assert.Equal(16, buttons.Count);
        Assert.Equal(16, buttons.Select(b => b.ClassName).Distinct().Count());
        Assert.All(buttons, b => Assert.Matches(@"^AlriLin\.Revit\.\w+\.\w+Command$", b.ClassName));
        // The button name is the ToolId, which RevitHost also matches when a command is run by
        // name.
        Assert.Contains(buttons, b => b.Name == "duplicates" && b.ClassName == "AlriLin.Revit.Duplicates.DuplicatesCommand");
        Assert.All(buttons, b => Assert.Equal(typeof(AddInApplication).Assembly.Location, b.AssemblyName));
    }
}
