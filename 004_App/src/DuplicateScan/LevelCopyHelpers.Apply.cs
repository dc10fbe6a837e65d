/*
 * Turns the level change dialog's choices into copier options, then moves elements from one level
 * to another while keeping their place in space. All-levels mode picks each element's target from
 * its location's elevation, and only elements with writable level parameters that CanReassign
 * accepts are queued. Their reference points and offsets are captured before anything changes.
 * ApplyChanges then repoints the level parameters, shifts the offsets by the level difference,
 * regenerates and checks for displacement; any failure or displacement turns the run into a
 * failure. BuildReport finally writes one row per queued element and one per skipped element,
 * using the failures, warnings and displacements those steps collected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Strings;
using Autodesk.Revit.DB;
using Embedded;

namespace DuplicateScan
{
    internal static partial class LevelCopyHelpers
    {
        /// <summary>Report statuses of the elements the change reassigns, by how the run ended, and of those it skips.</summary>
        internal const string MovedStatus = "Moved";
        /// <summary>
        /// The status of a reassigned row comes from the run's result: Success gives MovedStatus,
        /// Previewed gives PreviewStatus, anything else gives NotMovedStatus.
        /// </summary>
        internal const string PreviewStatus = "To move";
        internal const string NotMovedStatus = "Not moved";
        internal const string SkippedStatus = "Skipped";

        /// <summary>
        /// The offsets that place an element above the level its level parameter names: when that
        /// level changes, they take up the difference so the element keeps its place in space.
        /// </summary>
        private static readonly (BuiltInParameter, BuiltInParameter[])[] OffsetParameters =
        {
            (BuiltInParameter.FAMILY_LEVEL_PARAM, new[] { BuiltInParameter.INSTANCE_ELEVATION_PARAM }),
            (BuiltInParameter.SCHEDULE_LEVEL_PARAM, new[] { BuiltInParameter.INSTANCE_ELEVATION_PARAM }),
            (BuiltInParameter.WALL_BASE_CONSTRAINT, new[] { BuiltInParameter.WALL_BASE_OFFSET }),
            (BuiltInParameter.RBS_START_LEVEL_PARAM, new[] { BuiltInParameter.RBS_OFFSET_PARAM }),
        };

        /// <summary>
        /// Fills the three parameter lists once, before any member of the class is first used.
        /// </summary>
        static LevelCopyHelpers()
        {
            SizeParameters = new[] { BuiltInParameter.RBS_CALCULATED_SIZE, BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, BuiltInParameter.RBS_CURVE_WIDTH_PARAM };
            // The four level parameters that OffsetParameters pairs with an offset come first,
            // followed by two with no offset to adjust.
            LevelParameters = new[]
            {
                BuiltInParameter.FAMILY_LEVEL_PARAM, BuiltInParameter.SCHEDULE_LEVEL_PARAM, BuiltInParameter.WALL_BASE_CONSTRAINT,
                BuiltInParameter.RBS_START_LEVEL_PARAM, BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM, BuiltInParameter.LEVEL_PARAM
            };
            ReferenceLevelParameters = new[]
            {
                BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM, BuiltInParameter.RBS_START_LEVEL_PARAM,
                BuiltInParameter.FAMILY_LEVEL_PARAM, BuiltInParameter.SCHEDULE_LEVEL_PARAM
            };
        }

        /// <summary>
        /// The copier's options from the dialog's choices: pair mode moves one level's elements to
        /// another, all-levels mode gives each element its level. Without "change the model" the run is only a
        /// preview; with "confirm first" it is a preview the caller confirms before committing.
        /// </summary>
        internal static CopyOptions ToCopyOptions(Document document, LevelChangeOptions choice)
        {
            var options = new CopyOptions();
            options.SetCopyMode(choice.Mode == LevelChangeMode.Pair ? CopyMode.LevelToLevel : CopyMode.AllLevels);
            // `as Level` yields null when the id does not resolve to a Level.
            options.SetSourceLevel(document.GetElement(new ElementId(choice.SourceId)) as Level);
            options.SetTargetLevel(document.GetElement(new ElementId(choice.TargetId)) as Level);
            // Ticking "Every level" turns the level filter off.
            options.SetUseLevelFilter(!choice.ApplyAll);
            // Only ChangeModel ticked with ConfirmFirst unticked commits. ChangeModel unticked, or
            // ConfirmFirst ticked, gives a preview.
            options.SetFailurePolicy(choice.ChangeModel && !choice.ConfirmFirst ? FailurePolicy.Commit : FailurePolicy.PreviewOnly);
            return options;
        }

        /// <summary>Runs one level change in its own transaction and returns its report.</summary>
        internal static CopyReport CopyLevelElements(Document document, CopyOptions options, Action<string, double> progress)
        {
            var report = new CopyReport();
            new LevelCopier(document, options, report, progress).CopyLevelElements();
            return report;
        }

        private sealed partial class ElementInfo
        {
            public string Status = StringTable.GetString113();
        }

        public sealed partial class CopyOptions
        {
            /// <summary>
            /// Defaults used until ToCopyOptions sets the mode and policy.
            /// </summary>
            private CopyMode copyMode = CopyMode.LevelToLevel;
            private FailurePolicy failurePolicy = FailurePolicy.Commit;
        }

        private sealed partial class LevelCopier
        {
            private readonly CopyReport report;
            /// <summary>
            /// Per queued element id: the target level's id value, and its location point, or the
            /// default point when it has no location.
            /// </summary>
            private readonly Dictionary<long, (long, Point3D)> levelMoves;
            /// <summary>
            /// Reference points captured before the change, for every affected element, keyed by
            /// id.
            /// </summary>
            private readonly Dictionary<long, List<Point3D>> referencePoints;
            /// <summary>
            /// Filled only after regeneration. Any entry here makes ApplyChanges return Failed.
            /// </summary>
            private readonly Dictionary<long, Displacement> displacements;

            private Element FindElement(long id)
            {
                // Uses the ElementId recorded for the id when there is one, and otherwise builds
                // one from the number.
                return document.GetElement(elementIds.TryGetValue(id, out ElementId elementId) ? elementId : new ElementId(id));
            }

            /// <summary>
            /// The candidate level an elevation belongs to: the highest one at or below it, or the
            /// lowest one when the elevation lies under them all. Null only without levels.
            /// </summary>
            private Level FindNearestLevel(double elevation)
            {
                Level nearest = null;
                foreach (Level level in candidateLevels)
                {
                    // The first candidate is always taken, and each later one at or below the
                    // elevation (within tolerance) replaces it, so the last qualifying candidate
                    // in list order wins. With levels at 0, 3 and 6 and an elevation of 4, the
                    // result is 3. At an elevation of −2, the 0 level stays.
                    if ((object)nearest == null || level.Elevation <= elevation + GeometryCompare.Tolerance)
                    {
                        nearest = level;
                    }
                }
                return nearest;
            }

            /// <summary>
            /// All-levels mode: every model element gets the level its location lies on (or, without a
            /// location, the candidate level standing for its own); those already there are left alone.
            /// </summary>
            private void PrepareAllLevelAssignments()
            {
                foreach (Element element in new FilteredElementCollector(document).WhereElementIsNotElementType())
                {
                    // Views, view-specific elements and elements IsCopyable rejects are never
                    // considered.
                    if (element is View || element.ViewSpecific || !IsCopyable(element))
                    {
                        continue;
                    }
                    Level current = GetElementLevel(element);
                    if ((object)current == null)
                    {
                        continue;
                    }
                    XYZ point = GetLocationPoint(element);
                    // Elements without a location point fall back to ResolveCandidateLevel on
                    // their current level.
                    Level target = point != null ? FindNearestLevel(point.Z) : ResolveCandidateLevel(current);
                    // Elements already on their target produce neither a row nor a skip here.
                    if ((object)target == null || target.Id == current.Id)
                    {
                        continue;
                    }
                    long id = element.Id.Value;
                    // Recorded as affected before CanReassign runs, so the before count also
                    // includes elements it turns down.
                    elementIds[id] = element.Id;
                    beforeBuckets.CopyableIds.Add(id);
                    ElementInfo info = GetElementInfo(id);
                    info.SourceLevelName = current.Name;
                    info.TargetLevelName = target.Name;
                    List<long> editableParameterIds = new List<long>();
                    List<string> readOnlyNames = new List<string>();
                    foreach (Parameter parameter in element.Parameters)
                    {
                        // Only ElementId parameters that point at the current level are level
                        // references to rewrite.
                        if (parameter.StorageType != StorageType.ElementId || parameter.AsElementId() != current.Id)
                        {
                            continue;
                        }
                        if (parameter.IsReadOnly)
                        {
                            // Read-only references are collected by name so that CanReassign can
                            // weigh them.
                            readOnlyNames.Add(parameter.Definition.Name);
                        }
                        else
                        {
                            editableParameterIds.Add(parameter.Id.Value);
                        }
                    }
                    // Only accepted elements get entries, and the keys of levelParameterIds define
                    // the set that ApplyChanges and BuildReport walk.
                    if (CanReassign(id, element, editableParameterIds, readOnlyNames))
                    {
                        levelParameterIds[id] = editableParameterIds;
                        targetLevelIds[id] = target.Id;
                        levelMoves[id] = (target.Id.Value, point == null ? default : new Point3D(point.X, point.Y, point.Z));
                    }
                }
                // Counted after the loop and captured before any change, so both reflect the
                // unmodified model.
                report.SetElementsBefore(beforeBuckets.TotalCount());
                CaptureOriginalGeometry();
            }

            /// <summary>
            /// Before anything changes: the reference points of every element the change touches or
            /// skips, and the offsets of the elements it reassigns.
            /// </summary>
            private void CaptureOriginalGeometry()
            {
                foreach (long id in GetAffectedIds())
                {
                    Element element = FindElement(id);
                    if ((object)element == null)
                    {
                        continue;
                    }
                    // Reference points are taken for every affected element, whether it is
                    // reassigned or skipped.
                    referencePoints[id] = GetReferencePoints(element);
                    // Offsets matter only for elements that will be reassigned.
                    if (!levelParameterIds.TryGetValue(id, out List<long> parameterIds))
                    {
                        continue;
                    }
                    List<(BuiltInParameter, double)> offsets = new List<(BuiltInParameter, double)>();
                    foreach ((BuiltInParameter levelParameter, BuiltInParameter[] offsetParameters) in OffsetParameters)
                    {
                        // A built-in parameter's id value equals its BuiltInParameter value, so
                        // the cast matches the ids collected in PrepareAllLevelAssignments.
                        if (!parameterIds.Contains((long)levelParameter))
                        {
                            continue;
                        }
                        foreach (BuiltInParameter offsetParameter in offsetParameters)
                        {
                            Parameter parameter = GetParameter(element, offsetParameter);
                            // The `All` check stops one offset from being recorded twice.
                            // FAMILY_LEVEL_PARAM and SCHEDULE_LEVEL_PARAM both map to
                            // INSTANCE_ELEVATION_PARAM, and an element holding both would
                            // otherwise have its elevation shifted twice.
                            if ((object)parameter != null && parameter.HasValue && !parameter.IsReadOnly && parameter.StorageType == StorageType.Double
                                && offsets.All(offset => offset.Item1 != offsetParameter))
                            {
                                offsets.Add((offsetParameter, parameter.AsDouble()));
                            }
                        }
                    }
                    // Stored even when empty, so ApplyChanges finds an entry for each element
                    // captured here.
                    originalOffsets[id] = offsets;
                }
            }

            /// <summary>
            /// Points each element's level parameters at its target level and shifts its offsets by
            /// the difference of the two levels. Any element the host refuses, or any that moved,
            /// fails the whole change.
            /// </summary>
            private CopyResult ApplyChanges()
            {
                // Walked in id order so the changes are applied in a fixed order.
                foreach (KeyValuePair<long, List<long>> entry in levelParameterIds.OrderBy(pair => pair.Key))
                {
                    long id = entry.Key;
                    Element element = FindElement(id);
                    if (!IsValid(element))
                    {
                        // A vanished element is recorded and the loop goes on, so every failure
                        // reaches the report.
                        failures[id] = "The element no longer exists.";
                        continue;
                    }
                    try
                    {
                        Level target = (Level)document.GetElement(targetLevelIds[id]);
                        Level from = null;
                        foreach (long parameterId in entry.Value)
                        {
                            Parameter parameter = GetParameterById(element, parameterId);
                            // Reads the old level before the first Set; read afterwards, it would
                            // return the target.
                            from ??= document.GetElement(parameter.AsElementId()) as Level;
                            // Set returns false when the host refuses the value. Throwing sends
                            // the refusal to the catch below, which records it for this element
                            // only.
                            if (!parameter.Set(target.Id))
                            {
                                throw new InvalidOperationException(parameter.Definition.Name + ": the host refused the level.");
                            }
                        }
                        // With the old level at 3 ft, the target at 0 ft and an offset of 1 ft,
                        // the shift is 3 and the new offset is 4, so the element stays at 4 ft.
                        // Without an old level, the shift is 0.
                        double shift = ((object)from == null ? target.Elevation : from.Elevation) - target.Elevation;
                        foreach ((BuiltInParameter offsetParameter, double value) in originalOffsets[id])
                        {
                            if (!GetParameter(element, offsetParameter).Set(value + shift))
                            {
                                throw new InvalidOperationException(offsetParameter + ": the host refused the offset.");
                            }
                        }
                        // Only elements whose levels and offsets were all set count as processed.
                        processedIds.Add(id);
                        if (HasConnections(element))
                        {
                            // A connection gives a warning but does not fail the change.
                            warnings[id] = "Connected to other elements: check its connections.";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Per-element failure: the remaining elements are still attempted.
                        failures[id] = ex.Message;
                    }
                }
                if (failures.Count > 0)
                {
                    // Returns before regeneration, so no displacement check runs when anything
                    // failed.
                    return CopyResult.Failed;
                }
                // Regenerates so that positions reflect the new parameters before they are
                // compared.
                document.Regenerate();
                foreach (KeyValuePair<long, Displacement> moved in FindDisplacements(processedIds))
                {
                    displacements[moved.Key] = moved.Value;
                }
                // Any processed element that shifted fails the whole run.
                return displacements.Count == 0 ? CopyResult.Success : CopyResult.Failed;
            }

            /// <summary>
            /// One row per reassigned element, its status by how the run ended, with its failure,
            /// displacement and warning; then one row per skipped element with its reason.
            /// </summary>
            private void BuildReport()
            {
                // Uses the result the report holds when this runs.
                CopyResult result = report.GetResult();
                string status = result == CopyResult.Success ? MovedStatus : result == CopyResult.Previewed ? PreviewStatus : NotMovedStatus;
                foreach (long id in levelParameterIds.Keys.OrderBy(value => value))
                {
                    ElementInfo info = GetElementInfo(id);
                    List<string> notes = new List<string>();
                    if (failures.TryGetValue(id, out string failure))
                    {
                        notes.Add(failure);
                    }
                    if (displacements.TryGetValue(id, out Displacement moved))
                    {
                        // Straight-line distance of the displacement: (3, 4, 0) gives 5, noted as
                        // "Moved 5 ft: rolled back.". The invariant culture keeps the decimal
                        // point a dot, with up to three decimals.
                        double distance = Math.Sqrt(moved.X * moved.X + moved.Y * moved.Y + moved.Z * moved.Z);
                        notes.Add("Moved " + distance.ToString("0.###", CultureInfo.InvariantCulture) + " ft: rolled back.");
                    }
                    if (warnings.TryGetValue(id, out string warning))
                    {
                        notes.Add(warning);
                    }
                    info.Status = status;
                    // Notes are joined with spaces in the order failure, displacement, warning.
                    // With none, the notes are empty.
                    info.Notes = string.Join(" ", notes);
                    info.Description = GetParameterNames(id);
                    report.AddRow(CreateResultRow(id));
                }
                // Skipped elements follow all reassigned rows.
                foreach ((long id, string reason) in skipped)
                {
                    ElementInfo info = GetElementInfo(id);
                    if (info.SourceLevelName.Length == 0)
                    {
                        // Blank level names are filled from the source level, then from the
                        // option's target, and otherwise from the shared fallback text.
                        info.SourceLevelName = sourceLevel?.Name ?? StringTable.GetString113();
                    }
                    if (info.TargetLevelName.Length == 0)
                    {
                        info.TargetLevelName = options.GetTargetLevel()?.Name ?? StringTable.GetString113();
                    }
                    info.Status = SkippedStatus;
                    info.Notes = reason;
                    report.AddRow(CreateResultRow(id));
                }
                // Hands the report the ids of every element that moved.
                report.SetDisplacedIds(displacements.Keys.ToList());
            }
        }
    }
}
