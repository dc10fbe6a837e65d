/*
 * Scans a Revit document's families and family instances to list family categories and loadable
 * family names, count a family's placed instances, and tally nested instances together with their
 * hosts. Every method that scans the document runs its own collector pass, so none relies on state
 * or call order from another. GetFamilyCategoryName and TryGet are shared helpers. Exceptions
 * raised while reading an element are caught, so that element is skipped and the scan goes on.
 * Name comparisons ignore case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;
using Autodesk.Revit.DB;

namespace DuplicateScan;

internal static partial class FamilyCatalog
{
    public static List<string> CollectFamilyCategories(Document document)
    {
        // The case-insensitive sorted set merges categories that differ only in case, so "Doors"
        // and "DOORS" yield one entry, and returns them already sorted.
        SortedSet<string> categories = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (Family family in new FilteredElementCollector(document).OfClass(typeof(Family)).Cast<Family>())
        {
            // Null means no category was found, so such a family is left out of the list.
            string? category = GetFamilyCategoryName(document, family);
            if (category != null)
            {
                _ = categories.Add(category);
            }
        }
        return categories.ToList();
    }

    /// <summary>
    /// Only nested instances (those with a SuperComponent) are tallied, and an empty categoryFilter
    /// accepts every category. getTally supplies the tally for a key. Each instance adds one to its
    /// count and records its host name once, compared case-insensitively.
    /// </summary>
    private static void TallyNestedInstances(Document document, string sourceTitle, HashSet<string> categoryFilter, Func<string, string, string, string, HostTypes.NameTally> getTally)
    {
        foreach (FamilyInstance item in new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>())
        {
            try
            {
                Element superComponent = item.SuperComponent;
                if (superComponent == null)
                {
                    continue;
                }
                string category = TryGet(() => item.Category?.Name) ?? StringTable.GetString113();
                if (category.Length == 0)
                {
                    continue;
                }
                // Matching uses whatever comparer the caller gave the filter set.
                if (categoryFilter.Count > 0 && !categoryFilter.Contains(category))
                {
                    continue;
                }
                string familyName = TryGet(() => item.Symbol?.FamilyName) ?? StringTable.GetString113();
                if (familyName.Length == 0)
                {
                    continue;
                }
                // The key joins sourceTitle, separator and family name, so the same nested family under
                // two source documents is tallied apart; category is passed but not part of the key.
                HostTypes.NameTally tally = getTally(sourceTitle + StringTable.GetKeySeparator() + familyName, familyName, category, sourceTitle);
                HostTypes.NameTally counted = tally;
                int count = counted.GetCount();
                counted.SetCount(count + 1);
                // Prefers the host instance's family name and falls back to the host element's own
                // name.
                string hostName = (superComponent as FamilyInstance)?.Symbol?.FamilyName ?? TryGet(() => superComponent.Name) ?? StringTable.GetString113();
                if (hostName.Length > 0 && !tally.GetHostNames().Contains(hostName, StringComparer.OrdinalIgnoreCase))
                {
                    tally.GetHostNames().Add(hostName);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Returns distinct names of non-in-place families that have at least one placed instance,
    /// sorted case-insensitively.
    /// </summary>
    private static List<string> CollectLoadableFamilyNames(Document document)
    {
        List<string> list = new List<string>();
        foreach (FamilyInstance item in new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>())
        {
            try
            {
                FamilySymbol symbol = item.Symbol;
                Family? family = symbol?.Family;
                if (family == null)
                {
                    continue;
                }
                bool isInPlace;
                try
                {
                    isInPlace = family.IsInPlace;
                }
                catch
                {
                    // If IsInPlace cannot be read, the family is treated as loadable and kept.
                    isInPlace = false;
                }
                if (isInPlace)
                {
                    continue;
                }
                string familyName = TryGet(() => family.Name) ?? StringTable.GetString113();
                // Deduplication uses a linear Contains scan, so its cost grows with the number of
                // names already collected.
                if (familyName.Length > 0 && !list.Contains(familyName, StringComparer.OrdinalIgnoreCase))
                {
                    list.Add(familyName);
                }
            }
            catch
            {
            }
        }
        list.Sort(StringComparer.OrdinalIgnoreCase);
        return list;
    }

    /// <summary>
    /// Counts instances whose type id belongs to one of the family's types. Zero is also returned
    /// when the family has no types or any step throws.
    /// </summary>
    private static int CountInstances(Document document, Family family)
    {
        try
        {
            // Holding ids as their long Value makes each instance check a hash lookup.
            HashSet<long> typeIds = new HashSet<long>(from ElementId id in family.GetFamilySymbolIds()
                                                      select id.Value);
            if (typeIds.Count == 0)
            {
                return 0;
            }
            return new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Count(instance =>
                {
                    try
                    {
                        return typeIds.Contains(instance.GetTypeId().Value);
                    }
                    catch
                    {
                        return false;
                    }
                });
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Uses the family's own category first. If that is null or empty, it takes the category of the
    /// first type that has one, else returns null.
    /// </summary>
    private static string? GetFamilyCategoryName(Document document, Family family)
    {
        try
        {
            string? name = family.FamilyCategory?.Name;
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }
            foreach (ElementId familySymbolId in family.GetFamilySymbolIds())
            {
                if (document.GetElement(familySymbolId) is FamilySymbol { Category: not null } familySymbol)
                {
                    return familySymbol.Category.Name;
                }
            }
            return null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Yields default(T) when the lambda throws, so callers can chain ?? to a fallback.
    /// </summary>
    private static T? TryGet<T>(Func<T> func)
    {
        try
        {
            return func();
        }
        catch
        {
            return default(T);
        }
    }
}
