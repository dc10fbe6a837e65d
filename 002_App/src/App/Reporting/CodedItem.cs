/*
 * Plain data holder pairing a code and description with an integer index.
 */
using Resources;

namespace App.Reporting;

public sealed class CodedItem
{
    public string Code { get; set; } = StringDecoder.GetString18();

    public int Index { get; set; }

    public string Description { get; set; } = StringDecoder.GetString18();
}
