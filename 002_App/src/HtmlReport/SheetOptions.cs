/*
 * Holds the settings for one generated sheet as mutable fields behind Get/Set pairs, with the
 * on/off flag read through IsEnabled. No field has an initializer, so until set every string reads
 * as null, scale as 0 and enabled as false. Code that formats these values has to allow for null.
 * ItemCount is the only computed member and reports the Count of the collection GetItems returns
 * at the time of the call.
 */
namespace HtmlReport
{
    public sealed partial class SheetOptions
    {
        private string title;
        private string subtitle;
        private string header;
        private string footer;
        private string prefix;
        private string suffix;
        private string unit;
        private string caption;
        /// <summary>
        /// No range check: a zero or negative scale is stored as given, and an instance whose scale
        /// is never set reads 0.
        /// </summary>
        private double scale;
        private bool enabled;
        private string note;

        public string GetTitle()
        {
            return title;
        }

        public void SetTitle(string value)
        {
            title = value;
        }

        public string GetSubtitle()
        {
            return subtitle;
        }

        public void SetSubtitle(string value)
        {
            subtitle = value;
        }

        public string GetHeader()
        {
            return header;
        }

        public void SetHeader(string value)
        {
            header = value;
        }

        public string GetFooter()
        {
            return footer;
        }

        public void SetFooter(string value)
        {
            footer = value;
        }

        public string GetPrefix()
        {
            return prefix;
        }

        public void SetPrefix(string value)
        {
            prefix = value;
        }

        public string GetSuffix()
        {
            return suffix;
        }

        public void SetSuffix(string value)
        {
            suffix = value;
        }

        public string GetUnit()
        {
            return unit;
        }

        public void SetUnit(string value)
        {
            unit = value;
        }

        public string GetCaption()
        {
            return caption;
        }

        public void SetCaption(string value)
        {
            caption = value;
        }

        public double GetScale()
        {
            return scale;
        }

        public void SetScale(double value)
        {
            scale = value;
        }

        public bool IsEnabled()
        {
            return enabled;
        }

        public void SetEnabled(bool value)
        {
            enabled = value;
        }

        public string GetNote()
        {
            return note;
        }

        public void SetNote(string value)
        {
            note = value;
        }

        /// <summary>
        /// Reads GetItems().Count on each call and stores nothing, so the result follows the
        /// collection's current size.
        /// </summary>
        public int ItemCount()
        {
            return GetItems().Count;
        }
    }
}
