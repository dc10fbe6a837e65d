/*
 * Carries a status snapshot whose string properties start from StringDecoder.GetString18 on each
 * construction, while IsActive, Timestamp and Ratio start at false and 0.
 */
namespace App.Reporting
{
    using Resources;

    public sealed class StatusInfo
    {
        public string Label { get; set; } = StringDecoder.GetString18();

        public bool IsActive { get; set; }

        public long Timestamp { get; set; }

        public string Source { get; set; } = StringDecoder.GetString18();

        public string Target { get; set; } = StringDecoder.GetString18();

        public double Ratio { get; set; }

        public string Message { get; set; } = StringDecoder.GetString18();
    }
}
