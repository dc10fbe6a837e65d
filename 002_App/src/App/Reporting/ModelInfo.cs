/*
 * Mutable set of descriptive model details: author, version, revision and notes through get/set
 * method pairs, a Title auto-property, and optional integer-pair dimensions.
 */
namespace App.Reporting
{
    public sealed class ModelInfo
    {
        private string _author;
        private string _version;
        private string _revision;
        private string _notes;
        /// <summary>
        /// Null means no dimensions are known; the two tuple items are unnamed, so callers read
        /// them as Item1 and Item2.
        /// </summary>
        private (int, int)? _dimensions;

        public string GetAuthor() => _author;

        public void SetAuthor(string value) => _author = value;

        public string GetVersion() => _version;

        public void SetVersion(string value) => _version = value;

        public string GetRevision() => _revision;

        public void SetRevision(string value) => _revision = value;

        public string GetNotes() => _notes;

        public void SetNotes(string value) => _notes = value;

        public string Title { get; set; }

        public (int, int)? GetDimensions() => _dimensions;

        public void SetDimensions((int, int)? value) => _dimensions = value;
    }
}
