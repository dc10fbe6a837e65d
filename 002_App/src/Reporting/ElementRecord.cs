/*
 * A data record for an element: an identifier, optional text fields and two string lists. IsEmpty
 * looks only at Entries, so a record with Items but no Entries still counts as empty.
 */
namespace Reporting
{
    public sealed partial class ElementRecord
    {
        public long Identifier { get; set; }

        public string? Name { get; set; }

        public string? Description { get; set; }

        public string? Category { get; set; }

        public List<string> Items { get; set; } = new List<string>();

        public List<string> Entries { get; set; } = new List<string>();

        public int ItemCount => Items.Count;

        public bool IsEmpty => Entries.Count == 0;
    }
}
