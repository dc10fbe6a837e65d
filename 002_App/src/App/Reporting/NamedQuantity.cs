/*
 * Plain data holder pairing a name with a double quantity.
 */
using Resources;

namespace App.Reporting;

public sealed class NamedQuantity
{
    public string Name { get; set; } = StringDecoder.GetString18();

    public double Quantity { get; set; }
}
