/*
 * Collects a scan's report-level data in one mutable object: title, generation text, footer, notes
 * and verdict strings, a finding count, status flags, summary statistics and three numeric arrays.
 * The only logic is NeedsAttention, derived from HasErrors and IsValid on every read. Statistics
 * start as NaN rather than 0, and NaN is the value the HtmlRenderer number formatters turn into a
 * placeholder instead of a number.
 */
using Resources;

namespace HtmlReport
{
    
    public sealed class ScanSummary {

        private string title = StringDecoder.GetString18();
    
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                this.title = value;
            }
        }

        /// <summary>
        /// GeneratedAt starts from StringDecoder.kwp() rather than GetString18 like the other
        /// strings. It is held as text, so no date parsing or formatting happens here.
        /// </summary>
        private string generatedAt = StringDecoder.kwp();
    
        public string GeneratedAt
        {
            get
            {
                return this.generatedAt;
            }
            set
            {
                this.generatedAt = value;
            }
        }

        private string footer = StringDecoder.GetString18();
    
        public string Footer
        {
            get
            {
                return this.footer;
            }
            set
            {
                this.footer = value;
            }
        }

        /// <summary>
        /// FindingCount is stored on its own and nothing ties it to any collection of findings, so
        /// the caller has to keep it in step.
        /// </summary>
        private long findingCount;
        
        public long FindingCount
        {
            get
            {
                return this.findingCount;
            }
            set
            {
                this.findingCount = value;
            }
        }
        
        private bool hasErrors;
        
        public bool HasErrors
        {
            get
            {
                return this.hasErrors;
            }
            set
            {
                this.hasErrors = value;
            }
        }
        
        /// <summary>
        /// NaN marks a statistic that was never set, keeping it apart from a real 0. AverageScore,
        /// MinScore, MaxScore, MedianScore and Deviation all start this way, and nothing here
        /// checks that MinScore is at most MaxScore.
        /// </summary>
        private double averageScore = global::System.Double.NaN;
        
        public double AverageScore
        {
            get
            {
                return this.averageScore;
            }
            set
            {
                this.averageScore = value;
            }
        }
        
        private double minScore = global::System.Double.NaN;
        
        public double MinScore
        {
            get
            {
                return this.minScore;
            }
            set
            {
                this.minScore = value;
            }
        }
        
        private double maxScore = global::System.Double.NaN;
        
        public double MaxScore
        {
            get
            {
                return this.maxScore;
            }
            set
            {
                this.maxScore = value;
            }
        }
        
        private double medianScore = global::System.Double.NaN;
        
        public double MedianScore
        {
            get
            {
                return this.medianScore;
            }
            set
            {
                this.medianScore = value;
            }
        }
        
        private double deviation = global::System.Double.NaN;
        
        public double Deviation
        {
            get
            {
                return this.deviation;
            }
            set
            {
                this.deviation = value;
            }
        }
        
        private string verdict = StringDecoder.GetString18();
        
        public string Verdict
        {
            get
            {
                return this.verdict;
            }
            set
            {
                this.verdict = value;
            }
        }

        /// <summary>
        /// The three arrays start null, and FormatTriple turns a null array into a placeholder. The
        /// properties return the stored array itself, so a caller editing an element changes this
        /// summary, and nothing checks that the lengths match.
        /// </summary>
        private double[] samples;

        private double[] thresholds;

        private double[] weights;
        
        public double[] Samples
        {
            get
            {
                return this.samples;
            }
            set
            {
                this.samples = value;
            }
        }

        public double[] Thresholds
        {
            get
            {
                return this.thresholds;
            }
            set
            {
                this.thresholds = value;
            }
        }

        public double[] Weights
        {
            get
            {
                return this.weights;
            }
            set
            {
                this.weights = value;
            }
        }

        /// <summary>
        /// IsValid defaults to false, so a freshly built summary reports NeedsAttention until
        /// IsValid is set to true.
        /// </summary>
        private bool isValid;
        
        public bool IsValid
        {
            get
            {
                return this.isValid;
            }
            set
            {
                this.isValid = value;
            }
        }
        
        /// <summary>
        /// IsComplete, IsPartial and IsSkipped are separate flags with no code keeping them
        /// exclusive, so more than one can be true at once.
        /// </summary>
        private bool isComplete;

        public bool IsComplete
        {
            get
            {
                return this.isComplete;
            }
            set
            {
                this.isComplete = value;
            }
        }
        
        private bool isPartial;
        
        public bool IsPartial
        {
            get
            {
                return this.isPartial;
            }
            set
            {
                this.isPartial = value;
            }
        }
        
        private bool isSkipped;
        
        public bool IsSkipped
        {
            get
            {
                return this.isSkipped;
            }
            set
            {
                this.isSkipped = value;
            }
        }
        
        private string notes = StringDecoder.GetString18();

        public string Notes
        {
            get
            {
                return this.notes;
            }
            set
            {
                this.notes = value;
            }
        }
        
        /// <summary>
        /// True when HasErrors is set or IsValid is not; computed on each read and never stored.
        /// </summary>
        public bool NeedsAttention
        {
            get
            {
                // For example, HasErrors false with IsValid true gives false, and flipping either
                // one gives true.
                return this.HasErrors || !this.IsValid;
            }
        }
    }
}
