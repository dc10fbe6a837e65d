/*
 * Revit-side helpers that convert square metres to Revit's internal area unit and check whether a
 * project parameter with a given name is bound. They also locate a settings file under the user's
 * application data folder and write default contents the first time.
 */
using System;
using System.IO;
using App.Strings;
using Autodesk.Revit.DB;

namespace DuplicateScan
{
    internal static class RevitUtilities
    {
        private const string VendorName = "ALRILIN";

        /// <summary>
        /// If the unit conversion throws, this divides by the square-foot-to-square-metre factor
        /// instead; 1 m² gives about 10.764 ft².
        /// </summary>
        private static double SquareMetersToInternal(double squareMeters)
        {
            try
            {
                return UnitUtils.ConvertToInternalUnits(squareMeters, UnitTypeId.SquareMeters);
            }
            catch
            {
                return squareMeters / 0.09290304;
            }
        }

        /// <summary>
        /// Binding names are compared exactly and case-sensitively. A failure while iterating reads
        /// as not found.
        /// </summary>
        private static bool HasProjectParameter(Document document, string name)
        {
            try
            {
                DefinitionBindingMapIterator iterator = document.ParameterBindings.ForwardIterator();
                while (iterator.MoveNext())
                {
                    if (string.Equals(iterator.Key?.Name, name, StringComparison.Ordinal))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// The folder is created when missing, and the default file is written only when no file
        /// exists, so an edited file is kept.
        /// </summary>
        private static string GetConfigPath()
        {
            string folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.GetString0(), StringTable.GetString3452());
            Directory.CreateDirectory(folder);
            string path = System.IO.Path.Combine(folder, StringTable.GetString3453());
            if (!File.Exists(path))
            {
                WriteDefaultConfig(path);
            }
            return path;
        }

        private static void WriteDefaultConfig(string path)
        {
            // The default lines are joined into one file with a separator taken from the string
            // table.
            File.WriteAllText(path, string.Join(StringTable.GetString189(), new[]
            {
                StringTable.GetString3454(),
                StringTable.GetString3455(),
                StringTable.GetString3456(),
                StringTable.GetString3457(),
                StringTable.GetString3458(),
                StringTable.GetString3459(),
                StringTable.GetString113()
            }));
        }
    }
}
