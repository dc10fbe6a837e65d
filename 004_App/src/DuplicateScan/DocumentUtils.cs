/*
 * Helps read a Revit document by cleaning its title with a case-insensitive regex and getting the
 * label of its length unit, and holds curve records indexed by element id so their keys can be
 * tested against a set.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using App.Strings;
using Autodesk.Revit.DB;

namespace DuplicateScan;

internal static class DocumentUtils
{
    /// <summary>
    /// Millimetres times this give feet, Revit's internal length unit, so 1000 mm becomes about
    /// 3.2808 ft.
    /// </summary>
    private const double FeetPerMillimeter = 0.0032808398950131233;

    /// <summary>
    /// A null title is replaced by a fallback before the regex runs, so Regex.Replace never
    /// receives null.
    /// </summary>
    public static string SanitizeTitle(Document doc) =>
        Regex.Replace(doc.Title ?? StringTable.UntitledTitle(), StringTable.TitleCleanupPattern(), StringTable.GetString113(), RegexOptions.IgnoreCase);

    private static string LengthUnitLabel(Document doc)
    {
        try
        {
            return LabelUtils.GetLabelForUnit(doc.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId());
        }
        catch (Exception)
        {
            return StringTable.DefaultLengthUnit();
        }
    }

    private sealed class CurveRecord
    {
        public long CurveId;
        public Curve Geometry;
        public string Tag = StringTable.GetString113();
        public string Key = StringTable.GetString113();
        public string Note = StringTable.GetString113();
    }

    [Serializable]
    private sealed class IdConverter
    {
        public static readonly IdConverter Instance = new();
        public static Func<ElementId, long> ToLongId;
        public static Func<List<long>, IEnumerable<long>> ToLongEnumerable;

        internal long ConvertId(ElementId id) => id.Value;

        internal IEnumerable<long> ConvertIds(List<long> ids) => ids;
    }

    private sealed class CurveLookup
    {
        public Dictionary<long, CurveRecord> CurvesById;
        public HashSet<string> KeySet;
        public Func<CurveRecord, bool> KeyFilter;

        /// <summary>
        /// Throws KeyNotFoundException for an id that is not in the dictionary.
        /// </summary>
        internal string GetKey(long id) => CurvesById[id].Key;

        internal bool MatchesKey(CurveRecord curve) => KeySet.Contains(curve.Key);
    }
}
