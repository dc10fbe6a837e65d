/*
 * Holds material settings: a case-insensitive table of densities keyed by material name, a table
 * of coefficients, a waste percentage, and default material, pressure and parameter names. The
 * constructor fills both tables and every default from StringDecoder keys and fixed numbers, then
 * builds Presets. SortedKeys lists the density keys, while Normalize and Matches compare names
 * loosely across whitespace, letter case and the × sign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Resources;

namespace HtmlReport
{
    public sealed partial class MaterialCatalog
    {
        private double wastePercent;

        /// <summary>
        /// Densities and coefficients are reached through methods, not properties, so default
        /// System.Text.Json serialization writes only the JsonPropertyName properties below. The
        /// getter returns the live dictionary, so a caller's edits change the catalog.
        /// </summary>
        public Dictionary<string, double> GetDensities()
        {
            return densities;
        }

        /// <summary>
        /// The new dictionary keeps its own comparer; one built without
        /// StringComparer.OrdinalIgnoreCase makes density lookups case-sensitive, unlike the
        /// constructor's table.
        /// </summary>
        public void SetDensities(Dictionary<string, double> a)
        {
            densities = a;
        }

        public Dictionary<string, double> GetCoefficients()
        {
            return coefficients;
        }

        public void SetCoefficients(Dictionary<string, double> a)
        {
            coefficients = a;
        }

        /// <summary>
        /// The constructor never sets wastePercent, so it stays 0 until assigned.
        /// </summary>
        [JsonPropertyName("wastePercent")]
        public double WastePercent
        {
            get => wastePercent;
            set => wastePercent = value;
        }

        [JsonPropertyName("defaultMaterial")]
        public string DefaultMaterial
        {
            get => defaultMaterial;
            set => defaultMaterial = value;
        }

        [JsonPropertyName("defaultPressure")]
        public string DefaultPressure
        {
            get => defaultPressure;
            set => defaultPressure = value;
        }

        [JsonPropertyName("areaParameter")]
        public string AreaParameter
        {
            get => areaParameter;
            set => areaParameter = value;
        }

        [JsonPropertyName("weightParameter")]
        public string WeightParameter
        {
            get => weightParameter;
            set => weightParameter = value;
        }

        public List<string> SortedKeys()
        {
            // Sorts ordinally while ignoring case, so "beta" comes before "Gamma" whatever the
            // dictionary's own order.
            return GetDensities().Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase).ToList();
        }

        public static string Normalize(string s)
        {
            // Every × becomes x, runs of whitespace collapse to one space with the ends trimmed,
            // and then every lowercase x becomes ×. Example: "  10 x  20 " and "10×20" give "10 ×
            // 20" and "10×20". Uppercase X is left as X.
            return string.Join(" ", (s ?? "").Replace("\u00d7", "x").Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Replace("x", "\u00d7");
        }

        /// <summary>
        /// Example: "a  × b" and "A x B" both normalize to "a × b" in letter case only, and the
        /// ignore-case comparison treats them as equal.
        /// </summary>
        private static bool Matches(string a, string b)
        {
            return string.Equals(Normalize(a), Normalize(b), StringComparison.OrdinalIgnoreCase);
        }

        public MaterialCatalog()
        {
            // Keys compare ordinally ignoring case; the coefficient table below uses the default
            // case-sensitive comparer.
            densities = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
            {
                [StringDecoder.GetString2917()] = 7850, [StringDecoder.GetString2921()] = 2700, [StringDecoder.GetString2922()] = 7930, [StringDecoder.GetString2923()] = 8960, [StringDecoder.GetString2924()] = 72, [StringDecoder.GetString2925()] = 1400,
                [StringDecoder.GetString2926()] = 100, [StringDecoder.GetString2927()] = 1380, [StringDecoder.GetString2928()] = 70, [StringDecoder.GetString2929()] = 7850
            };
            coefficients = new Dictionary<string, double> { [StringDecoder.GetString2930()] = 0.45, [StringDecoder.GetString2931()] = 0.61, [StringDecoder.GetString2932()] = 0.79, [StringDecoder.GetString2933()] = 0.91, [StringDecoder.GetString2934()] = 1.22, [StringDecoder.GetString2935()] = 1.63, [StringDecoder.GetString2936()] = 2.03, [StringDecoder.GetString2937()] = 2.77, [StringDecoder.GetString2938()] = 3.57, [StringDecoder.GetString2939()] = 4.17 };
            // CreatePresets runs only after both tables have been built.
            Presets = CreatePresets();
            defaultMaterial = StringDecoder.GetString2917();
            defaultPressure = StringDecoder.GetString2918();
            areaParameter = StringDecoder.GetString2940();
            weightParameter = StringDecoder.GetString2941();
        }

        private Dictionary<string, double> densities;
        private Dictionary<string, double> coefficients;
        private string defaultMaterial;
        private string defaultPressure;
        private string areaParameter;
        private string weightParameter;
    }
}
