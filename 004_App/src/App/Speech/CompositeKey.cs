/*
 * Holds a label and two parts; Combine joins Head and Tail with a table separator and appends a
 * table suffix.
 */
using App.Strings;

namespace App.Speech
{
    internal sealed class CompositeKey
    {
        public string Label = StringTable.GetString113();
        public string Head = StringTable.GetString113();
        public string Tail = StringTable.GetString113();

        public string Combine => Head + StringTable.CompositeKeySeparator() + Tail + StringTable.CompositeKeySuffix();
    }
}
