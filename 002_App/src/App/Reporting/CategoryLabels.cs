/*
 * Maps report category codes to display labels and descriptions, and fixes the display order and
 * the membership set for eight category names. ResolveLabel and ResolveDescription each compare
 * the incoming code against a chain of StringDecoder values and return the paired value for the
 * first match. Unmatched labels then fall back to FindSource, and unmatched descriptions fall back
 * to a single default. CategoryOrder and KnownCategories list the same eight constants, so adding
 * a category means updating both.
 */
using System.Collections.Generic;
using Resources;

namespace App.Reporting
{
    public static partial class CategoryLabels
    {
        /// <summary>
        /// Being const, these values are copied into any compiled caller, so changing one requires
        /// rebuilding the code that references it; the ampersands and commas are part of the exact
        /// strings that ordinal lookups must match.
        /// </summary>
        public const string FileAndPerformance = "File & performance";
        public const string Naming = "Naming";
        public const string LevelsAndGrids = "Levels & grids";
        public const string Coordinates = "Coordinates";
        public const string WorksetsLinksAndImports = "Worksets, links & imports";
        public const string ViewsAndSheets = "Views & sheets";
        public const string FamiliesAndContent = "Families & content";
        public const string DataAndCleanup = "Data & cleanup";

        /// <summary>
        /// Display order for categories: sorting or grouping by this list puts File &amp;
        /// performance first and Data &amp; cleanup last.
        /// </summary>
        public static readonly IReadOnlyList<string> CategoryOrder = new[]
        {
            FileAndPerformance,
            Naming,
            LevelsAndGrids,
            Coordinates,
            WorksetsLinksAndImports,
            ViewsAndSheets,
            FamiliesAndContent,
            DataAndCleanup,
        };

        /// <summary>
        /// Returns the label for a code by checking StringDecoder pairs in order; the first pair
        /// whose left value equals code by ordinal comparison wins, so an earlier line shadows a
        /// later one if two left values are equal.
        /// </summary>
        public static string ResolveLabel(string code)
        {
            // A null code skips the whole chain and goes straight to the fallback.
            if (code != null)
            {
                if (code == StringDecoder.lvb()) return StringDecoder.lww();
                if (code == StringDecoder.lvc()) return StringDecoder.lwy();
                if (code == StringDecoder.lvd()) return StringDecoder.lwx();
                if (code == StringDecoder.lve()) return StringDecoder.lxo();
                if (code == StringDecoder.lvf()) return StringDecoder.lwz();
                if (code == StringDecoder.lvg()) return StringDecoder.lxm();
                if (code == StringDecoder.lvh()) return StringDecoder.lxq();
                if (code == StringDecoder.lvi()) return StringDecoder.lxt();
                if (code == StringDecoder.lvj()) return StringDecoder.lyh();
                if (code == StringDecoder.lvk()) return StringDecoder.lyi();
                if (code == StringDecoder.lvl()) return StringDecoder.lyk();
                if (code == StringDecoder.lvm()) return StringDecoder.lxa();
                if (code == StringDecoder.lvn()) return StringDecoder.lxg();
                if (code == StringDecoder.lvo()) return StringDecoder.lxv();
                if (code == StringDecoder.lvp()) return StringDecoder.lxw();
                if (code == StringDecoder.lvq()) return StringDecoder.lyd();
                if (code == StringDecoder.lvr()) return StringDecoder.lxb();
                if (code == StringDecoder.lvs()) return StringDecoder.lxd();
                if (code == StringDecoder.lvt()) return StringDecoder.lxf();
                if (code == StringDecoder.lvu()) return StringDecoder.lxh();
                if (code == StringDecoder.lvv()) return StringDecoder.lxk();
                if (code == StringDecoder.lvw()) return StringDecoder.lxn();
                if (code == StringDecoder.lvx()) return StringDecoder.lxr();
                if (code == StringDecoder.lvy()) return StringDecoder.lxs();
                if (code == StringDecoder.lvz()) return StringDecoder.lxc();
                if (code == StringDecoder.lwa()) return StringDecoder.lxe();
                if (code == StringDecoder.lwb()) return StringDecoder.lxj();
                if (code == StringDecoder.lwc()) return StringDecoder.lxl();
                if (code == StringDecoder.lwd()) return StringDecoder.lya();
                if (code == StringDecoder.lwe()) return StringDecoder.kyu();
                if (code == StringDecoder.lwf()) return StringDecoder.lxi();
                if (code == StringDecoder.lwg()) return StringDecoder.lxx();
                if (code == StringDecoder.lwh()) return StringDecoder.lxu();
                if (code == StringDecoder.lwi()) return StringDecoder.lyc();
                if (code == StringDecoder.lwj()) return StringDecoder.lyg();
                if (code == StringDecoder.lwk()) return StringDecoder.ldi();
                if (code == StringDecoder.lwl()) return StringDecoder.lyj();
                if (code == StringDecoder.lwm()) return StringDecoder.lxp();
                if (code == StringDecoder.lwn()) return StringDecoder.lye();
                if (code == StringDecoder.lwo()) return StringDecoder.lyl();
                if (code == StringDecoder.lwp()) return StringDecoder.lxy();
                if (code == StringDecoder.lwq()) return StringDecoder.lxz();
                if (code == StringDecoder.lwr()) return StringDecoder.lyb();
                if (code == StringDecoder.lws()) return StringDecoder.lyf();
                if (code == StringDecoder.lwt()) return StringDecoder.liv();
                if (code == StringDecoder.lwu()) return StringDecoder.lym();
                if (code == StringDecoder.lwv()) return StringDecoder.lyn();
            }

            // When no pair matches, FindSource(code) is asked for a label; if FindSource yields
            // null or its GetLabel returns null, the code itself is returned unchanged, so an
            // unknown code shows as its raw text.
            return FindSource(code)?.GetLabel() ?? code;
        }

        /// <summary>
        /// Returns the description for a code from eight StringDecoder pairs, using the same
        /// first-match, ordinal comparison as ResolveLabel but with no FindSource fallback.
        /// </summary>
        public static string ResolveDescription(string code)
        {
            if (code != null)
            {
                if (code == StringDecoder.lyo()) return StringDecoder.lyw();
                if (code == StringDecoder.lyp()) return StringDecoder.lzc();
                if (code == StringDecoder.lyq()) return StringDecoder.lyx();
                if (code == StringDecoder.lyr()) return StringDecoder.lyy();
                if (code == StringDecoder.lys()) return StringDecoder.lzb();
                if (code == StringDecoder.lyt()) return StringDecoder.lzd();
                if (code == StringDecoder.lyu()) return StringDecoder.lyz();
                if (code == StringDecoder.lyv()) return StringDecoder.lza();
            }

            // Null and unmatched codes all get this one shared default description, never the code
            // itself.
            return StringDecoder.lze();
        }

        /// <summary>
        /// Membership test for category names using ordinal comparison, which is exact and
        /// case-sensitive: "naming" or "Naming " is not found, only the exact "Naming".
        /// </summary>
        public static readonly System.Collections.Generic.ISet<string> KnownCategories = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal)
        {
            FileAndPerformance, Naming, LevelsAndGrids, Coordinates, WorksetsLinksAndImports, ViewsAndSheets, FamiliesAndContent, DataAndCleanup,
        };
    }
}
