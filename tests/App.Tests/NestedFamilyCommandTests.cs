/*
 * Runs the nested-families command through CommandHarness. Each step gets the open dialog and
 * returns the button to press or null, and CommandRun collects the result, messages, document
 * changes and saved report. Model nests instances by giving them a host's id as SuperComponentId.
 * The last two tests call FamilyCatalog.TallyNested and ListFamilies directly, with ExportSettings
 * built from category names.
 */
using System.Windows.Forms;
using AlriLin.Revit.Families;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DuplicateScan;
using Form = System.Windows.Forms.Form;
using static App.Tests.CommandHarness;

namespace App.Tests;

// Nested families (nested-families) through its Execute on a stand-in document, its dialog driven
// by CommandHarness; then the tally and family list rules it rests on.
public class NestedFamilyCommandTests
{
    /// <summary>
    /// Tags alone is an annotation category, which ListFamilies leaves out unless annotation
    /// families are asked for.
    /// </summary>
    private static readonly Category Furniture = new Category((BuiltInCategory)(-2000080), "Furniture");
    private static readonly Category Casework = new Category((BuiltInCategory)(-2001000), "Casework");
    private static readonly Category Tags = new Category((BuiltInCategory)(-2000150), "Generic Annotations", CategoryType.Annotation);

    /// <summary>A family with one type; returns the type.</summary>
    private static FamilySymbol Family(Document doc, string name, Category category, bool inPlace = false)
    {
        // Each family gets one type, named after it with " 1" added and sharing its category.
        Element family = doc.Add(new Family { Name = name, Category = category, FamilyCategory = category, IsInPlace = inPlace });
        return (FamilySymbol)doc.Add(new FamilySymbol { Name = name + " 1", Category = category, FamilyId = family.Id });
    }

    /// <summary>
    /// Without a host the instance is top-level, with InvalidElementId as SuperComponentId; with a
    /// host it is nested in that host.
    /// </summary>
    private static FamilyInstance Place(Document doc, FamilySymbol symbol, Element host = null) =>
        (FamilyInstance)doc.Add(new FamilyInstance { Category = symbol.Category, TypeId = symbol.Id, SuperComponentId = host?.Id ?? ElementId.InvalidElementId });

    /// <summary>Two desks holding a drawer each, and a cabinet (casework) holding a drawer and a door.</summary>
    private static Document Model()
    {
        var doc = new Document("Office");
        FamilySymbol desk = Family(doc, "Desk", Furniture), drawer = Family(doc, "Drawer", Furniture);
        FamilySymbol cabinet = Family(doc, "Cabinet", Casework), door = Family(doc, "Cabinet Door", Casework);
        FamilyInstance desk1 = Place(doc, desk), desk2 = Place(doc, desk), cabinet1 = Place(doc, cabinet);
        // Drawer ends up nested three times, twice in a desk and once in the cabinet, and Cabinet
        // Door once, giving 4 nested instances of 2 families.
        Place(doc, drawer, desk1);
        Place(doc, drawer, desk2);
        Place(doc, drawer, cabinet1);
        Place(doc, door, cabinet1);
        return doc;
    }

    private static CommandRun Run(Document doc, params Func<Form, IButtonControl>[] steps) => new CommandRun(doc).Execute(new NestedFamilyCommand(), steps);

    private static CheckBox Box(Form form, string startsWith) => All(form).OfType<CheckBox>().First(b => b.Text.StartsWith(startsWith));

    private static void Tick(Form form, params string[] names)
    {
        CheckedListBox list = All(form).OfType<CheckedListBox>().Single();
        // Exactly the named items end up ticked and every other one is cleared, so passing no
        // names clears the whole list.
        for (int i = 0; i < list.Items.Count; i++) list.SetItemChecked(i, names.Contains(list.Items[i].ToString()));
    }

    private static ExportSettings Settings(params string[] categories)
    {
        var settings = new ExportSettings();
        settings.SetCategoryNames(categories.ToList());
        return settings;
    }

    [Fact]
    public void Execute_TalliesTheNestedFamiliesWithTheirHostsAndSavesTheReport()
    {
        Document doc = Model();

        // Accepting the dialog with its opening choices tallies both casework and furniture.
        var run = Run(doc, f => f.AcceptButton);

        Assert.Equal(Result.Succeeded, run.Result);
        // The command only reads the model.
        Assert.Empty(doc.Changes);
        // Hosts are listed by family name once each, so the two desks show as one Desk; the source
        // is the document title.
        Assert.Contains("4 nested instance(s) of 2 nested family(ies):\nCabinet Door (Casework, Office): 1 in Cabinet\n"
            + "Drawer (Furniture, Office): 3 in Desk, Cabinet\nReport: ", run.Messages);
        Assert.Contains("<td class=\"td-name\">Drawer</td><td class=\"td-extra\">Furniture</td><td class=\"td-extra\">Office</td><td class=\"td-num\">3</td>", run.Report);
        Assert.Contains("<td class=\"td-name\">Cabinet</td><td class=\"td-extra\">Office</td><td>Cabinet Door", run.Report);
    }

    [Fact]
    public void Execute_WithNoNestedInstanceInTheTickedCategory_SaysSoAndSavesNothing()
    {
        Document doc = Model();
        // Chair has no type or instance, so ticking only its Seating category leaves nothing
        // nested to tally.
        doc.Add(new Family { Name = "Chair", FamilyCategory = new Category((BuiltInCategory)(-2000100), "Seating") });

        var run = Run(doc, f => { Tick(f, "Seating"); return f.AcceptButton; });

        Assert.Equal(Result.Succeeded, run.Result);
        Assert.Contains("No nested family instances were found.", run.Messages);
        Assert.Null(run.Report);
    }

    [Fact]
    public void Dialog_RefusesNoCategoryAndNothingToReport_HostsGoWithTheTally_ThenCancels()
    {
        var shown = new List<string>();
        // This starts true, so the assertion below shows the host box was actually cleared.
        bool hostsAfterTallyOff = true;
        string Status(Form f) => All(f).OfType<Label>().Select(l => l.Text)
            .FirstOrDefault(t => t == StringTable.GetNoItemsSelectedMessage() || t == StringTable.GetNoOptionSelectedMessage());

        // Clearing every category and accepting is refused; ticking two categories but turning off
        // the tally is refused too; the last step reads the host box and cancels.
        var run = Run(Model(),
            f => { Tick(f); return null; },
            f => f.AcceptButton,
            f => { shown.Add(Status(f)); Tick(f, "Casework", "Furniture"); Box(f, "Nested families").Checked = false; return null; },
            f => f.AcceptButton,
            f => { shown.Add(Status(f)); hostsAfterTallyOff = Box(f, "List the host").Checked; return f.CancelButton; });

        Assert.Equal(new[] { StringTable.GetNoItemsSelectedMessage(), StringTable.GetNoOptionSelectedMessage() }, shown);
        // Turning off the nested-families tally also clears the box for listing hosts.
        Assert.False(hostsAfterTallyOff);
        Assert.Equal(Result.Cancelled, run.Result);
        Assert.Null(run.Report);
    }

    [Fact]
    public void TallyNested_KeepsToTheTickedCategories_MergesHostsIgnoringCase_CountsLinksApartWhenAsked()
    {
        Document doc = Model();
        FamilySymbol drawer = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().First(s => s.FamilyName == "Drawer");
        // A second drawer goes into a new host family spelled DESK, and a linked document adds one
        // drawer of its own.
        Place(doc, drawer, Place(doc, Family(doc, "DESK", Furniture)));
        var link = new Document("Structure");
        Place(link, Family(link, "Drawer", Furniture), Place(link, Family(link, "Desk", Furniture)));
        doc.Add(new RevitLinkInstance { LinkDocument = link });
        ExportSettings withLinks = Settings("Furniture");
        withLinks.SetIncludeLinks(true);

        var furniture = FamilyCatalog.TallyNested(doc, Settings("Furniture"));
        var linked = FamilyCatalog.TallyNested(doc, withLinks);

        // Drawer counts 4, from both desks, the cabinet and the DESK host; the cabinet stays a
        // host though it is casework, since the category test is on the nested family, while
        // Cabinet Door drops out.
        var tally = Assert.Single(furniture);
        Assert.Equal(("Office", "Drawer", "Furniture", 4), (tally.Source, tally.Family, tally.Category, tally.Tally.GetCount()));
        // DESK merges into Desk, keeping the first spelling.
        Assert.Equal(new[] { "Desk", "Cabinet" }, tally.Tally.GetHostNames());
        // Linked drawers form a separate row under the link's title, and only when links are
        // included.
        Assert.Equal(new[] { "Office Drawer 4", "Structure Drawer 1" }, linked.Select(t => $"{t.Source} {t.Family} {t.Tally.GetCount()}"));
    }

    [Fact]
    public void ListFamilies_CountsInstancesOfUsedLoadableFamilies_AnnotationOnlyWhenAsked_InPlaceNever()
    {
        Document doc = Model();
        Place(doc, Family(doc, "Room Tag", Tags));
        Place(doc, Family(doc, "Built-in Bench", Furniture, inPlace: true));
        Family(doc, "Unused", Furniture);
        ExportSettings annotations = Settings();
        annotations.SetIncludeAnnotationFamilies(true);

        // Settings with no category names lists every category.
        var loadable = FamilyCatalog.ListFamilies(doc, Settings());
        var all = FamilyCatalog.ListFamilies(doc, annotations);
        var furniture = FamilyCatalog.ListFamilies(doc, Settings("Furniture"));

        // Counts include nested instances, so Drawer shows 3; the tag, the in-place bench and the
        // unplaced Unused family are left out, and names come sorted rather than in the order they
        // were added.
        Assert.Equal(new[] { "Cabinet 1", "Cabinet Door 1", "Desk 2", "Drawer 3" }, loadable.Select(f => $"{f.Family} {f.Instances}"));
        // Asking for annotation families adds Room Tag; the in-place bench still stays out.
        Assert.Equal(new[] { "Cabinet", "Cabinet Door", "Desk", "Drawer", "Room Tag" }, all.Select(f => f.Family));
        Assert.Equal(new[] { "Desk", "Drawer" }, furniture.Select(f => f.Family));
    }
}
