using System.Windows.Forms;
using AlriLin.Core;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Control = System.Windows.Forms.Control;
using Form = System.Windows.Forms.Form;

namespace App.Tests;

/// <summary>
/// What the command tests share: the host over a stand-in document, and a timer that plays the
/// person at the screen while a command (or one of its dialogs) runs.
/// </summary>
internal static class CommandHarness
{
    /// <summary>Every control below the parent, depth first.</summary>
    public static IEnumerable<Control> All(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>The host with the document open and the ids picked.</summary>
    public static UIApplication Host(Document doc, params long[] picked)
    {
        var app = new UIApplication(new Autodesk.Revit.ApplicationServices.Application("test")) { ActiveUIDocument = new UIDocument(doc) };
        app.ActiveUIDocument.Selection.SetElementIds(picked.Select(id => new ElementId(id)).ToList());
        return app;
    }

    /// <summary>
    /// Calls run while a timer drives the newest modal window every 50 ms (a progress window is
    /// not modal and is left alone). Mono's file dialog gets savePath, or is closed without one; a
    /// message box asking yes or no gets Yes, any other is closed. Any other window is the dialog:
    /// it gets the steps in turn, each setting its controls and giving the button to press, or
    /// null; once they are used up it is closed. Buttons are pressed after the tick, so a warning
    /// box that one opens is driven too. After 200 ticks whatever is open is closed, so no test
    /// waits for ever.
    /// </summary>
    public static T Drive<T>(Func<T> run, string savePath, params Func<Form, IButtonControl>[] steps)
    {
        int step = 0, ticks = 0;
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (form == null) return;
            bool save = form.GetType().Name == "DialogForm", message = form.GetType().Name == "MessageBoxForm";
            ComboBox name = All(form).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
            Button yes = All(form).OfType<Button>().FirstOrDefault(b => b.Text == "Yes");
            if (ticks++ > 200) form.Close();
            else if (save && name != null && savePath != null)
            {
                name.Text = savePath;
                Press(form, form.AcceptButton);
            }
            else if (message && yes != null) Press(form, yes);
            else if (!save && !message && step < steps.Length) Press(form, steps[step++](form));
            else form.Close();
        };
        timer.Start();
        return run();
    }

    private static void Press(Form form, IButtonControl button)
    {
        if (button != null) form.BeginInvoke(new Action(button.PerformClick));
    }

    /// <summary>Runs the test with the user's key set to the one given (none for empty), then puts the saved one back.</summary>
    public static void WithKey(string key, Action test)
    {
        var store = new KeyStore();
        string saved = store.Get();
        store.Set(key);
        try { test(); }
        finally { store.Set(saved); }
    }
}

/// <summary>One run of a command through its Execute, as the host starts it, with its windows driven by CommandHarness.Drive.</summary>
internal sealed class CommandRun
{
    public CommandRun(Document doc, params long[] picked) => Host = CommandHarness.Host(doc, picked);

    public UIApplication Host { get; }
    /// <summary>The path the save dialog is given.</summary>
    public string ReportPath { get; } = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
    public Result Result;
    public string Message = "";
    public ElementSet Elements = new ElementSet();
    /// <summary>The messages shown: the stand-in's TaskDialog writes each to the console.</summary>
    public string Messages;
    /// <summary>The report saved at ReportPath (then deleted), or null when none was.</summary>
    public string Report;

    public CommandRun Execute(IExternalCommand command, params Func<Form, IButtonControl>[] steps)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { Result = CommandHarness.Drive(() => command.Execute(new ExternalCommandData(Host), ref Message, Elements), ReportPath, steps); }
        finally { Console.SetOut(console); }
        Messages = output.ToString();
        if (File.Exists(ReportPath))
        {
            Report = File.ReadAllText(ReportPath);
            File.Delete(ReportPath);
        }
        return this;
    }
}
