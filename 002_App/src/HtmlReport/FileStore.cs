/*
 * Keeps named text files and one index file in a single folder: the root passed to the
 * constructor, or else a fixed path under the roaming application-data folder. Both path builders
 * start from that folder, so every read, write, delete and existence check shares it. Delete,
 * ReadIndex and WriteIndex swallow every exception and report nothing back, and only WriteIndex
 * creates the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using Resources;

namespace HtmlReport
{
    public sealed class FileStore
    {
        public const string DefaultFolderName = "Default";
        private readonly string folderPath;

        public string GetFolderPath()
        {
            return folderPath;
        }

        /// <summary>
        /// Null, including an omitted argument, selects the default path built from three
        /// StringDecoder segments; any other value is used as given.
        /// </summary>
        public FileStore([Optional] string userDataRoot)
        {
            folderPath = userDataRoot ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringDecoder.GetString472(), StringDecoder.GetString2942(), StringDecoder.GetString1690());
        }

        private string GetFilePath(string name)
        {
            return Path.Combine(GetFolderPath(), SanitizeName(name) + StringDecoder.GetString1691());
        }

        private string GetIndexPath()
        {
            return Path.Combine(GetFolderPath(), StringDecoder.GetString1692());
        }

        public static string SanitizeName(string name)
        {
            // Example: " a/b " trims to "a/b" and becomes "a_b", so distinct names such as "a/b"
            // and "a_b" share one file.
            string safe = new string((name ?? "").Trim().Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch).ToArray());
            return safe.Length == 0 ? "_" : safe;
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

        public bool Exists(string name)
        {
            return File.Exists(GetFilePath(name));
        }

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true };

        public string ReadIndex()
        {
            try
            {
                // A missing file and a read error both give an empty string, so callers cannot
                // tell either from an empty index.
                return File.Exists(GetIndexPath()) ? File.ReadAllText(GetIndexPath()).Trim() : "";
            }
            catch
            {
                return "";
            }
        }

        public void WriteIndex(string text)
        {
            try
            {
                Directory.CreateDirectory(GetFolderPath());
                File.WriteAllText(GetIndexPath(), text ?? "");
            }
            catch
            {
            }
        }
    }
}
