/*
 * Plain data holders for reporting, with no behaviour of their own: one options object and two
 * record shapes. ReportOptions and ElementRecord2 get defaults from property initializers, several
 * of them through StringDecoder calls. IssueDetail has no initializers.
 */
using Resources;

namespace Reporting
{
    /// <summary>
    /// All four Show flags start true, so every section is on until a caller clears one. RawLength
    /// starts at 300.
    /// </summary>
    public sealed class ReportOptions
    {
        public double       RawLength        { get;                     set; } = 300d;
        /// <summary>
        /// Initializers run on each construction, so every new ReportOptions calls the decoder
        /// again for these two defaults.
        /// </summary>
        public string       RoundedUp        { get;                     set; } = StringDecoder.GetString398();
        public string       RoundUpSource    { get;                     set; } = StringDecoder.GetString18();
        public bool         ShowSummary      { get;                     set; } = true;
        public bool         ShowDetails      { get;                     set; } = true;
        public bool         ShowIds          { get;                     set; } = true;
        public bool         ShowWarnings     { get;                     set; } = true;
    }

    /// <summary>
    /// Each string property here defaults to the same StringDecoder.GetString18 result rather than
    /// null. Id, Length and Sequence start at zero.
    /// </summary>
    public sealed class ElementRecord2
    {
        public long         Id               { get;                     set; }

        public string       Class            { get;                     set; } = StringDecoder.GetString18();

        public string       Type             { get;                     set; } = StringDecoder.GetString18();

        public string       Size             { get;                     set; } = StringDecoder.GetString18();

        public string       Name             { get;                     set; } = StringDecoder.GetString18();

        public double       Length           { get;                     set; }

        public string       Category         { get;                     set; } = StringDecoder.GetString18();

        public long         Sequence         { get;                     set; }

        public string       Status           { get;                     set; } = StringDecoder.GetString18();
    }

    /// <summary>
    /// With no initializers, the strings start null and Amount and Priority start at zero until
    /// set.
    /// </summary>
    public sealed class IssueDetail
    {
        public string       Title            { get;                     set; }

        public string       Name             { get;                     set; }

        public string       Kind             { get;                     set; }

        public string       Location         { get;                     set; }

        public double       Amount           { get;                     set; }

        public int          Priority         { get;                     set; }

        public string       Value            { get;                     set; }

        public string       Detail           { get;                     set; }
    }
}
