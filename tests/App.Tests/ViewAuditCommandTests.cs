using System.Windows.Forms;
using AlriLin.Revit.Views;
using App.Speech;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Control = System.Windows.Forms.Control;
using Form = System.Windows.Forms.Form;
using View = Autodesk.Revit.DB.View;

namespace App.Tests;

// View dependencies (view-dependencies) through its Execute on a stand-in document: a timer drives the
// dialog (each step sets its boxes and names the button to press, or none), types the report's path
// into the save dialog and closes the message, whose text the stand-in writes to the console; then the
// audit and the choices' rules it rests on.
public class ViewAuditCommandTests
{
    private static readonly string Sep = StringTable.GetSheetSeparator();

    /// <summary>
    /// Plan 1 (owning a dimension) and a schedule on sheet A-101, Plan 2 (with a template) on A-102,
    /// and a dependent view of Plan 1 on no sheet.
    /// </summary>
    private static Document Model()
    {
        var doc = new Document("Office");
        View template = (View)doc.Add(new View { Name = "Plan Template", ViewType = ViewType.FloorPlan, IsTemplate = true });
        View plan1 = (View)doc.Add(new View { Name = "Plan 1", ViewType = ViewType.FloorPlan });
        doc.Add(new View { Name = "Plan 1 - Part", ViewType = ViewType.FloorPlan, PrimaryViewId = plan1.Id });
        View plan2 = (View)doc.Add(new View { Name = "Plan 2", ViewType = ViewType.FloorPlan, ViewTemplateId = template.Id });
        View schedule = (View)doc.Add(new ViewSchedule { Name = "Doors", ViewType = ViewType.Schedule });
        Element a = doc.Add(new ViewSheet { Name = "Ground", SheetNumber = "A-101", ViewType = ViewType.DrawingSheet });
        Element b = doc.Add(new ViewSheet { Name = "Upper", SheetNumber = "A-102", ViewType = ViewType.DrawingSheet });
        doc.Add(new Viewport { ViewId = plan1.Id, SheetId = a.Id });
        doc.Add(new Viewport { ViewId = plan2.Id, SheetId = b.Id });
        doc.Add(new ScheduleSheetInstance { ScheduleId = schedule.Id, OwnerViewId = a.Id });
        doc.Add(new Dimension { Name = "Dimension", OwnerViewId = plan1.Id });
        return doc;
    }

    /// <summary>Runs the command; returns its result, the messages shown and the report (null when none was saved).</summary>
    private static (Result Result, string Messages, string Report) Run(Document doc, params Func<Form, IButtonControl>[] steps)
    {
        var uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application("test")) { ActiveUIDocument = new UIDocument(doc) };
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
        int step = 0, ticks = 0;
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            Form form = Application.OpenForms.Count > 0 ? Application.OpenForms[Application.OpenForms.Count - 1] : null;
            if (form == null) return;
            var controls = All(form).ToList();
            bool dialog = form.Text == DependencyViewDialog.ViewDependenciesCaption && controls.OfType<CheckedListBox>().Any();
            if (ticks++ > 200) form.Close();
            else if (dialog && step < steps.Length) steps[step++](form)?.PerformClick();
            else if (controls.OfType<ComboBox>().Any(c => c.Text.EndsWith(".html")))
            {
                controls.OfType<ComboBox>().First(c => c.Text.EndsWith(".html")).Text = path;
                controls.OfType<Button>().First(b => b.Text.Contains("Save")).PerformClick();
            }
            else if (!dialog) form.Close();
        };
        timer.Start();
        string message = "";
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Result result;
        try { result = new ViewAuditCommand().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()); }
        finally { Console.SetOut(console); }
        string report = File.Exists(path) ? File.ReadAllText(path) : null;
        File.Delete(path);
        return (result, output.ToString(), report);
    }

    private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

    private static CheckBox Box(Form form, string startsWith) => All(form).OfType<CheckBox>().First(b => b.Text.StartsWith(startsWith));

    private static void CheckAll(Form form, bool on)
    {
        CheckedListBox list = All(form).OfType<CheckedListBox>().Single();
        for (int i = 0; i < list.Items.Count; i++) list.SetItemChecked(i, on);
    }

    [Fact]
    public void Execute_ListsEachViewWithItsSheetsAndDependentsAndSavesTheReport()
    {
        Document doc = Model();

        var run = Run(doc, f =>
        {
            Box(f, "Sheets each").Checked = Box(f, "Dependent views").Checked = Box(f, "Summary").Checked = Box(f, "Templates").Checked = true;
            Box(f, "Leave out").Checked = false;
            return f.AcceptButton;
        });

        Assert.Equal(Result.Succeeded, run.Result);
        Assert.Empty(doc.Changes);
        string plan = StringTable.FloorPlanLabel();
        Assert.Contains($"{plan}: Plan 1 - sheets: A-101{Sep}Ground - dependent views: Plan 1 - Part\n"
            + $"{plan}: Plan 1 - Part - sheets: none - dependent views: none\n"
            + $"{plan}: Plan 2 - sheets: A-102{Sep}Upper - dependent views: none\nReport: ", run.Messages);
        Assert.Contains("<td class=\"td-name\">Plan Template</td><td>Plan 2</td>", run.Report);
        Assert.Contains($"<td class=\"td-name\">Plan 1 - Part</td><td class=\"td-extra\">{plan}</td><td></td><td></td><td class=\"td-extra\"></td>"
            + "<td class=\"td-num\">0</td><td><span class=\"o o-warn\">No sheet</span>", run.Report);
    }

    [Fact]
    public void Dialog_RefusesNoSheetCheckedAndNothingToProduce_ThenCancels()
    {
        Document doc = Model();
        var shown = new List<string>();
        string Message(Form f) => All(f).OfType<Label>().Select(l => l.Text)
            .FirstOrDefault(t => t == StringTable.GetEmptySelectionText() || t == StringTable.GetNoActionText());

        var run = Run(doc,
            f => { Box(f, "Sheets each").Checked = true; CheckAll(f, false); return null; },
            f => f.AcceptButton,
            f => { shown.Add(Message(f)); CheckAll(f, true); Box(f, "Table").Checked = false; return null; },
            f => f.AcceptButton,
            f => { shown.Add(Message(f)); return f.CancelButton; });

        Assert.Equal(new[] { StringTable.GetEmptySelectionText(), StringTable.GetNoActionText() }, shown);
        Assert.Equal(Result.Cancelled, run.Result);
        Assert.Null(run.Report);
    }

    [Fact]
    public void Audit_ListsViewsButNotTemplatesOrSheets_WithSheetsTemplateDependentsAndOwnedElements()
    {
        var rows = ViewSheetHelper.Audit(Model(), out int sheetCount);

        Assert.Equal(2, sheetCount);
        Assert.Equal(new[] { "Doors", "Plan 1", "Plan 1 - Part", "Plan 2" }, rows.Select(r => r.View.exportName));
        Assert.Equal(new[] { "Schedule", StringTable.FloorPlanLabel() }, rows.Select(r => r.Type).Distinct());
        Assert.Equal(new[] { $"A-101{Sep}Ground" }, rows[0].Sheets);
        Assert.Equal(new[] { "Plan 1 - Part" }, rows[1].Dependents);
        Assert.Equal(new[] { 0, 1, 0, 0 }, rows.Select(r => r.OwnedElements));
        Assert.Equal(new[] { "", "", "", "Plan Template" }, rows.Select(r => r.Template));
    }

    [Fact]
    public void Select_SheetsNarrowToTheNamedOnes_AutoFitDropsViewsOnNone_SchedulesOnlyWithSheets()
    {
        var rows = ViewSheetHelper.Audit(Model(), out _);

        var noSheets = ViewSheetHelper.Select(rows, new ExportOptions { IncludeSchedules = true });
        var named = ViewSheetHelper.Select(rows, new ExportOptions { IncludeSheets = true, ExcludedNames = [$"A-102{Sep}Upper"] });
        var all = ViewSheetHelper.Select(rows, new ExportOptions { IncludeSheets = true, IncludeSchedules = true, AutoFit = false });

        Assert.Equal(new[] { "Plan 1", "Plan 1 - Part", "Plan 2" }, noSheets.Select(r => r.View.exportName));
        Assert.Equal(new[] { "Plan 2" }, named.Select(r => r.View.exportName));
        Assert.Equal(new[] { "Doors", "Plan 1", "Plan 1 - Part", "Plan 2" }, all.Select(r => r.View.exportName));
        Assert.Equal(new[] { 1, 1, 0, 1 }, all.Select(r => r.Sheets.Count));
    }
}
