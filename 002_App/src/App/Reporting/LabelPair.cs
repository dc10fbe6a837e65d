/*
 * Plain data holder for two labels, both starting from one decoded string.
 */
using Resources;

namespace App.Reporting;

public sealed class LabelPair
{
    public string PrimaryLabel { get; set; } = StringDecoder.GetString18();

    public string SecondaryLabel { get; set; } = StringDecoder.GetString18();
}
