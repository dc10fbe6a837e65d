/*
 * Reassigns model elements from a source level to a target level, or rebuilds level assignments
 * across the model, inside one Revit transaction, then checks that nothing moved and fills a
 * report. LevelCopier is built from a document, CopyOptions, a report and a progress callback; its
 * constructor lists the levels and picks the candidate levels. CopyLevelElements drives the run:
 * it collects the source-level elements into buckets, caches display info for them, works out
 * which level parameters each element can have rewritten, applies the changes, regenerates, and
 * compares reference points with the ones stored beforehand. It then commits, rolls back or keeps
 * a preview. The helpers pass state to each other through dictionaries keyed by the element id's
 * 64-bit value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;
using Autodesk.Revit.DB;
using Embedded;

namespace DuplicateScan
{
    internal static partial class LevelCopyHelpers
    {
        private const int ElementBatchThreshold = 10;
        private static readonly (BuiltInParameter, BuiltInParameter[])[] SizeParameterMap;
        /// <summary>
        /// Tried in order by GetSizeValue; the first parameter that has a value and a non-empty
        /// display string supplies the element's size.
        /// </summary>
        private static readonly BuiltInParameter[] SizeParameters;
        /// <summary>
        /// Each entry becomes an equals-rule against the source level id in CollectLevelElements.
        /// This finds elements whose level is held in that parameter rather than in LevelId. An
        /// entry the filter factory rejects is skipped.
        /// </summary>
        private static readonly BuiltInParameter[] LevelParameters;
        /// <summary>
        /// Searched in order by FindReferenceLevelParameter. The first entry that exists on the
        /// element with ElementId storage is read as its level when LevelId does not resolve to a
        /// Level.
        /// </summary>
        private static readonly BuiltInParameter[] ReferenceLevelParameters;

        /// <summary>
        /// Sorts collected element ids into three sets. CollectLevelElements keeps HostedIds and
        /// CopyableIds apart, but an id can sit in both ExcludedIds and HostedIds. TotalCount adds
        /// the three set sizes, so such an id counts twice there, while AllIds yields it once.
        /// </summary>
        private sealed class ElementIdBuckets
        {
            public readonly HashSet<long> CopyableIds = new HashSet<long>();
            public readonly HashSet<long> HostedIds = new HashSet<long>();
            public readonly HashSet<long> ExcludedIds = new HashSet<long>();

            public IEnumerable<long> AllIds()
            {
                return CopyableIds.Concat(HostedIds).Concat(ExcludedIds).Distinct();
            }

            public int TotalCount()
            {
                return CopyableIds.Count + HostedIds.Count + ExcludedIds.Count;
            }
        }

        private sealed partial class ElementInfo
        {
            public string CategoryName = StringTable.GetString113();
            public string FamilyName = StringTable.GetString113();
            public string ElementName = StringTable.GetString113();
            public string Size = StringTable.GetString113();
            public string Description = StringTable.GetString113();
            public string Prefix = StringTable.GetString113();
            public string NameSuffix = StringTable.GetString113();
            public string SourceLevelName = StringTable.GetString113();
            public string TargetLevelName = StringTable.GetString113();
            public string Notes = StringTable.GetString113();
        }

        public sealed partial class CopyOptions
        {
            private Level sourceLevel;
            private Level targetLevel;
            /// <summary>
            /// On by default. LevelCopier then keeps only building-story levels as candidates, and
            /// falls back to every level when none qualify.
            /// </summary>
            private bool useLevelFilter = true;
            private bool copyHosted;

            public CopyMode GetCopyMode()
            {
                return copyMode;
            }

            public void SetCopyMode(CopyMode value)
            {
                copyMode = value;
            }

            public FailurePolicy GetFailurePolicy()
            {
                return failurePolicy;
            }

            public void SetFailurePolicy(FailurePolicy value)
            {
                failurePolicy = value;
            }

            public Level GetSourceLevel()
            {
                return sourceLevel;
            }

            public void SetSourceLevel(Level value)
            {
                sourceLevel = value;
            }

            public Level GetTargetLevel()
            {
                return targetLevel;
            }

            public void SetTargetLevel(Level value)
            {
                targetLevel = value;
            }

            public bool GetUseLevelFilter()
            {
                return useLevelFilter;
            }

            public void SetUseLevelFilter(bool value)
            {
                useLevelFilter = value;
            }

            public bool GetCopyHosted()
            {
                return copyHosted;
            }

            public void SetCopyHosted(bool value)
            {
                copyHosted = value;
            }
        }

        private sealed partial class LevelCopier
        {
            /// <summary>
            /// One loaded Revit link: a display name, the link document, and the link's total
            /// transform with its inverse. Both transforms stay Identity if none could be read.
            /// </summary>
            internal sealed class LinkedDocumentInfo
            {
                public string linkName = StringTable.GetString113();
                public Document linkDocument;
                public Transform inverseTransform = Transform.Identity;
                public Transform transform = Transform.Identity;
            }

            private readonly Document document;
            private readonly CopyOptions options;
            private readonly Action<string, double> progressCallback;
            private readonly Level sourceLevel;
            /// <summary>
            /// The source level's 64-bit id, or -1 when no source level is set. Parameters are
            /// compared against this value to find level references.
            /// </summary>
            private readonly long sourceLevelId;
            /// <summary>
            /// Every Level in the document, sorted by ascending elevation.
            /// </summary>
            private readonly List<Level> allLevels;
            private readonly List<Level> candidateLevels;
            /// <summary>
            /// Ids of candidateLevels, used by ResolveCandidateLevel as a quick membership test.
            /// </summary>
            private readonly HashSet<long> candidateLevelIds;
            /// <summary>
            /// Filled by RegisterElement for every element found during collection, mapping the
            /// long key back to its ElementId.
            /// </summary>
            private readonly Dictionary<long, ElementId> elementIds;
            /// <summary>
            /// Display info keyed by element id. CopyLevelElements fills it for every collected id
            /// before PrepareLevelReassignment indexes into it, and GetElementInfo adds missing
            /// entries on demand.
            /// </summary>
            private readonly Dictionary<long, ElementInfo> elementInfos;
            private readonly HashSet<long> processedIds;
            /// <summary>
            /// Holds, for each element accepted for reassignment, the ids of its editable
            /// parameters that pointed at the source level. Its keys decide which elements
            /// GetAffectedIds verifies and GetParameterNames can describe.
            /// </summary>
            private readonly Dictionary<long, List<long>> levelParameterIds;
            /// <summary>
            /// The level each accepted element should receive, keyed the same way as
            /// levelParameterIds.
            /// </summary>
            private readonly Dictionary<long, ElementId> targetLevelIds;
            private readonly Dictionary<long, List<(BuiltInParameter, double)>> originalOffsets;
            /// <summary>
            /// Pairs an element id with reason text. It is a list, so one id can carry more than
            /// one reason. GetAffectedIds includes these ids, so skipped elements are also checked
            /// for movement.
            /// </summary>
            private readonly List<(long, string)> skipped;
            private readonly Dictionary<long, string> failures;
            private readonly Dictionary<long, string> warnings;
            private readonly Dictionary<long, string> createdNames;
            /// <summary>
            /// Cleared together with createdNames when the run ends Failed, Cancelled or Error, so
            /// after a rollback the report lists nothing as created.
            /// </summary>
            private readonly List<long> createdIds;
            private ElementIdBuckets beforeBuckets;
            /// <summary>
            /// Set only after a successful apply in LevelToLevel mode, and reset to null when the
            /// commit does not succeed.
            /// </summary>
            private ElementIdBuckets afterBuckets;
            /// <summary>
            /// Built on first use by GetLinkedDocuments and reused afterwards.
            /// </summary>
            private List<LinkedDocumentInfo> linkedDocuments;

            /// <summary>
            /// Counts a level as a building story unless its story parameter exists and reads 0. A
            /// missing parameter or a read that throws also counts as a story, so the level filter
            /// drops only levels explicitly marked otherwise.
            /// </summary>
            private static bool IsBuildingStory(Level level)
            {
                try
                {
                    Parameter parameter = level.get_Parameter(BuiltInParameter.LEVEL_IS_BUILDING_STORY);
                    return parameter == null || parameter.AsInteger() != 0;
                }
                catch
                {
                    return true;
                }
            }

            /// <summary>
            /// Creates every per-run collection, stores the source level and its id, and lists the
            /// document's levels. Candidates are the building-story subset when the filter is on,
            /// otherwise all levels. If that subset comes out empty, all levels are used. The
            /// report is told the filter was ignored only when the filter was on and at least one
            /// level exists. The report's level count is the number of candidates.
            /// </summary>
            public LevelCopier(Document document, CopyOptions options, CopyReport report, Action<string, double> progress)
            {
                elementIds = new Dictionary<long, ElementId>();
                elementInfos = new Dictionary<long, ElementInfo>();
                levelMoves = new Dictionary<long, (long, Point3D)>();
                processedIds = new HashSet<long>();
                levelParameterIds = new Dictionary<long, List<long>>();
                targetLevelIds = new Dictionary<long, ElementId>();
                referencePoints = new Dictionary<long, List<Point3D>>();
                originalOffsets = new Dictionary<long, List<(BuiltInParameter, double)>>();
                skipped = new List<(long, string)>();
                failures = new Dictionary<long, string>();
                displacements = new Dictionary<long, Displacement>();
                warnings = new Dictionary<long, string>();
                createdNames = new Dictionary<long, string>();
                createdIds = new List<long>();
                this.document = document;
                this.options = options;
                this.report = report;
                progressCallback = progress;
                sourceLevel = options.GetSourceLevel();
                sourceLevelId = options.GetSourceLevel()?.Id.Value ?? -1L;
                allLevels = new FilteredElementCollector(document).OfClass(typeof(Level)).Cast<Level>().OrderBy(level => level.Elevation).ToList();
                List<Level> filtered;
                if (!options.GetUseLevelFilter())
                {
                    filtered = allLevels;
                }
                else
                {
                    filtered = allLevels.Where(IsBuildingStory).ToList();
                }
                List<Level> candidates = filtered;
                // Falls back so later level lookups always have candidates, provided the document
                // has any levels.
                if (candidates.Count == 0)
                {
                    candidates = allLevels;
                    report.SetLevelFilterIgnored(options.GetUseLevelFilter() && allLevels.Count > 0);
                }
                candidateLevels = candidates;
                candidateLevelIds = candidates.Select(level => level.Id.Value).ToHashSet();
                report.SetLevelCount(candidates.Count);
            }

            /// <summary>
            /// With no callback, progress messages are simply dropped.
            /// </summary>
            private void ReportProgress(string message, double fraction)
            {
                progressCallback?.Invoke(message, fraction);
            }

            /// <summary>
            /// Runs the whole operation in one transaction whose name depends on the mode. Any
            /// result other than Success rolls back. A Success becomes Failed when any affected
            /// element moved after regeneration, or when the commit does not reach Committed.
            /// PreviewOnly applies and verifies everything, then rolls back and reports Previewed.
            /// An exception rolls back an open transaction and records Error with its message.
            /// BuildReport runs in every case.
            /// </summary>
            public void CopyLevelElements()
            {
                string transactionName = options.GetCopyMode() == CopyMode.LevelToLevel ? (StringTable.GetCopyTransactionPrefix() + sourceLevel?.Name + StringTable.GetArrowSeparator() + options.GetTargetLevel()?.Name) : StringTable.GetReassignTransactionName();
                using (Transaction transaction = new Transaction(document, transactionName))
                {
                    transaction.Start();
                    try
                    {
                        CopyResult result;
                        if (options.GetCopyMode() == CopyMode.LevelToLevel)
                        {
                            ReportProgress(StringTable.GetCollectingPrefix() + sourceLevel.Name + StringTable.GetEllipsisSuffix(), 0.02);
                            beforeBuckets = CollectLevelElements();
                            // Info is captured before any change, so the report rows describe each
                            // element as it was, including hosted and excluded ones.
                            foreach (long id in beforeBuckets.AllIds())
                            {
                                elementInfos[id] = CreateElementInfo(FindElement(id));
                            }
                            report.SetElementsBefore(beforeBuckets.TotalCount());
                            // Hosted elements are never reassigned. Each gets a skip entry naming
                            // the source level.
                            foreach (long hostedId in beforeBuckets.HostedIds)
                            {
                                skipped.Add((hostedId, StringTable.GetHostedSkipPrefix() + sourceLevel.Name + StringTable.GetHostedSkipSuffix()));
                            }
                            ReportProgress(StringTable.GetAnalyzingMessage(), 0.4);
                            // Looks only at CopyableIds, so hosted and excluded elements are not
                            // considered for reassignment.
                            PrepareLevelReassignment();
                        }
                        else
                        {
                            ReportProgress(StringTable.GetPreparingMessage(), 0.02);
                            beforeBuckets = new ElementIdBuckets();
                            // The before-buckets stay empty in this mode, so no before count is
                            // reported.
                            PrepareAllLevelAssignments();
                        }
                        ReportProgress(StringTable.GetApplyingMessage(), 0.55);
                        result = ApplyChanges();
                        if (result == CopyResult.Success)
                        {
                            ReportProgress(StringTable.GetVerifyingMessage(), 0.8);
                            // Regeneration makes locations and bounding boxes reflect the new
                            // level values before they are compared with the stored reference
                            // points.
                            document.Regenerate();
                            // A single moved element fails the whole run. The transaction is then
                            // rolled back below.
                            if (FindDisplacements(GetAffectedIds()).Count > 0)
                            {
                                result = CopyResult.Failed;
                            }
                        }
                        if (result == CopyResult.Success)
                        {
                            if (options.GetCopyMode() == CopyMode.LevelToLevel)
                            {
                                ReportProgress(StringTable.GetRecountPrefix() + sourceLevel.Name + StringTable.GetEllipsisSuffix(), 0.86);
                                // Recounts what still references the source level after the
                                // changes. A drop from the before count reflects the reassigned
                                // elements.
                                afterBuckets = CollectLevelElements();
                                report.SetElementsAfter(afterBuckets.TotalCount());
                            }
                            // In preview the counts are taken from the modified state before the
                            // rollback discards it.
                            if (options.GetFailurePolicy() == FailurePolicy.PreviewOnly)
                            {
                                transaction.RollBack();
                                result = CopyResult.Previewed;
                            }
                            else if (transaction.Commit() != TransactionStatus.Committed)
                            {
                                result = CopyResult.Failed;
                                afterBuckets = null;
                                // -1 marks the after count as unknown.
                                report.SetElementsAfter(-1);
                            }
                        }
                        else
                        {
                            transaction.RollBack();
                        }
                        report.SetResult(result);
                    }
                    catch (Exception ex)
                    {
                        // Rolls back only when the transaction is still open, so one already
                        // committed or rolled back before the exception is left alone.
                        if (transaction.HasStarted() && !transaction.HasEnded())
                        {
                            transaction.RollBack();
                        }
                        report.SetResult(CopyResult.Error);
                        report.SetErrorMessage(ex.Message);
                    }
                    // Read back from the report because the normal path and the catch path both
                    // set the result there.
                    CopyResult finalResult = report.GetResult();
                    if (finalResult == CopyResult.Failed || finalResult == CopyResult.Cancelled || finalResult == CopyResult.Error)
                    {
                        createdIds.Clear();
                        createdNames.Clear();
                    }
                    ReportProgress(StringTable.GetFinishingMessage(), 0.95);
                    BuildReport();
                }
            }

            /// <summary>
            /// Decides the copyable bucket. Views, viewports and dimensions are rejected first,
            /// then anything view-specific. Groups are accepted whatever their category. Any other
            /// element needs a Model category with no parent, so elements whose category is a
            /// subcategory are rejected.
            /// </summary>
            private static bool IsCopyable(Element element)
            {
                if (element is View || element is Viewport || element is Dimension)
                {
                    return false;
                }
                if (element.ViewSpecific)
                {
                    return false;
                }
                if (element is Group)
                {
                    return true;
                }
                Category category = element.Category;
                if ((object)category == null || category.CategoryType != CategoryType.Model)
                {
                    return false;
                }
                return (object)category.Parent == null;
            }

            /// <summary>
            /// Gathers elements tied to the source level in three passes. The first uses
            /// ElementLevelFilter on LevelId, the second applies one parameter filter per
            /// LevelParameters entry, and the third scans every family instance and curve element
            /// for ones hosted on the level. The first two passes classify hits as copyable or
            /// excluded. The scan then moves its hits into HostedIds and out of CopyableIds, so it
            /// must run last. The sets absorb elements found by more than one pass.
            /// </summary>
            private ElementIdBuckets CollectLevelElements()
            {
                ElementIdBuckets buckets = new ElementIdBuckets();
                foreach (Element element in new FilteredElementCollector(document).WherePasses(new ElementLevelFilter(sourceLevel.Id)).WhereElementIsNotElementType())
                {
                    ClassifyElement(element);
                }
                foreach (BuiltInParameter levelParameter in LevelParameters)
                {
                    IList<Element> matches;
                    try
                    {
                        // Building or applying the rule can throw for a parameter that does not
                        // suit this filter; that parameter is then skipped.
                        FilterRule rule = ParameterFilterRuleFactory.CreateEqualsRule(new ElementId(levelParameter), sourceLevel.Id);
                        matches = new FilteredElementCollector(document).WherePasses(new ElementParameterFilter(rule)).WhereElementIsNotElementType().ToElements();
                    }
                    catch
                    {
                        continue;
                    }
                    foreach (Element element in matches)
                    {
                        ClassifyElement(element);
                    }
                }
                foreach (Type elementType in new Type[]
                {
                    typeof(FamilyInstance),
                    typeof(CurveElement)
                })
                {
                    // Not limited by level, so the hosting test below decides membership for each
                    // element.
                    foreach (Element element in new FilteredElementCollector(document).OfClass(elementType).WhereElementIsNotElementType())
                    {
                        if (!element.ViewSpecific)
                        {
                            Category category = element.Category;
                            if ((object)category != null && category.Id.Value == -2000045L)
                            {
                                continue;
                            }
                            if (IsHostedOnSourceLevel(element))
                            {
                                long id = RegisterElement(element);
                                buckets.HostedIds.Add(id);
                                buckets.CopyableIds.Remove(id);
                            }
                        }
                    }
                }
                return buckets;

                // Records the ElementId so FindElement-style lookups by long key can be answered
                // later.
                long RegisterElement(Element candidate)
                {
                    long id = candidate.Id.Value;
                    elementIds[id] = candidate.Id;
                    return id;
                }

                // Views and view-specific elements are ignored entirely; they are not even counted
                // as excluded.
                void ClassifyElement(Element candidate)
                {
                    if (candidate is View || candidate.ViewSpecific)
                    {
                        return;
                    }
                    long id = RegisterElement(candidate);
                    if (IsCopyable(candidate))
                    {
                        buckets.CopyableIds.Add(id);
                    }
                    else
                    {
                        buckets.ExcludedIds.Add(id);
                    }
                }
            }

            /// <summary>
            /// Two tests decide the result. The first is a family instance whose Host id equals the
            /// source level id; exceptions there are ignored. Otherwise the free-host parameter
            /// text is trimmed and must equal the level name, or end with one of two StringTable
            /// separators followed by the level name. The suffix check is ordinal and
            /// case-sensitive. A missing parameter or one without a value means the element is not
            /// hosted.
            /// </summary>
            private bool IsHostedOnSourceLevel(Element element)
            {
                if (element is FamilyInstance familyInstance)
                {
                    try
                    {
                        if ((object)familyInstance.Host != null && familyInstance.Host.Id.Value == sourceLevelId)
                        {
                            return true;
                        }
                    }
                    catch { }
                }
                Parameter hostParameter = GetParameter(element, BuiltInParameter.INSTANCE_FREE_HOST_PARAM);
                if ((object)hostParameter == null || !hostParameter.HasValue)
                {
                    return false;
                }
                string hostName = (hostParameter.AsString() ?? StringTable.GetString113()).Trim();
                return hostName == sourceLevel.Name || hostName.EndsWith(StringTable.GetString126() + sourceLevel.Name, StringComparison.Ordinal) || hostName.EndsWith(StringTable.GetHostSeparator() + sourceLevel.Name, StringComparison.Ordinal);
            }

            /// <summary>
            /// Visits copyable ids in ascending order, so plans and skip entries come out in a
            /// stable order. For each element, ElementId parameters whose value is the source level
            /// id are split into editable ones (by parameter id) and read-only ones (by name). A
            /// parameter whose read throws is ignored, and ids FindElement cannot resolve get no
            /// entry. Level names are set on the cached info before CanReassign, whose messages use
            /// the target name. CaptureOriginalGeometry runs last, before ApplyChanges changes
            /// anything.
            /// </summary>
            private void PrepareLevelReassignment()
            {
                // Needs a target level; a null one throws here, and the run ends as Error.
                ElementId targetLevelId = options.GetTargetLevel().Id;
                foreach (long id in beforeBuckets.CopyableIds.OrderBy(value => value))
                {
                    Element element = FindElement(id);
                    if ((object)element == null)
                    {
                        continue;
                    }
                    List<long> editableParameterIds = new List<long>();
                    List<string> readOnlyNames = new List<string>();
                    foreach (Parameter parameter in element.Parameters)
                    {
                        try
                        {
                            if (parameter.StorageType != StorageType.ElementId || parameter.AsElementId().Value != sourceLevelId)
                            {
                                continue;
                            }
                        }
                        catch { continue; }
                        if (parameter.IsReadOnly)
                        {
                            readOnlyNames.Add(parameter.Definition.Name);
                        }
                        else
                        {
                            editableParameterIds.Add(parameter.Id.Value);
                        }
                    }
                    elementInfos[id].SourceLevelName = sourceLevel.Name;
                    elementInfos[id].TargetLevelName = options.GetTargetLevel().Name;
                    if (CanReassign(id, element, editableParameterIds, readOnlyNames))
                    {
                        levelParameterIds[id] = editableParameterIds;
                        targetLevelIds[id] = targetLevelId;
                    }
                }
                CaptureOriginalGeometry();
            }

            /// <summary>
            /// Prefers the point location, then the curve's midpoint at normalized parameter 0.5,
            /// then the centre of the model bounding box (null view). Returns null when none of
            /// these is available.
            /// </summary>
            private static XYZ GetLocationPoint(Element element)
            {
                Location location = element.Location;
                if (location is LocationPoint locationPoint)
                {
                    return locationPoint.Point;
                }
                if (location is LocationCurve locationCurve && locationCurve.Curve != null)
                {
                    return locationCurve.Curve.Evaluate(0.5, true);
                }
                try
                {
                    BoundingBoxXYZ boundingBox = element.get_BoundingBox(null);
                    if (boundingBox != null)
                    {
                        return (boundingBox.Min + boundingBox.Max) / 2.0;
                    }
                }
                catch { }
                return null;
            }

            private static Parameter FindReferenceLevelParameter(Element element)
            {
                foreach (BuiltInParameter builtInParameter in ReferenceLevelParameters)
                {
                    Parameter parameter = GetParameter(element, builtInParameter);
                    if ((object)parameter != null && parameter.StorageType == StorageType.ElementId)
                    {
                        return parameter;
                    }
                }
                return null;
            }

            private Level GetElementLevel(Element element)
            {
                return GetElementLevel(element, document);
            }

            /// <summary>
            /// Tries LevelId first, then the first reference-level parameter. Passing the owner
            /// lets an element of a linked document be resolved in its own document. A failed
            /// lookup falls through to the parameter or returns null.
            /// </summary>
            private static Level GetElementLevel(Element element, Document owner)
            {
                if ((object)element == null)
                {
                    return null;
                }
                try
                {
                    if (element.LevelId != ElementId.InvalidElementId && owner.GetElement(element.LevelId) is Level level)
                    {
                        return level;
                    }
                }
                catch { }
                Parameter parameter = FindReferenceLevelParameter(element);
                if ((object)parameter == null)
                {
                    return null;
                }
                try
                {
                    return owner.GetElement(parameter.AsElementId()) as Level;
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Keeps a level that is a candidate. Otherwise it returns the candidate
            /// FindNearestLevel picks for that elevation, for example a level dropped by the
            /// building-story filter. Null in gives null out.
            /// </summary>
            private Level ResolveCandidateLevel(Level level)
            {
                if ((object)level != null)
                {
                    if (!candidateLevelIds.Contains(level.Id.Value))
                    {
                        return FindNearestLevel(level.Elevation);
                    }
                    return level;
                }
                return null;
            }

            /// <summary>
            /// Counts candidates in the half-open range (min, max], both ends shifted up by the
            /// tolerance. With candidates at 0, 10 and 20, the range (0, 20] counts 10 and 20 for a
            /// total of 2, because 0 &gt; 0 + tolerance is false.
            /// </summary>
            private int CountLevelsBetween(double minElevation, double maxElevation)
            {
                return candidateLevels.Count(level => level.Elevation > minElevation + GeometryCompare.Tolerance && level.Elevation <= maxElevation + GeometryCompare.Tolerance);
            }

            /// <summary>
            /// Lists loaded links on first call and caches them. Links whose document throws or is
            /// null (not loaded) are left out. An unreadable transform becomes Identity. The name
            /// is the link type's name when non-empty, otherwise the instance name.
            /// </summary>
            private List<LinkedDocumentInfo> GetLinkedDocuments()
            {
                if (linkedDocuments != null)
                {
                    return linkedDocuments;
                }
                linkedDocuments = new List<LinkedDocumentInfo>();
                foreach (RevitLinkInstance linkInstance in new FilteredElementCollector(document).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>())
                {
                    Document linkDocument;
                    try
                    {
                        linkDocument = linkInstance.GetLinkDocument();
                    }
                    catch
                    {
                        continue;
                    }
                    if ((object)linkDocument != null)
                    {
                        Transform transform;
                        try
                        {
                            transform = linkInstance.GetTotalTransform();
                        }
                        catch
                        {
                            transform = Transform.Identity;
                        }
                        string typeName = GetName(document.GetElement(linkInstance.GetTypeId()));
                        linkedDocuments.Add(new LinkedDocumentInfo
                        {
                            linkName = typeName != null && typeName.Length > 0 ? typeName : GetName(linkInstance),
                            linkDocument = linkDocument,
                            inverseTransform = transform.Inverse,
                            transform = transform
                        });
                    }
                }
                return linkedDocuments;
            }

            private Level ResolveLinkedLevel(Level level, LinkedDocumentInfo link)
            {
                if ((object)level == null)
                {
                    return null;
                }
                // Maps a link level's elevation into host coordinates by transforming the point
                // (0, 0, elevation) and taking Z. With a link moved by 3 in Z, a link level at 10
                // becomes 13, and the nearest host candidate to 13 is returned.
                double z = link.transform.OfPoint(new XYZ(0.0, 0.0, level.Elevation)).Z;
                return FindNearestLevel(z);
            }

            /// <summary>
            /// Answers conservatively. Any exception while reading connectors counts as connected.
            /// An element with no connector manager counts as not connected, and one connected
            /// connector is enough for true.
            /// </summary>
            private static bool HasConnections(Element element)
            {
                ConnectorManager connectorManager;
                try
                {
                    if (element is MEPCurve curve)
                    {
                        connectorManager = curve.ConnectorManager;
                    }
                    else if (element is FamilyInstance familyInstance)
                    {
                        connectorManager = familyInstance.MEPModel?.ConnectorManager;
                    }
                    else
                    {
                        connectorManager = null;
                    }
                }
                catch
                {
                    return true;
                }
                if (connectorManager == null)
                {
                    return false;
                }
                try
                {
                    foreach (Connector connector in connectorManager.Connectors)
                    {
                        if (connector.IsConnected)
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Lazily yields the MEPCurve owners of every connector reference on the instance. A
            /// curve reached through several connectors is yielded once per reference. Failing
            /// references and non-curve owners are passed over.
            /// </summary>
            private static IEnumerable<MEPCurve> GetConnectedCurves(FamilyInstance sourceInstance)
            {
                ConnectorManager connectorManager = null;
                try
                {
                    connectorManager = sourceInstance.MEPModel?.ConnectorManager;
                }
                catch { }
                if (connectorManager == null)
                {
                    yield break;
                }
                foreach (Connector connector in connectorManager.Connectors)
                {
                    ConnectorSet references;
                    try
                    {
                        references = connector.AllRefs;
                    }
                    catch
                    {
                        continue;
                    }
                    foreach (Connector reference in references)
                    {
                        MEPCurve curve = null;
                        try
                        {
                            curve = reference.Owner as MEPCurve;
                        }
                        catch { }
                        if (curve != null)
                        {
                            yield return curve;
                        }
                    }
                }
            }

            /// <summary>
            /// Checks in a fixed order and logs the first reason that applies. An element with no
            /// editable source-level parameter is skipped: when read-only ones exist their distinct
            /// names are listed, otherwise a no-level-parameter message is used. Group members are
            /// skipped next, then elements owned by another user in a workshared file. Only an
            /// element passing every check returns true.
            /// </summary>
            private bool CanReassign(long id, Element element, List<long> editableParameterIds, List<string> readOnlyNames)
            {
                if (editableParameterIds.Count == 0)
                {
                    string reason;
                    if (readOnlyNames.Count > 0)
                    {
                        reason = StringTable.GetString136() + string.Join(StringTable.GetListSeparator(), readOnlyNames.Distinct()) + StringTable.GetReadOnlySuffix();
                        string categoryName = elementInfos[id].CategoryName;
                        // Elements in one of three StringTable categories get a hint naming the
                        // target level instead of the generic read-only hint.
                        bool isLevelBound = categoryName == StringTable.GetString8() || categoryName == StringTable.GetSpecialCategory2() || categoryName == StringTable.GetSpecialCategory3();
                        reason = reason + (isLevelBound ? (StringTable.GetTargetLevelHintPrefix() + elementInfos[id].TargetLevelName + StringTable.GetString136()) : StringTable.GetReadOnlyHint());
                    }
                    else
                    {
                        reason = StringTable.GetNoLevelParameterMessage();
                    }
                    skipped.Add((id, reason));
                    return false;
                }
                if (element.GroupId != ElementId.InvalidElementId)
                {
                    skipped.Add((id, StringTable.GetInGroupMessage()));
                    return false;
                }
                if (document.IsWorkshared && WorksharingUtils.GetCheckoutStatus(document, element.Id) == CheckoutStatus.OwnedByOtherUser)
                {
                    skipped.Add((id, StringTable.GetOwnedByOtherMessage()));
                    return false;
                }
                return true;
            }

            /// <summary>
            /// False also when the element no longer resolves or no reference points were stored
            /// for it.
            /// </summary>
            private bool IsGeometryUnchanged(long id)
            {
                Element element = FindElement(id);
                return (object)element != null && referencePoints.TryGetValue(id, out List<Point3D> points) && GeometryCompare.PointsMatch(points, GetReferencePoints(element));
            }

            /// <summary>
            /// Covers planned and skipped elements alike, without duplicates, so verification also
            /// catches movement of elements that were left alone.
            /// </summary>
            private List<long> GetAffectedIds()
            {
                return levelParameterIds.Keys.Concat(skipped.Select(entry => entry.Item1)).Distinct().ToList();
            }

            /// <summary>
            /// Collects up to four points: the curve end points or the location point, then the
            /// model bounding box min and max. A missing or throwing bounding box just leaves those
            /// points out. The order is the same on every call, so a before list and an after list
            /// for the same element line up.
            /// </summary>
            private static List<Point3D> GetReferencePoints(Element element)
            {
                List<Point3D> points = new List<Point3D>();
                Location location = element.Location;
                if (location is LocationCurve locationCurve)
                {
                    if (locationCurve.Curve != null)
                    {
                        AddPointTo(locationCurve.Curve.GetEndPoint(0));
                        AddPointTo(locationCurve.Curve.GetEndPoint(1));
                    }
                }
                else if (location is LocationPoint locationPoint)
                {
                    AddPointTo(locationPoint.Point);
                }
                try
                {
                    BoundingBoxXYZ boundingBox = element.get_BoundingBox(null);
                    if (boundingBox != null)
                    {
                        AddPointTo(boundingBox.Min);
                        AddPointTo(boundingBox.Max);
                    }
                }
                catch { }
                return points;

                void AddPointTo(XYZ point)
                {
                    points.Add(new Point3D(point.X, point.Y, point.Z));
                }
            }

            /// <summary>
            /// Only ids that still resolve and have stored reference points are compared. An id
            /// appears in the result only when GeometryCompare reports a displacement.
            /// </summary>
            private Dictionary<long, Displacement> FindDisplacements(IEnumerable<long> ids)
            {
                Dictionary<long, Displacement> found = new Dictionary<long, Displacement>();
                foreach (long id in ids)
                {
                    Element element = FindElement(id);
                    if ((object)element == null || !referencePoints.TryGetValue(id, out List<Point3D> points))
                    {
                        continue;
                    }
                    Displacement? displacement = GeometryCompare.GetDisplacement(points, GetReferencePoints(element));
                    if (displacement.HasValue)
                    {
                        found[id] = displacement.Value;
                    }
                }
                return found;
            }

            private static bool IsValid(Element element)
            {
                try
                {
                    return (object)element != null && element.IsValidObject;
                }
                catch
                {
                    return false;
                }
            }

            private static Parameter GetParameter(Element element, BuiltInParameter builtInParameter)
            {
                if ((object)element == null)
                {
                    return null;
                }
                try
                {
                    return element.get_Parameter(builtInParameter);
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Linear search of the element's parameters by id. Returns null for a null element or
            /// when no parameter matches.
            /// </summary>
            private static Parameter GetParameterById(Element element, long parameterId)
            {
                if ((object)element == null)
                {
                    return null;
                }
                foreach (Parameter parameter in element.Parameters)
                {
                    if (parameter.Id.Value == parameterId)
                    {
                        return parameter;
                    }
                }
                return null;
            }

            /// <summary>
            /// Requires an entry in levelParameterIds for the id. Parameters that no longer resolve
            /// are dropped, and the remaining names are de-duplicated, sorted case-insensitively
            /// and joined.
            /// </summary>
            private string GetParameterNames(long id)
            {
                Element element = FindElement(id);
                IOrderedEnumerable<string> names = levelParameterIds[id]
                    .Select(parameterId => GetParameterById(element, parameterId))
                    .Where(parameter => (object)parameter != null)
                    .Select(parameter => parameter.Definition.Name)
                    .Distinct()
                    .OrderBy(name => name, StringComparer.OrdinalIgnoreCase);
                return string.Join(StringTable.GetString114(), names);
            }

            private static string GetSizeValue(Element element)
            {
                foreach (BuiltInParameter builtInParameter in SizeParameters)
                {
                    Parameter parameter = GetParameter(element, builtInParameter);
                    if ((object)parameter != null && parameter.HasValue)
                    {
                        string result = parameter.AsValueString();
                        if (!string.IsNullOrEmpty(result))
                        {
                            return result;
                        }
                    }
                }
                return StringTable.GetString113();
            }

            /// <summary>
            /// Never throws. A null element, a null name or an exception all give the StringTable
            /// default.
            /// </summary>
            private static string GetName(Element element)
            {
                try
                {
                    string name = (object)element != null ? element.Name : null;
                    if (name == null)
                    {
                        name = StringTable.GetString113();
                    }
                    return name;
                }
                catch
                {
                    return StringTable.GetString113();
                }
            }

            /// <summary>
            /// Starts from defaults. Category name, or an unknown-category text when the element
            /// has none. The element's own name is replaced by its type's name when that is
            /// non-empty, and the family name comes from the type. An empty name is replaced by a
            /// fixed text. A null element returns the defaults unchanged.
            /// </summary>
            private ElementInfo CreateElementInfo(Element element)
            {
                ElementInfo info = new ElementInfo();
                if ((object)element == null)
                {
                    return info;
                }
                info.CategoryName = element.Category?.Name ?? StringTable.GetUnknownCategory();
                info.ElementName = GetName(element);
                info.FamilyName = StringTable.GetString205();
                Element elementType = document.GetElement(element.GetTypeId());
                if ((object)elementType != null)
                {
                    info.FamilyName = GetParameter(elementType, BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM)?.AsString() ?? StringTable.GetString205();
                    string typeName = GetParameter(elementType, BuiltInParameter.SYMBOL_NAME_PARAM)?.AsString();
                    if (!string.IsNullOrEmpty(typeName))
                    {
                        info.ElementName = typeName;
                    }
                }
                if (info.ElementName.Length == 0)
                {
                    info.ElementName = StringTable.GetString205();
                }
                info.Size = GetSizeValue(element);
                return info;
            }

            /// <summary>
            /// Builds and caches info for ids not seen during collection, so report rows exist for
            /// any id.
            /// </summary>
            private ElementInfo GetElementInfo(long id)
            {
                if (elementInfos.TryGetValue(id, out ElementInfo info))
                {
                    return info;
                }
                info = CreateElementInfo(FindElement(id));
                elementInfos[id] = info;
                return info;
            }

            /// <summary>
            /// Appends NameSuffix between two StringTable delimiters only when it is non-empty.
            /// With ElementName "A" and suffix "x", the row name is "A", the opening delimiter, "x"
            /// and the closing delimiter.
            /// </summary>
            private ElementResult CreateResultRow(long id)
            {
                ElementInfo info = GetElementInfo(id);
                string name = info.NameSuffix.Length > 0 ? (info.ElementName + StringTable.GetOpenParenthesis() + info.NameSuffix + StringTable.GetCloseParenthesis()) : info.ElementName;
                ElementResult row = new ElementResult();
                row.SetElementId(id);
                row.SetCategory(info.CategoryName);
                row.SetFamilyName(info.FamilyName);
                row.SetName(name);
                row.SetSourceLevel(info.SourceLevelName);
                row.SetTargetLevel(info.TargetLevelName);
                row.SetStatus(info.Status);
                row.SetNotes(info.Notes);
                row.SetSize(info.Size);
                row.SetDescription(info.Description);
                return row;
            }
        }
    }
}
