/*
 * Plain data holder describing a labelled, tagged range by long id, start, end and step values.
 */
using Resources;

namespace App.Reporting;

public sealed class RangeSpec
{
    public string Label { get; set; } = StringDecoder.GetString18();

    public long Id { get; set; }

    public double Start { get; set; }

    public double End { get; set; }

    public double Step { get; set; }

    public string Tag { get; set; } = StringDecoder.GetString18();
}
