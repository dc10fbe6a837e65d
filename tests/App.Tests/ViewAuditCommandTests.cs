/*
 * Checks the view audit. Model builds a template, two plans, a dependent plan, a schedule and two
 * sheets, with viewports and a schedule instance. The first two tests drive ViewAuditCommand's
 * dialog through checkbox text prefixes and the sheet list. The last two call
 * ViewSheetHelper.Audit and Select directly. Audit yields one row per view with its type, sheets,
 * dependents, template and owned element count, and Select narrows those rows by ExportOptions.
 */
using System.Windows.Forms;
using AlriLin.Revit.Views;
using App.Speech;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Form = System.Windows.Forms.Form;
using View = Autodesk.Revit.DB.View;
using static App.Tests.CommandHarness;

namespace App.Tests;

// View dependencies (view-dependencies) through its Execute on a stand-in document, its dialog driven
// by CommandHarness; then the audit and the choices' rules it rests on.
public class ViewAuditCommandTests
{
    /// <summary>
    /// Joins sheet number and name in every sheet label, as in "A-101", then Sep, then "Ground".
    /// </summary>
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
        // PrimaryViewId makes this view a dependent of Plan 1.
        doc.Add(new View { Name = "Plan 1 - Part", ViewType = ViewType.FloorPlan, PrimaryViewId = plan1.Id });
        View plan2 = (View)doc.Add(new View { Name = "Plan 2", ViewType = ViewType.FloorPlan, ViewTemplateId = template.Id });
        View schedule = (View)doc.Add(new ViewSchedule { Name = "Doors", ViewType = ViewType.Schedule });
        Element a = doc.Add(new ViewSheet { Name = "Ground", SheetNumber = "A-101", ViewType = ViewType.DrawingSheet });
        Element b = doc.Add(new ViewSheet { Name = "Upper", SheetNumber = "A-102", ViewType = ViewType.DrawingSheet });
        doc.Add(new Viewport { ViewId = plan1.Id, SheetId = a.Id });
        doc.Add(new Viewport { ViewId = plan2.Id, SheetId = b.Id });
        // The schedule reaches sheet A-101 through a ScheduleSheetInstance owned by the sheet, not
        // through a Viewport.
        doc.Add(new ScheduleSheetInstance { ScheduleId = schedule.Id, OwnerViewId = a.Id });
        // Owned by Plan 1, this dimension gives that row an owned element count of 1.
        doc.Add(new Dimension { Name = "Dimension", OwnerViewId = plan1.Id });
        return doc;
    }

    private static CommandRun Run(Document doc, params Func<Form, IButtonControl>[] steps) => new CommandRun(doc).Execute(new ViewAuditCommand(), steps);

    /// <summary>
    /// First throws if no checkbox text starts with the prefix.
    /// </summary>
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
            // Chained assignment turns all four options on.
            Box(f, "Sheets each").Checked = Box(f, "Dependent views").Checked = Box(f, "Summary").Checked = Box(f, "Templates").Checked = true;
            // With "Leave out" cleared, the dependent view on no sheet still appears in the
            // output.
            Box(f, "Leave out").Checked = false;
            return f.AcceptButton;
        });

        Assert.Equal(Result.Succeeded, run.Result);
        // The audit only reads the model.
        Assert.Empty(doc.Changes);
        string plan = StringTable.FloorPlanLabel();
        // There is one message line per view giving sheets and dependents. The list ends with the
        // report line.
        Assert.Contains($"{plan}: Plan 1 - sheets: A-101{Sep}Ground - dependent views: Plan 1 - Part\n"
            + $"{plan}: Plan 1 - Part - sheets: none - dependent views: none\n"
            + $"{plan}: Plan 2 - sheets: A-102{Sep}Upper - dependent views: none\nReport: ", run.Messages);
        // The template's row names Plan 2, the view that uses it.
        Assert.Contains("<td class=\"td-name\">Plan Template</td><td>Plan 2</td>", run.Report);
        // The dependent's row has empty sheet cells, 0 owned elements and a "No sheet" warning.
        Assert.Contains($"<td class=\"td-name\">Plan 1 - Part</td><td class=\"td-extra\">{plan}</td><td></td><td></td><td class=\"td-extra\"></td>"
            + "<td class=\"td-num\">0</td><td><span class=\"o o-warn\">No sheet</span>", run.Report);
    }

    [Fact]
    public void Dialog_RefusesNoSheetCheckedAndNothingToProduce_ThenCancels()
    {
        Document doc = Model();
        var shown = new List<string>();
        // Returns whichever of the two refusal texts a label shows, or null.
        string Message(Form f) => All(f).OfType<Label>().Select(l => l.Text)
            .FirstOrDefault(t => t == StringTable.GetEmptySelectionText() || t == StringTable.GetNoActionText());

        // "Sheets each" with every sheet unticked is refused with the empty-selection text. Every
        // sheet ticked with Table off is refused with the no-action text. Cancel follows.
        var run = Run(doc,
            f => { Box(f, "Sheets each").Checked = true; CheckAll(f, false); return null; },
            f => f.AcceptButton,
            f => { shown.Add(Message(f)); CheckAll(f, true); Box(f, "Table").Checked = false; return null; },
            f => f.AcceptButton,
            f => { shown.Add(Message(f)); return f.CancelButton; });

        Assert.Equal(new[] { StringTable.GetEmptySelectionText(), StringTable.GetNoActionText() }, shown);
        Assert.Equal(Result.Cancelled, run.Result);
        // No report is written on cancel.
        Assert.Null(run.Report);
    }

    [Fact]
    public void Audit_ListsViewsButNotTemplatesOrSheets_WithSheetsTemplateDependentsAndOwnedElements()
    {
        var rows = ViewSheetHelper.Audit(Model(), out int sheetCount);

        // Both sheets are counted, although neither appears among the rows.
        Assert.Equal(2, sheetCount);
        // The template and the sheets are not rows.
        Assert.Equal(new[] { "Doors", "Plan 1", "Plan 1 - Part", "Plan 2" }, rows.Select(r => r.View.exportName));
        Assert.Equal(new[] { "Schedule", StringTable.FloorPlanLabel() }, rows.Select(r => r.Type).Distinct());
        Assert.Equal(new[] { $"A-101{Sep}Ground" }, rows[0].Sheets);
        Assert.Equal(new[] { "Plan 1 - Part" }, rows[1].Dependents);
        // Only Plan 1 owns an element, the dimension.
        Assert.Equal(new[] { 0, 1, 0, 0 }, rows.Select(r => r.OwnedElements));
        // Only Plan 2 uses a template.
        Assert.Equal(new[] { "", "", "", "Plan Template" }, rows.Select(r => r.Template));
    }

    [Fact]
    public void Select_SheetsNarrowToTheNamedOnes_PlacedOnlyDropsViewsOnNone_SchedulesOnlyWithSheets()
    {
        var rows = ViewSheetHelper.Audit(Model(), out _);

        // Without IncludeSheets the schedule is left out despite IncludeSchedules, and every other
        // view stays, including the unplaced dependent.
        var noSheets = ViewSheetHelper.Select(rows, new ExportOptions { IncludeSchedules = true });
        // Only views on the named sheet A-102 remain.
        var named = ViewSheetHelper.Select(rows, new ExportOptions { IncludeSheets = true, SheetNames = [$"A-102{Sep}Upper"] });
        var all = ViewSheetHelper.Select(rows, new ExportOptions { IncludeSheets = true, IncludeSchedules = true, PlacedOnly = false });

        Assert.Equal(new[] { "Plan 1", "Plan 1 - Part", "Plan 2" }, noSheets.Select(r => r.View.exportName));
        Assert.Equal(new[] { "Plan 2" }, named.Select(r => r.View.exportName));
        Assert.Equal(new[] { "Doors", "Plan 1", "Plan 1 - Part", "Plan 2" }, all.Select(r => r.View.exportName));
        // The dependent keeps a row with 0 sheets when PlacedOnly is false.
        Assert.Equal(new[] { 1, 1, 0, 1 }, all.Select(r => r.Sheets.Count));
    }
}
