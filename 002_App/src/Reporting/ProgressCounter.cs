/*
 * Tracks completed work against a total and gives what is left as a count and a ratio.
 */
using Resources;

namespace Reporting
{
    public sealed class ProgressCounter
    {
        public string Title { get; set; } = StringDecoder.GetString18();

        public int Total { get; set; }

        public int Completed { get; set; }

        /// <summary>
        /// There is no clamp, so Completed above Total gives a negative value.
        /// </summary>
        public int Remaining => Total - Completed;

        public double RemainingRatio
        {
            get
            {
                // A zero Total returns 0 instead of dividing. For example, Total 8 and Completed 2
                // give 6 / 8 = 0.75.
                if (Total != 0)
                    return (double)Remaining / Total;
                return 0d;
            }
        }
    }
}
