/*
 * Holds one element's identifier, descriptive text and measurements as a mutable record. Each
 * field is read and written only through its own Get/Set pair, and no setter checks or converts
 * its argument. String fields start from a StringDecoder.GetString18 call, the numbers start at
 * zero and the rank starts at null. NeedsNotes is the one member that derives anything: it
 * combines the stored notes and weight into a single flag.
 */
using Resources;

namespace HtmlReport
{
    public sealed class ElementRow
    {
        private long elementId;
        private double width;
        private double height;
        /// <summary>
        /// Nullable, so a rank that was never set stays null and can be told apart from a rank of
        /// zero.
        /// </summary>
        private int? optionalRank;
        private double depth;
        private double length;
        private double weight;

        /// <summary>
        /// Each string field gets its starting value from a separate call to
        /// StringDecoder.GetString18, so a row whose setters are never called still returns that
        /// value from every text getter.
        /// </summary>
        private string category = StringDecoder.GetString18();
        private string family = StringDecoder.GetString18();
        private string typeName = StringDecoder.GetString18();
        private string level = StringDecoder.GetString18();
        private string phase = StringDecoder.GetString18();
        private string workset = StringDecoder.GetString18();
        private string material = StringDecoder.GetString18();
        private string comments = StringDecoder.GetString18();
        private string status = StringDecoder.GetString18();
        private string notes = StringDecoder.GetString18();

        public long GetElementId()
        {
            return elementId;
        }

        public void SetElementId(long value)
        {
            elementId = value;
        }

        public string GetCategory()
        {
            return category;
        }

        public void SetCategory(string value)
        {
            category = value;
        }

        public string GetFamily()
        {
            return family;
        }

        public void SetFamily(string value)
        {
            family = value;
        }

        public string GetTypeName()
        {
            return typeName;
        }

        public void SetTypeName(string value)
        {
            typeName = value;
        }

        public string GetLevel()
        {
            return level;
        }

        public void SetLevel(string value)
        {
            level = value;
        }

        public string GetPhase()
        {
            return phase;
        }

        public void SetPhase(string value)
        {
            phase = value;
        }

        public string GetWorkset()
        {
            return workset;
        }

        public void SetWorkset(string value)
        {
            workset = value;
        }

        public double GetWidth()
        {
            return width;
        }

        public void SetWidth(double value)
        {
            width = value;
        }

        public double GetHeight()
        {
            return height;
        }

        public void SetHeight(double value)
        {
            height = value;
        }

        public string GetMaterial()
        {
            return material;
        }

        public void SetMaterial(string value)
        {
            material = value;
        }

        public string GetComments()
        {
            return comments;
        }

        public void SetComments(string value)
        {
            comments = value;
        }

        public string GetStatus()
        {
            return status;
        }

        public void SetStatus(string value)
        {
            status = value;
        }

        public int? GetOptionalRank()
        {
            return optionalRank;
        }

        /// <summary>
        /// Passing null clears the rank again, and GetOptionalRank then returns null, not 0.
        /// </summary>
        public void SetOptionalRank(int? value)
        {
            optionalRank = value;
        }

        public double GetDepth()
        {
            return depth;
        }

        public void SetDepth(double value)
        {
            depth = value;
        }

        public double GetLength()
        {
            return length;
        }

        public void SetLength(double value)
        {
            length = value;
        }

        public double GetWeight()
        {
            return weight;
        }

        public void SetWeight(double value)
        {
            weight = value;
        }

        public string GetNotes()
        {
            return notes;
        }

        /// <summary>
        /// Stores the argument as given; NeedsNotes reads its Length, so a null stored here makes
        /// that call throw NullReferenceException.
        /// </summary>
        public void SetNotes(string value)
        {
            notes = value;
        }

        /// <summary>
        /// True only when the notes have zero length and the weight is strictly above zero: weight
        /// 2.5 with zero-length notes gives true, weight 0 or -1 gives false whatever the notes
        /// hold, and any notes text gives false. The length test runs first, and &amp;&amp; skips
        /// the weight test when it fails.
        /// </summary>
        public bool NeedsNotes()
        {
            return GetNotes().Length == 0 && GetWeight() > 0d;
        }
    }
}
