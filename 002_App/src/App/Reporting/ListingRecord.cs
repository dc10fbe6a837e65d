/*
 * Plain data holder for a named record with alias strings, a count, a position, unit, symbol and
 * note text, and a list of long codes.
 */
using Resources;

namespace App.Reporting;

public sealed class ListingRecord
{
    public string Name { get; set; } = StringDecoder.GetString18();

    public List<string> Aliases { get; set; } = new List<string>();

    public int Count { get; set; }

    public int Position { get; set; }

    public string Unit { get; set; } = StringDecoder.GetString18();

    public string Symbol { get; set; } = StringDecoder.GetString18();

    public string Note { get; set; } = StringDecoder.GetString18();

    public List<long> Codes { get; set; } = new List<long>();
}
