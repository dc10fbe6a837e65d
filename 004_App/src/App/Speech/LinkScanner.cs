/*
 * Reads, loads and unloads Revit links. GetLinkInfos and GetExternalLinkPaths each scan every
 * RevitLinkType in the document. The first builds sorted LinkInfo rows that record a failure per
 * link instead of throwing; the second builds a case-insensitive set of normalized paths. Apply
 * acts on a LinkOptions: it maps the positioning to an ImportPlacement for new instances and marks
 * loaded files whose path contains the link path token. Apply changes the model, so it needs a
 * transaction the caller has started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using App.Strings;
using Embedded;

namespace App.Speech
{
    internal static partial class LinkScanner
    {
        /// <summary>
        /// True only when a filter is set, positioning is ProjectBasePoint and the path contains
        /// the token, ignoring case. Without a filter, no warning is raised even for such a path.
        /// </summary>
        private static bool LooksRooted(LinkOptions options, string path)
        {
            return options.HasFilter && options.Positioning == LinkPositioning.ProjectBasePoint && path.Contains(StringTable.GetLinkPathToken(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks positioning and the token on its own and returns the fallback string when either
        /// check fails. The warning text is returned only when both hold.
        /// </summary>
        private static string RootedLinkWarning(LinkPositioning positioning, string path)
        {
            if (positioning != LinkPositioning.ProjectBasePoint) return StringTable.GetString113();
            if (!path.Contains(StringTable.GetLinkPathToken(), StringComparison.OrdinalIgnoreCase)) return StringTable.GetString113();
            return StringTable.GetRootedLinkWarning();
        }

        /// <summary>
        /// ProjectBasePoint, and any other value without its own case, falls to Site.
        /// </summary>
        private static ImportPlacement PlacementOf(LinkPositioning positioning)
        {
            switch (positioning)
            {
                case LinkPositioning.CenterToCenter: return ImportPlacement.Centered;
                case LinkPositioning.SharedCoordinates: return ImportPlacement.Shared;
                case LinkPositioning.InternalOrigin: return ImportPlacement.Origin;
                default: return ImportPlacement.Site;
            }
        }

        /// <summary>
        /// Collects the paths of link types that point to an external file. A type that is not an
        /// external reference, has a zero-length user-visible path, or throws while being read is
        /// skipped, so the set can hold fewer entries than there are link types. Normalizing before
        /// adding, together with the case-insensitive comparer, collapses two spellings of one file
        /// into a single entry.
        /// </summary>
        public static HashSet<string> GetExternalLinkPaths(Document doc)
		{
		    var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		    foreach (RevitLinkType type in new FilteredElementCollector(doc).OfClass(typeof(RevitLinkType)).Cast<RevitLinkType>())
		    {
		        try
		        {
		            if (!type.IsExternalFileReference()) continue;
		            string path = ModelPathUtils.ConvertModelPathToUserVisiblePath(type.GetExternalFileReference().GetPath());
		            if (path.Length > 0) paths.Add(Normalize(path));
		        }
		        catch { }
		    }
		    return paths;
		}

        /// <summary>Danh sách link trực tiếp của project.</summary>
        public static List<LinkInfo> GetLinkInfos(Document doc)
        {
            var list = new List<LinkInfo>();
            foreach (RevitLinkType type in new FilteredElementCollector(doc).OfClass(typeof(RevitLinkType)).Cast<RevitLinkType>())
            {
                // Name and id are set before the try, so a link whose reference cannot be read
                // still gets a row, with the exception message in Error and its other fields left
                // unset.
                var info = new LinkInfo
                {
                    Name = type.Name,
                    ElementId = type.Id.Value
                };
                try
                {
                    // A type that is not an external file reference gets the unresolved status and
                    // no path.
                    if (type.IsExternalFileReference())
                    {
                        ExternalFileReference efr = type.GetExternalFileReference();
                        info.Path = ModelPathUtils.ConvertModelPathToUserVisiblePath(efr.GetPath());
                        info.Status = Friendly(efr.GetLinkedFileStatus());
                    }
                    else
                    {
                        info.Status = StringTable.GetUnresolvedStatus();
                    }
                    info.Attachment = type.AttachmentType == AttachmentType.Overlay
                        ? StringTable.GetOverlayLabel()
                        : StringTable.GetAttachmentLabel();
                }
                catch (Exception ex)
                {
                    info.Error = ex.Message;
                }
                list.Add(info);
            }
            // Sorted by name with case ignored, so the dialog rows and the report table share one
            // order, whatever order the collector returned.
            return list.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// The enum member's name is the shown text, for example Loaded or Unloaded.
        /// </summary>
        private static string Friendly(LinkedFileStatus status) => status.ToString();

        /// <summary>
        /// Carries out the dialog's choice inside the caller's transaction and returns how many
        /// links it changed. With Scope Load each file becomes a new link (a link type and one
        /// instance placed by PlacementOf(Positioning)); any other scope unloads each chosen link type
        /// that is loaded. Every file or link gets one row with its state afterwards; Error holds
        /// why it failed, or the rooted-path warning.
        /// </summary>
        public static int Apply(Document doc, LinkOptions options, IEnumerable<string> files, List<LinkInfo> rows)
        {
            int changed = 0;
            if (options.Scope == StreamVerb.Load)
            {
                // Load mode uses only the file list and ignores the element ids. Each file is
                // tried on its own, so one failure marks only its own row.
                foreach (string file in files)
                {
                    var info = new LinkInfo { Name = System.IO.Path.GetFileName(file), Path = file };
                    try
                    {
                        // The link type is created first and its id then places one instance. If
                        // either call throws, changed is not incremented and the row keeps its
                        // name, path and the message.
                        LinkLoadResult result = RevitLinkType.Create(doc, ModelPathUtils.ConvertUserVisiblePathToModelPath(file), new RevitLinkOptions(false));
                        RevitLinkInstance.Create(doc, result.ElementId, PlacementOf(options.Positioning));
                        info.ElementId = result.ElementId.Value;
                        // Status is read back from the new type, for example Loaded when the file
                        // opened.
                        info.Status = Friendly(((RevitLinkType)doc.GetElement(result.ElementId)).GetExternalFileReference().GetLinkedFileStatus());
                        // The warning goes into Error while the link still counts as changed, so a
                        // row can show a loaded status and text in Error together.
                        if (LooksRooted(options, file)) info.Error = RootedLinkWarning(options.Positioning, file);
                        changed++;
                    }
                    catch (Exception ex)
                    {
                        info.Error = ex.Message;
                    }
                    rows.Add(info);
                }
                return changed;
            }

            // Unload mode walks only the chosen ids and ignores the file list.
            foreach (ElementId id in options.ElementIdList)
            {
                // An id that is no longer a link type is passed over.
                if (!(doc.GetElement(id) is RevitLinkType type)) continue;
                // Status starts as unresolved and stays that way for a type that is not an
                // external file reference; such a type gets no path and is not counted.
                var info = new LinkInfo { Name = type.Name, ElementId = id.Value, Status = StringTable.GetUnresolvedStatus() };
                try
                {
                    if (type.IsExternalFileReference())
                    {
                        info.Path = ModelPathUtils.ConvertModelPathToUserVisiblePath(type.GetExternalFileReference().GetPath());
                        // Only a loaded link is unloaded; any other keeps its state.
                        if (type.GetExternalFileReference().GetLinkedFileStatus() == LinkedFileStatus.Loaded)
                        {
                            type.Unload(null);
                            changed++;
                        }
                        // Read again after the unload, so the row shows the new state, or the
                        // unchanged state of a link that was not loaded.
                        info.Status = Friendly(type.GetExternalFileReference().GetLinkedFileStatus());
                    }
                }
                catch (Exception ex)
                {
                    info.Error = ex.Message;
                }
                rows.Add(info);
            }
            return changed;
        }

        private static string DocName(Document doc)
        {
            // Gives the fallback string when PathName is null or reading it throws.
            try { return doc.PathName ?? StringTable.GetString113(); } catch { return StringTable.GetString113(); }
        }

        private static bool SamePath(string a, string b)
        {
            return Reporting2.PathUtil.SamePath(a, b);
        }

        /// <summary>
        /// GetExternalLinkPaths stores paths through this, so set entries compare after PathUtil's
        /// normalization.
        /// </summary>
        private static string Normalize(string p)
        {
            return Reporting2.PathUtil.NormalizePath(p);
        }

        /// <summary>
        /// Carries the dialog's choices into Apply. Scope picks the branch, Positioning picks the
        /// placement, HasFilter gates the rooted warning, and ElementIdList names the links to
        /// unload.
        /// </summary>
        public sealed class LinkOptions
        {
            private bool isEnabled;

            private string filter;

            private bool hasFilter;

            private List<string> excludedNames;

            private List<ElementId> elementIds;

            public StreamVerb Scope
            {
                get;
                set;
            }

            public LinkPositioning Positioning
            {
                get;
                set;
            }

            public SiteMatchMode Placement
            {
                get;
                set;
            }

            public bool IsEnabled
            {
                get
                {
                    return this.isEnabled;
                }
                set
                {
                    this.isEnabled = value;
                }
            }

            public string Filter
            {
                get
                {
                    return this.filter;
                }
                set
                {
                    this.filter = value;
                }
            }

            public bool HasFilter
            {
                get
                {
                    return this.hasFilter;
                }
                set
                {
                    this.hasFilter = value;
                }
            }

            public List<string> ExcludedNameList
            {
                get
                {
                    return this.excludedNames;
                }
                set
                {
                    this.excludedNames = value;
                }
            }

            public List<ElementId> ElementIdList
            {
                get
                {
                    return this.elementIds;
                }
                set
                {
                    this.elementIds = value;
                }
            }

            /// <summary>
            /// Defaults to ProjectBasePoint and non-null lists, so Apply can iterate ElementIdList
            /// even when no ids were set.
            /// </summary>
            public LinkOptions()
            {
                this.Positioning = LinkPositioning.ProjectBasePoint;
                this.filter = StringTable.GetString113();
                this.excludedNames = new List<string>();
                this.elementIds = new List<ElementId>();
            }
        }
    }
}
