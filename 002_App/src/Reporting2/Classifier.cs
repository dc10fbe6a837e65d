/*
 * Keeps the fixed lists of issue-type codes, maps each code to a display category, and picks a
 * sheet's header row and header value by looking for "client id". It also has small helpers for
 * file extensions, medians, rounding and hour formatting. The lists and Category share the same
 * code strings, so adding a type means updating both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Reporting;

namespace Reporting2
{
    public static class Classifier
    {
        /// <summary>
        /// Holds two entries that AllNames lacks, "client id" and "phone_invalid", and lacks
        /// "dropped" and "duplicate".
        /// </summary>
        public static readonly string[] KnownNames = new[]
        {
            "ambiguous_geoloc", "missing_owner", "owner_name_missing", "email_invalid",
            "geoloc_not_parseable", "missing_email", "client id", "phone_invalid"
        };

        /// <summary>
        /// These sets ignore case, and they overlap: "duplicate" is in both PrimaryNames and
        /// TertiaryNames.
        /// </summary>
        public static readonly HashSet<string> PrimaryNames = new(StringComparer.OrdinalIgnoreCase)
        {
            "ambiguous_geoloc", "dropped", "duplicate"
        };

        public static readonly HashSet<string> SecondaryNames = new(StringComparer.OrdinalIgnoreCase)
        {
            "email_invalid", "geoloc_not_parseable"
        };

        public static readonly HashSet<string> TertiaryNames = new(StringComparer.OrdinalIgnoreCase)
        {
            "missing_owner", "duplicate", "owner_name_missing"
        };
        /// <summary>
        /// The eight codes that Category turns into a specific label, in display order.
        /// </summary>
        public static readonly string[] AllNames = new[]
        {
            "dropped", "duplicate", "ambiguous_geoloc", "missing_owner", "owner_name_missing",
            "email_invalid", "geoloc_not_parseable", "missing_email"
        };
        /// <summary>
        /// A switch on a string matches exactly and is case-sensitive, unlike the sets above, so
        /// "Duplicate" or null falls through to "Other Concern".
        /// </summary>
        public static string Category(string t) => t switch
        {
            "duplicate"            => "Duplicate Device",
            "dropped"              => "Suppressed Outlier",
            "ambiguous_geoloc"     => "Ambiguous Geolocation",
            "missing_owner"        => "Missing Owner",
            "owner_name_missing"   => "Unclear Owner Name",
            "email_invalid"        => "Suspicious Email",
            "geoloc_not_parseable" => "Unreadable Coordinates",
            "missing_email"        => "Missing Contact Email",
            _ => "Other Concern"
        };
        public static string SelectHeaderValue(IReadOnlyList<string> variants)
        {
            // Every variant is checked for "client id" before any is checked for "azimuth". The
            // match is returned untrimmed, so [" Azimuth ", "x"] gives " Azimuth ".
            foreach (string preferred in new[] { "client id", "azimuth" })
            foreach (string variant in variants)
                if (string.Equals(variant.Trim(), preferred, StringComparison.OrdinalIgnoreCase))
                    return variant;

            // With no match, the second variant is returned when there are at least two, then the
            // first, then an empty string.
            return variants.Count > 1 ? variants[1] : (variants.Count > 0 ? variants[0] : string.Empty);
        }

        public static int FindHeaderRow(WorkbookReader.Sheet ws, int sample = 12)
        {
            // Only the first `sample` rows are scanned (12 by default). A sample of zero or less
            // scans nothing.
            int rows = Math.Min(sample, ws.Rows.Count);
            for (int i = 0; i < rows; i++)
                foreach (string cell in ws.Rows[i])
                    if (string.Equals(cell.Trim(), "client id", StringComparison.OrdinalIgnoreCase)) return i;
            // Without a "client id" cell this guesses row 1, or row 0 when the sheet has at most
            // one row, including an empty sheet.
            return ws.Rows.Count > 1 ? 1 : 0;
        }

        private static string StripExtension(string file)
        {
            int dot = file.LastIndexOf('.');
            int slash = Math.Max(file.LastIndexOf('/'), file.LastIndexOf('\\'));
            // The dot must come after the last slash, so "v1.2/file" stays whole. The dot must
            // also not be the first character, so ".env" stays whole. "a/b.tar.gz" becomes
            // "a/b.tar".
            return dot > slash && dot > 0 ? file[..dot] : file;
        }

        private static string GetExtension(string file)
        {
            int dot = file.LastIndexOf('.');
            int slash = Math.Max(file.LastIndexOf('/'), file.LastIndexOf('\\'));
            // Keeps the dot and lowercases the rest, so "Report.XLSX" gives ".xlsx". The same dot
            // rules as StripExtension apply.
            return dot > slash && dot > 0 ? file[dot..].ToLowerInvariant() : string.Empty;
        }

        public static double Median(List<double> v)
        {
            if (v.Count == 0) return 0;
            // Sorts a copy, so the caller's list keeps its order. For [3,1,2,4] the sorted list is
            // 1,2,3,4, m is 2, and the result is (2+3)/2 = 2.5.
            var s = v.OrderBy(x => x).ToList();
            int m = s.Count / 2;
            return s.Count % 2 == 1 ? s[m] : (s[m - 1] + s[m]) / 2.0;
        }

        /// <summary>
        /// Math.Round with no mode rounds midpoints to even.
        /// </summary>
        private static double Round2(double x) => Math.Round(x, 2);

        /// <summary>
        /// Hours under 24, days under 7, weeks beyond.
        /// </summary>
        public static string FormatHours(double hours)
        {
            // NaN and infinities become "TBD", not a number.
            if (double.IsNaN(hours) || double.IsInfinity(hours))
                return "TBD";
            if (hours < 24)
                return $"{hours.ToString("0.#", CultureInfo.InvariantCulture)}h";
            // 168 is 7 × 24. So 36 h gives "1.5d", and 200 h gives 200/168 ≈ 1.19, shown as
            // "1.2wk".
            if (hours < 168)
                return $"{(hours / 24.0).ToString("0.#", CultureInfo.InvariantCulture)}d";
            return $"{(hours / 168.0).ToString("0.#", CultureInfo.InvariantCulture)}wk";
        }
    }
}
