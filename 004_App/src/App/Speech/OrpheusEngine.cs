using System;
using System.Globalization;
using System.Net.Http;
using System.Text.RegularExpressions;
using App.Strings;

namespace App.Speech
{
    internal static class OrpheusEngine
    {
        public const string ModelId = "canopylabs/orpheus-v1-english";
        public const string DefaultVoice = "daniel";

        /// <summary>
        /// One shared client with a 60-second timeout.
        /// </summary>
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        public static readonly string[] Voices =
        {
            StringTable.OrpheusVoice1(),
            StringTable.OrpheusVoice2(),
            StringTable.OrpheusVoice3(),
            StringTable.OrpheusVoice4(),
            StringTable.OrpheusVoice5(),
            StringTable.OrpheusVoice6()
        };

        /// <summary>
        /// DateTime.MinValue marks the cache as empty.
        /// </summary>
        private static DateTime cachedAt = DateTime.MinValue;
        private static string cachedText = StringTable.GetString113();

        public static string CachedText => cachedText;

        /// <summary>
        /// Resets both fields together so the timestamp and text stay consistent.
        /// </summary>
        public static void ResetCache()
        {
            cachedAt = DateTime.MinValue;
            cachedText = StringTable.GetString113();
        }

        /// <summary>
        /// Returns 0 when the group did not match or its text is not a number; parsing uses the
        /// invariant culture so a decimal point is read the same on every locale.
        /// </summary>
        internal static double ParseGroupDouble(Group group)
        {
            if (!group.Success || !double.TryParse(group.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                return 0d;
            }
            return value;
        }
    }
}
