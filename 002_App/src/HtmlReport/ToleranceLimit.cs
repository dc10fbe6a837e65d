/*
 * Holds a single mutable Tolerance value, which starts at -1 and is stored without any range
 * check.
 */
namespace HtmlReport
{

    public sealed class ToleranceLimit {

        private double tolerance = -1;
        
        public double Tolerance
        {
            get
            {
                return this.tolerance;
            }
            set
            {
                this.tolerance = value;
            }
        }
    }
}
