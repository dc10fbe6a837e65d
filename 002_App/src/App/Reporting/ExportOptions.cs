/*
 * Holds export settings: Title and Footer start from a decoded default string, IsEnabled starts
 * false and Limit starts at zero.
 */
using Resources;

namespace App.Reporting
{
    public sealed class ExportOptions
    {
        public string Title { get; set; } = StringDecoder.GetString18();
        public bool IsEnabled { get; set; }
        public string Footer { get; set; } = StringDecoder.GetString18();
        public int Limit { get; set; }
    }
}
