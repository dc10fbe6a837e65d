/*
 * Classifies report columns and describes each one. ResolveColumnKind compares a column name with
 * exact, case-sensitive equality against five groups of decoded names and returns the kind of the
 * first group that matches, or a decoded default when none does. ToSortKey turns each of those
 * five kinds into a sort key of its own. The class itself is a plain property bag with no
 * validation, so the caller fills in whatever fields it needs.
 */
using System.Collections.Generic;
using Resources;

namespace App.Reporting
{
    /// <summary>
    /// Mutable column description with no constructor: reference properties stay null until set,
    /// Weight starts at 0 and IsVisible starts at false.
    /// </summary>
    public sealed class ColumnDefinition
    {
        public string Caption { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public string Format { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// Values has no initializer, so it is null rather than an empty list until assigned, and
        /// code that reads it must allow for that.
        /// </summary>
        public List<string> Values { get; set; }
        public double Weight { get; set; }
        public bool IsVisible { get; set; }

        /// <summary>Maps a column name to its column kind, or the default kind when unknown.</summary>
        public static string ResolveColumnKind(string name)
        {
            // Groups are tested top to bottom and the first match wins, so a name listed in two
            // groups would take the earlier group's kind. The == operator compares ordinally, so a
            // name that differs only in letter case falls through every group.
            if (name == StringDecoder.GetString1078() || name == StringDecoder.GetString1080()
                || name == StringDecoder.GetString1081() || name == StringDecoder.GetString1082()
                || name == StringDecoder.GetString1083() || name == StringDecoder.GetString1084()
                || name == StringDecoder.GetString1085() || name == StringDecoder.GetString1086()
                || name == StringDecoder.GetString1088() || name == StringDecoder.GetString1090()
                || name == StringDecoder.GetString1096())
            {
                return StringDecoder.GetString1288();
            }

            if (name == StringDecoder.GetString1092() || name == StringDecoder.GetString1093()
                || name == StringDecoder.GetString1094() || name == StringDecoder.GetString1095()
                || name == StringDecoder.GetString1284())
            {
                return StringDecoder.GetString1289();
            }

            if (name == StringDecoder.GetString932() || name == StringDecoder.GetString933()
                || name == StringDecoder.GetString940() || name == StringDecoder.GetString944()
                || name == StringDecoder.GetString1283() || name == StringDecoder.GetString1285()
                || name == StringDecoder.GetString1286())
            {
                return StringDecoder.GetString1290();
            }

            if (name == StringDecoder.GetString928() || name == StringDecoder.GetString929()
                || name == StringDecoder.GetString939() || name == StringDecoder.GetString943()
                || name == StringDecoder.GetString1099() || name == StringDecoder.GetString1287())
            {
                return StringDecoder.GetString1291();
            }

            if (name == StringDecoder.GetString937() || name == StringDecoder.GetString938()
                || name == StringDecoder.GetString941() || name == StringDecoder.GetString942()
                || name == StringDecoder.GetString1079() || name == StringDecoder.GetString1100()
                || name == StringDecoder.GetString1101() || name == StringDecoder.GetString1102()
                || name == StringDecoder.GetString1103() || name == StringDecoder.GetString1104()
                || name == StringDecoder.GetString1105() || name == StringDecoder.GetString1106()
                || name == StringDecoder.GetString1107())
            {
                return StringDecoder.GetString1292();
            }

            // Fallback for any name outside all five groups. ToSortKey has no case for this value
            // unless it equals one of the five kinds, so such columns get its final key.
            return StringDecoder.GetString18();
        }

        /// <summary>Maps a column kind to its sort key.</summary>
        public static string ToSortKey(string kind)
        {
            // Each of the five kinds that ResolveColumnKind can return gets its own key, and the
            // comparisons are exact and ordinal, as in ResolveColumnKind.
            if (kind == StringDecoder.GetString1288()) return StringDecoder.GetString1293();
            if (kind == StringDecoder.GetString1289()) return StringDecoder.GetString1294();
            if (kind == StringDecoder.GetString1290()) return StringDecoder.GetString1295();
            if (kind == StringDecoder.GetString1291()) return StringDecoder.GetString1296();
            if (kind == StringDecoder.GetString1292()) return StringDecoder.GetString1297();
            // Any other input lands here, including a kind spelled with different letter case.
            return StringDecoder.GetString114();
        }
    }
}
