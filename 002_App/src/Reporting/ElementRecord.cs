namespace Reporting
{
    public sealed partial class ElementRecord
    {
        public long Identifier { get; set; }

        public string? Name { get; set; }

        public string? Description { get; set; }

        public string? Category { get; set; }

        /// <summary>
        /// Items and Entries are declared in the other part of this partial class.
        /// </summary>
        public int ItemCount => Items.Count;

        public bool IsEmpty => Entries.Count == 0;
    }
}
