namespace RevitSchema;

/// <summary>
/// One sheet's annotation scan: the sheet's label and size (0 when no title block gives it), and per
/// placed view the tags and dimensions with what they annotate, and where the view's elements land on
/// the sheet, in millimetres.
/// </summary>
internal sealed class SheetAnnotations
{
    public string Label;
    public double WidthMm;
    public double HeightMm;
    public List<View> Views = new();

    internal sealed class View
    {
        public long Id;
        public string Name;
        public ViewportBounds Bounds = new();
        public List<Row> Rows = new();
        /// <summary>The view's elements of the chosen categories, in view order: id, label, category.</summary>
        public List<Target> Elements = new();
        public List<SheetElementPlacement> Placements = new();

        public HashSet<long> TaggedIds() => new(Rows.Where(r => r.IsTag).SelectMany(r => r.Targets).Select(t => t.Id));

        public HashSet<long> DimensionedIds() => new(Rows.Where(r => !r.IsTag).SelectMany(r => r.Targets).Select(t => t.Id));

        /// <summary>The elements drawn on the sheet that no tag of the view tags.</summary>
        public List<Target> Untagged()
        {
            var tagged = TaggedIds();
            var placed = new HashSet<long>(Placements.Select(p => p.GetElementId()));
            return Elements.Where(e => placed.Contains(e.Id) && !tagged.Contains(e.Id)).ToList();
        }
    }

    /// <summary>A tag or a dimension and the elements it annotates.</summary>
    internal sealed class Row
    {
        public bool IsTag;
        public long Id;
        public string Name;
        public List<Target> Targets = new();
    }

    internal sealed record Target(long Id, string Label, string Category);
}
