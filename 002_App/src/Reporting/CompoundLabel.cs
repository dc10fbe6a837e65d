/*
 * Holds up to three text parts and a highlight flag for a label, and merges the first two into one
 * display string.
 */
using Resources;

namespace Reporting
{
    public sealed class CompoundLabel
    {
        public string PrimaryText { get; set; } = StringDecoder.GetString18();

        public string SecondaryText { get; set; } = StringDecoder.GetString18();

        public string TertiaryText { get; set; } = StringDecoder.GetString18();

        public bool IsHighlighted { get; set; }

        public string CombinedLabel
        {
            get
            {
                // If either part is empty, the other is returned alone. Secondary is returned when
                // Primary is empty, which also covers both being empty.
                if (PrimaryText.Length <= 0 || SecondaryText.Length <= 0)
                {
                    if (PrimaryText.Length <= 0)
                        return SecondaryText;
                    return PrimaryText;
                }
                // Only when both have text are they joined with the StringDecoder separator.
                return PrimaryText + StringDecoder.GetString329() + SecondaryText;
            }
        }
    }
}
