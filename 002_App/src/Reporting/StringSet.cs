/*
 * Named list of strings with a visibility flag that defaults to true.
 */
using Resources;

namespace Reporting
{
    public sealed class StringSet
    {
        public List<string> Items { get; set; } = new List<string>();

        public bool IsVisible { get; set; } = true;

        public string Label { get; set; } = StringDecoder.GetString18();
    }
}
