/*
 * Holds one finding as a mutable object: six text fields, two double measures (Score and Weight),
 * an Evidence list of strings and a computed NetCount. Every member except NetCount is a stored
 * field whose setter accepts any value without validation. NetCount is the only member that
 * derives a value instead of returning what was set.
 */
namespace HtmlReport
{
    
    
    public sealed partial class Finding {

        private string caption;
        
        public string Caption
        {
            get
            {
                return this.caption;
            }
            set
            {
                this.caption = value;
            }
        }

        private string description;

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        private string category;

        public string Category
        {
            get
            {
                return this.category;
            }
            set
            {
                this.category = value;
            }
        }

        private string location;
        
        public string Location
        {
            get
            {
                return this.location;
            }
            set
            {
                this.location = value;
            }
        }

        private string reference;
        
        public string Reference
        {
            get
            {
                return this.reference;
            }
            set
            {
                this.reference = value;
            }
        }

        /// <summary>
        /// Score and Weight start at 0 and accept any double, including NaN. Nothing in this class
        /// bounds them or combines them.
        /// </summary>
        private double score;
        
        public double Score
        {
            get
            {
                return this.score;
            }
            set
            {
                this.score = value;
            }
        }
        
        private double weight;
        
        public double Weight
        {
            get
            {
                return this.weight;
            }
            set
            {
                this.weight = value;
            }
        }

        /// <summary>
        /// Evidence starts null rather than an empty list. The setter keeps the caller's list
        /// itself, so later edits to that list show through this property.
        /// </summary>
        private global::System.Collections.Generic.List<string> evidence;
        
        public global::System.Collections.Generic.List<string> Evidence
        {
            get
            {
                return this.evidence;
            }
            set
            {
                this.evidence = value;
            }
        }

        private string remediation;
        
        public string Remediation
        {
            get
            {
                return this.remediation;
            }
            set
            {
                this.remediation = value;
            }
        }
        
        /// <summary>
        /// Recomputed on every read as epe() minus epf(). Nothing caches the result, so two reads
        /// can differ if those values change between them.
        /// </summary>
        public int NetCount
        {
            get
            {
                return this.epe() - this.epf();
            }
        }
    }
}
