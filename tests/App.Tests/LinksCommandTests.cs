/*
 * Checks the links command and LinkScanner, which load and unload Revit links. Model holds a
 * loaded link type 60 with its instance 61, and an unloaded type 62 with no instance. The command
 * tests drive the dialog through CommandRun. The Apply tests call LinkScanner.Apply inside their
 * own transaction and read the LinkInfo rows it fills.
 */
using System.Windows.Forms;
using AlriLin.Revit.Links;
using App.Speech;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DuplicateScan;
using Embedded;
using static App.Tests.CommandHarness;

namespace App.Tests;

public class LinksCommandTests
{
    private static Document Model()
    {
        var doc = new Document("Host", "Host.rvt");
        doc.Add(new RevitLinkType { Id = new ElementId(60), Name = "Structure.rvt", ExternalFileReference = new ExternalFileReference("Structure.rvt", LinkedFileStatus.Loaded) });
        doc.Add(new RevitLinkInstance { Id = new ElementId(61), Name = "Structure.rvt : 1", TypeId = new ElementId(60), LinkDocument = new Document("Structure") });
        doc.Add(new RevitLinkType { Id = new ElementId(62), Name = "Site.rvt", ExternalFileReference = new ExternalFileReference("Site.rvt", LinkedFileStatus.Unloaded) });
        return doc;
    }

    private static Result Run(Document doc, params Func<Form, IButtonControl>[] steps) => new CommandRun(doc).Execute(new LinksCommand(), steps).Result;

    /// <summary>
    /// Single throws when no button, or more than one, carries the text.
    /// </summary>
    private static Button ButtonOf(Form form, string text) => All(form).OfType<Button>().Single(b => b.Text == text);

    [Fact]
    public void Execute_UnloadsTheLinksCheckedInTheDialog()
    {
        Document doc = Model();

        Result result = Run(doc, form => form.AcceptButton);

        Assert.Equal(Result.Succeeded, result);
        var type = (RevitLinkType)doc.GetElement(new ElementId(60));
        Assert.Equal(LinkedFileStatus.Unloaded, type.GetExternalFileReference().GetLinkedFileStatus());
        Assert.Null(((RevitLinkInstance)doc.GetElement(new ElementId(61))).GetLinkDocument());
        // Only type 60 was loaded, so one change is recorded and the instance's link document is
        // cleared. Type 62, already unloaded, is left alone.
        Assert.Equal(new[] { "Links: unloaded 60 'Structure.rvt'" }, doc.Changes);
    }

    [Fact]
    public void Dialog_WithNoLinkChecked_StaysOpenWithItsMessage()
    {
        Document doc = Model();
        string shown = null;

        Result result = Run(doc,
            form => { ButtonOf(form, "UncheckAll").PerformClick(); return form.AcceptButton; },
            form => { shown = All(form).OfType<Label>().Select(l => l.Text).FirstOrDefault(t => t == StringTable.GetString3963()); return null; });

        Assert.Equal(StringTable.GetString3963(), shown);
        Assert.Equal(Result.Cancelled, result);
        Assert.Empty(doc.Changes);
    }

    [Fact]
    public void Apply_LinksEachFileWithItsPlacementAndFlagsRootedPaths()
    {
        Document doc = Model();
        string folder = Path.Combine(Path.GetTempPath(), "w08-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string present = Path.Combine(folder, "Arch.rvt");
        // The file named after the link path token is the one that draws the rooted-path warning.
        string rooted = Path.Combine(folder, StringTable.GetLinkPathToken() + ".rvt");
        File.WriteAllText(present, "");
        File.WriteAllText(rooted, "");
        var rows = new List<LinkInfo>();
        var options = new LinkScanner.LinkOptions { Scope = StreamVerb.Load, HasFilter = true };

        int changed;
        using (var t = new Transaction(doc, "t"))
        {
            t.Start();
            // Missing.rvt is never created, so its row reads NotFound, yet the count still comes
            // to 3, one for each path.
            changed = LinkScanner.Apply(doc, options, new[] { present, Path.Combine(folder, "Missing.rvt"), rooted }, rows);
            t.Commit();
        }

        Assert.Equal(3, changed);
        Assert.Equal(new[] { "Loaded", "NotFound", "Loaded" }, rows.Select(r => r.Status));
        Assert.Equal(new[] { null, null, StringTable.GetRootedLinkWarning() }, rows.Select(r => r.Error));
        // ProjectBasePoint, the options' default, places the new instances at the site.
        Assert.All(new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).Where(i => i.Id.Value != 61),
            i => Assert.EndsWith(ImportPlacement.Site.ToString(), i.Name));
        // Afterwards the scanner lists 5 link infos for the document.
        Assert.Equal(5, LinkScanner.GetLinkInfos(doc).Count);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void Apply_UnloadsOnlyLoadedLinksAndPassesOverOtherIds()
    {
        Document doc = Model();
        var rows = new List<LinkInfo>();
        // The ids are given in the order 62, 61, 60: 62 is already unloaded, 61 is an instance,
        // and 60 is the only loaded type.
        var options = new LinkScanner.LinkOptions { Scope = StreamVerb.Unload, ElementIdList = new List<ElementId> { new ElementId(62), new ElementId(61), new ElementId(60) } };

        int changed;
        using (var t = new Transaction(doc, "t"))
        {
            t.Start();
            changed = LinkScanner.Apply(doc, options, new string[0], rows);
            t.Commit();
        }

        // Only 60 changes. The two types get rows in the order given, both reading Unloaded, and
        // the instance id adds no row.
        Assert.Equal(1, changed);
        Assert.Equal(new[] { "Site.rvt", "Structure.rvt" }, rows.Select(r => r.Name));
        Assert.All(rows, r => Assert.Equal("Unloaded", r.Status));
    }
}
