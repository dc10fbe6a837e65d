/*
 * Holds a report item's display options as mutable properties with no validation; only
 * ComposeDisplay derives a value, building text from Prefix and Suffix.
 */
namespace App.Reporting
{
    using System.Collections.Generic;
    using Resources;

    public sealed class DisplaySettings
    {
        public long Revision { get; set; }

        public string Title { get; set; }

        public string Prefix { get; set; }

        public string Suffix { get; set; }

        public string Separator { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Opacity { get; set; }

        public string Author { get; set; }

        public string Subject { get; set; }

        public string Keywords { get; set; }

        /// <summary>
        /// No initializer, so Tags stays null until a caller assigns a list.
        /// </summary>
        public List<string> Tags { get; set; }

        public bool IsVisible { get; set; }

        public bool IsEnabled { get; set; }

        public double Scale { get; set; }

        public double Rotation { get; set; }

        public bool IsLocked { get; set; }

        public double Margin { get; set; }

        public double Padding { get; set; }

        public string Caption { get; set; }

        public string Footer { get; set; }

        public double Weight { get; set; }

        public string Color { get; set; }

        public int Priority { get; set; }

        public string Summary { get; set; }

        public string Description { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// An empty or null Prefix yields Suffix alone, possibly null; otherwise Prefix, the
        /// StringDecoder.GetString329 text and Suffix are concatenated, with a null Suffix adding
        /// nothing. Prefix "A" and Suffix "B" give "A", that text, then "B".
        /// </summary>
        public string ComposeDisplay => 
            !string.IsNullOrEmpty(this.Prefix) ? (this.Prefix + StringDecoder.GetString329() + this.Suffix) : this.Suffix;
    }
}
