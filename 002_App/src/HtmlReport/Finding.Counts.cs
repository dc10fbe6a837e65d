namespace HtmlReport
{
    public sealed partial class Finding
    {
        /// <summary>
        /// The two counts NetCount is taken from; both start at zero.
        /// </summary>
        private int epeCount;
        private int epfCount;

        private int epe() => this.epeCount;

        private int epf() => this.epfCount;
    }
}
