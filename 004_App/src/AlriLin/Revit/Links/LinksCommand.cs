/*
 * Runs the links command. It turns the model's link types into rows for the links dialog and
 * copies the returned settings into LinkScanner.LinkOptions. LinkScanner.Apply then loads files or
 * unloads links inside one manual transaction. After the commit the links are read again, so the
 * report's first table holds the rows Apply filled and its second table shows the model as it now
 * stands. The HTML report embeds a resource logo as Base64 and is written only when a save path is
 * chosen; the count message is shown either way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using App.Speech;
using App.Strings;
using DuplicateScan;
using Embedded;

namespace AlriLin.Revit.Links
{
    [Transaction(TransactionMode.Manual)]
    public partial class LinksCommand : IExternalCommand
    {
        public const string ToolId = "links";

        /// <summary>
        /// Lists the model's links in the links dialog, then links the chosen files or unloads the
        /// chosen links in one transaction, saves the report to the file chosen in the save dialog
        /// (none when it is cancelled) and tells how many links were loaded or unloaded.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            // Each link becomes a row of name, status and one detail column. The detail shows the
            // error when reading the link failed and the path otherwise, and falls back to
            // string.Empty so the row never holds null.
            var entries = LinkScanner.GetLinkInfos(doc)
                .Select(l => new FileEntry(l.Name, l.Status ?? string.Empty, l.Error ?? l.Path ?? string.Empty, l.ElementId)).ToList();
            // The external link paths are passed in alongside the rows.
            LinkSettings settings = FileListing.Show(null, entries, LinkScanner.GetExternalLinkPaths(doc));
            // A null result means the dialog gave no choice, so the command ends as Cancelled
            // before any transaction is opened.
            if (settings == null) return Result.Cancelled;

            // HasFilter is worked out here from the filter text rather than read from the
            // settings, so a blank filter turns off the rooted-path warning in Apply. The long ids
            // become ElementIds, which the unload branch walks.
            var options = new LinkScanner.LinkOptions
            {
                Scope = settings.Scope,
                Positioning = settings.Positioning,
                Placement = settings.Placement,
                IsEnabled = settings.IsEnabled,
                Filter = settings.Filter,
                HasFilter = !TextUtil.IsBlank(settings.Filter),
                ElementIdList = settings.Ids.Select(id => new ElementId(id)).ToList()
            };
            var rows = new List<LinkInfo>();
            int changed;
            // If an exception escapes Apply, Commit is never reached, and disposing the started
            // transaction rolls back what Apply had done.
            using (var transaction = new Transaction(doc, FileListing.LinksLabel))
            {
                transaction.Start();
                changed = LinkScanner.Apply(doc, options, settings.Names, rows);
                transaction.Commit();
            }

            string verb = Verb(options.Scope);
            // Read after the commit so the report's link count and second table include links just
            // added and show the new status of unloaded ones.
            List<LinkInfo> links = LinkScanner.GetLinkInfos(doc);
            // The default file name is the document title with every match of Safe's pattern
            // replaced.
            string path = SavePath(null, Safe(doc.Title) + ".html", "HTML|*.html");
            if (path != null)
            {
                // For a load, the section title is the loaded verb, then " - ", then the text for
                // the chosen positioning; an unload uses the verb alone.
                string title = options.Scope == StreamVerb.Load ? string.Concat(verb, " - ", LinkStatusText.Describe(options.Positioning)) : verb;
                // The summary pairs the current link count with the changed count. In the second
                // table, the Attachment column shows Error instead when reading that link failed.
                File.WriteAllText(path, Reporting.HtmlReportWriter.Render(FileListing.LinksLabel, doc.Title, LogoBase64(),
                    new[] { (links.Count, FileListing.LinksLabel), (changed, verb) },
                    new[]
                    {
                        (title, new[] { nameof(LinkInfo.Name), nameof(LinkInfo.Status), nameof(LinkInfo.Path), nameof(LinkInfo.Error) },
                            rows.Select(r => new[] { r.Name, r.Status, r.Path, r.Error })),
                        (FileListing.LinksLabel, new[] { nameof(LinkInfo.Name), nameof(LinkInfo.Status), nameof(LinkInfo.Path), nameof(LinkInfo.Attachment) },
                            links.Select(l => new[] { l.Name, l.Status, l.Path, l.Error ?? l.Attachment }))
                    }));
            }
            // Shown whether or not a report was saved; for example, three changed links give "3"
            // followed by the verb.
            TaskDialog.Show(FileListing.LinksLabel, string.Concat(changed, " ", verb));
            return Result.Succeeded;
        }

        /// <summary>
        /// Every scope other than Load counts as unloading, which matches the branch
        /// LinkScanner.Apply takes.
        /// </summary>
        private static string Verb(StreamVerb v) { return v != StreamVerb.Load ? StringTable.GetUnloadedVerb() : StringTable.GetLoadedVerb(); }

        /// <summary>
        /// Returns the embedded logo as Base64. A missing resource or any read error gives the
        /// fallback string instead, so the report is still rendered.
        /// </summary>
        private static string LogoBase64()
        {
            try { using (var s = typeof(LinksCommand).Assembly.GetManifestResourceStream(StringTable.GetString202())) { if (s == null) return StringTable.GetString113(); using (var ms = new MemoryStream()) { s.CopyTo(ms); return Convert.ToBase64String(ms.ToArray()); } } } catch { return StringTable.GetString113(); }
        }

        private static string Safe(string s)
        {
            return Regex.Replace(s, StringTable.GetString203(), StringTable.GetString204());
        }

        /// <summary>
        /// Opens a save dialog seeded with the name and filter. Returns the chosen path, or null
        /// unless the user confirms with OK.
        /// </summary>
        private static string SavePath(System.Windows.Forms.IWin32Window owner, string name, string filter)
        {
            var dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.FileName = name;
            dlg.Filter = filter;
            dlg.AddExtension = true;
            using (dlg)
            {
                // A failure to set the Documents folder is ignored, and the dialog opens in its
                // own default folder.
                try { dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); }
                catch { }
                return dlg.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK ? dlg.FileName : null;
            }
        }
    }
}
