/*
 * Keeps one label together with an integer index, a score and a ratio as a plain mutable holder;
 * the label starts from StringDecoder.GetString18, the numbers start at zero, and no setter limits
 * its input.
 */
using Resources;

namespace HtmlReport
{
    public sealed class Metric
    {
        private string label = StringDecoder.GetString18();
        private int index;
        private double score;
        /// <summary>
        /// No range is enforced, so a ratio above 1 or below 0 is kept as given.
        /// </summary>
        private double ratio;

        public string GetLabel()
        {
            return label;
        }

        public void SetLabel(string value)
        {
            label = value;
        }

        public int GetIndex()
        {
            return index;
        }

        public void SetIndex(int value)
        {
            index = value;
        }

        public double GetScore()
        {
            return score;
        }

        public void SetScore(double value)
        {
            score = value;
        }

        public double GetRatio()
        {
            return ratio;
        }

        public void SetRatio(double value)
        {
            ratio = value;
        }
    }
}
