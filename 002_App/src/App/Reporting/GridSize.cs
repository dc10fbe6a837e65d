/*
 * Plain data holder naming a grid by column and row counts.
 */
using Resources;

namespace App.Reporting;

public sealed class GridSize
{
    public string Name { get; set; } = StringDecoder.GetString18();

    public int Columns { get; set; }

    public int Rows { get; set; }
}
