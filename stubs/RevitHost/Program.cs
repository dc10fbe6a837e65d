// Stand-in for the CAD host: opens a model file into the host API stand-in, starts the add-in named
// by its .addin manifest as the host does, runs one command by its ToolId (or class name) and prints
// what the command returned and what it changed. With no command it keeps idling until stopped.
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost;

/// <summary>
/// Loads the model, applies any --select ids, starts the add-in and lists its buttons, then runs
/// the command and idles while forms stay open, or idles until Ctrl+C; OnShutdown comes last. Exit
/// code 2 means no model path, 1 a missing command class, a throw from Execute or Failed.
/// </summary>
internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: RevitHost <model.json> [ToolId|CommandClass] [--select id,id,...]");
            return 2;
        }

        Document document = ModelFile.Load(args[0]);
        var uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application("stand-in"))
        {
            ActiveUIDocument = new UIDocument(document)
        };
        int select = Array.IndexOf(args, "--select");
        if (select >= 0 && select + 1 < args.Length)
            uiApp.ActiveUIDocument.Selection.SetElementIds(args[select + 1].Split(',').Select(s => new ElementId(long.Parse(s))).ToList());
        string command = args.Length > 1 && args[1] != "--select" ? args[1] : null;

        Console.WriteLine($"Model '{document.Title}': {ModelFile.Count(document)} elements.");
        var startup = new UIControlledApplication(uiApp);
        (Assembly addIn, IExternalApplication application) = LoadAddIn();
        try
        {
            Console.WriteLine($"OnStartup: {application.OnStartup(startup)}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"OnStartup failed: {ex.GetType().Name}: {ex.Message}");
        }
        PushButton[] buttons = startup.GetRibbonPanels().SelectMany(p => p.GetItems()).OfType<PushButton>().ToArray();
        foreach (PushButton button in buttons)
            Console.WriteLine($"  button {button.Name} -> {button.ClassName}");
        uiApp.RaiseIdling();

        int exit = 0;
        if (command == null)
        {
            Console.WriteLine("No command: idling until stopped (Ctrl+C).");
            Idle(uiApp, () => true);
        }
        else
        {
            exit = Run(addIn, buttons, command, uiApp, document);
            Idle(uiApp, () => System.Windows.Forms.Application.OpenForms.Count > 0);
        }

        Console.WriteLine($"OnShutdown: {application.OnShutdown(startup)}");
        return exit;
    }

    private static (Assembly, IExternalApplication) LoadAddIn()
    {
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        // Reads only the first AddIn element of a manifest with this fixed name beside the
        // executable, whereas Revit reads every AddIn entry of the manifests in its add-in
        // folders.
        XElement addIn = XDocument.Load(Path.Combine(folder, "AlriLin.addin")).Root.Element("AddIn");
        Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, addIn.Element("Assembly").Value));
        var application = (IExternalApplication)Activator.CreateInstance(assembly.GetType(addIn.Element("FullClassName").Value, true));
        return (assembly, application);
    }

    /// <summary>Runs a command as its ribbon button does: the button named by the ToolId (or its class) gives the class.</summary>
    private static int Run(Assembly addIn, PushButton[] buttons, string command, UIApplication uiApp, Document document)
    {
        string className = buttons.FirstOrDefault(b => b.Name == command || b.ClassName == command || b.ClassName.EndsWith("." + command))?.ClassName ?? command;
        Type type = addIn.GetType(className, false);
        if (type == null)
        {
            Console.WriteLine($"Command '{command}': class {className} is not in {addIn.GetName().Name}.");
            return 1;
        }

        string message = "";
        var elements = new ElementSet();
        Result result;
        try
        {
            result = ((IExternalCommand)Activator.CreateInstance(type)).Execute(new ExternalCommandData(uiApp), ref message, elements);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"{type.Name} threw {ex}");
            return 1;
        }

        Console.WriteLine($"{type.Name}: {result}{(string.IsNullOrEmpty(message) ? "" : " - " + message)}");
        foreach (Element element in elements)
            Console.WriteLine($"  flagged {ModelFile.Describe(element)}");
        Console.WriteLine($"Changes ({document.Changes.Count}):");
        foreach (string change in document.Changes)
            Console.WriteLine($"  {change}");
        Console.WriteLine("Elements after the command:");
        foreach (Element element in new FilteredElementCollector(document))
            Console.WriteLine($"  {ModelFile.Describe(element)}");
        return result == Result.Failed ? 1 : 0;
    }

    /// <summary>The host's idle loop: WinForms messages, then one idle turn, while the condition holds.</summary>
    private static void Idle(UIApplication uiApp, Func<bool> keepGoing)
    {
        bool stop = false;
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop = true; };
        while (!stop && keepGoing())
        {
            System.Windows.Forms.Application.DoEvents();
            if (!uiApp.RaiseIdling()) Thread.Sleep(20);
        }
    }
}
