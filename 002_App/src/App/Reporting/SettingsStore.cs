/*
 * Reads, writes and deletes text files in one settings folder, which defaults to a fixed subpath
 * of ApplicationData unless the constructor is given a folder. Named files get their paths through
 * SanitizeFileName. Delete, ReadSettings and WriteSettings swallow every exception, so failures
 * show up only as ReadSettings returning its fallback string or as silent no-ops.
 */
using System;

using System.IO;

using System.Linq;

using System.Text.Json;

using Resources;

namespace App.Reporting
{
    /// <summary>Named settings files kept in a folder under the user's application data folder.</summary>
    public sealed class SettingsStore
    {
        public const string DefaultName = "Default";
        private readonly string _folder;

        public string GetFolder() => _folder;

        public SettingsStore(string? folder = null)
        {
            _folder = folder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringDecoder.GetString472(), StringDecoder.GetString1689(), StringDecoder.GetString1690());
        }

        private string GetFilePath(string name) => Path.Combine(GetFolder(), SanitizeFileName(name) + StringDecoder.GetString1691());

        private string GetSettingsFilePath() => Path.Combine(GetFolder(), StringDecoder.GetString1692());

        /// <summary>
        /// Trims the name, then replaces each character that Path.GetInvalidFileNameChars reports
        /// with '_'; e.g. " a/b " becomes "a_b". A null name is first replaced by the value of
        /// StringDecoder.GetString18.
        /// </summary>
        public static string SanitizeFileName(string name)
        {
            var safe = new string((name ?? StringDecoder.GetString18())
                .Trim()
                .Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)
                .ToArray());
            // A blank or whitespace-only name trims to nothing and falls back to one fixed name,
            // so all such names map to the same file.
            return safe.Length != 0 ? safe : StringDecoder.GetString1693();
        }

        public void Delete(string name)
        {
            try
            {
                File.Delete(GetFilePath(name));
            }
            catch
            {
            }
        }

        public bool Exists(string name) => File.Exists(GetFilePath(name));

        public string ReadSettings()
        {
            try
            {
                return File.Exists(GetSettingsFilePath()) ? File.ReadAllText(GetSettingsFilePath()).Trim() : StringDecoder.GetString18();
            }
            catch
            {
                return StringDecoder.GetString18();
            }
        }

        public void WriteSettings(string text)
        {
            try
            {
                // Creates the folder first so the first write into a fresh location can succeed;
                // this step does nothing when the folder already exists.
                Directory.CreateDirectory(GetFolder());
                File.WriteAllText(GetSettingsFilePath(), text ?? StringDecoder.GetString18());
            }
            catch
            {
            }
        }

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };
    }
}
