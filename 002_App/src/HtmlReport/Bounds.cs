/*
 * Holds four independent mutable doubles, Left, Top, Right and Bottom, with no logic of its own.
 */
namespace HtmlReport
{
    
    
    /// <summary>
    /// Each edge defaults to 0 and the setters never compare them. Right can therefore sit below
    /// Left and Bottom below Top, so any width or height has to be derived and checked by the
    /// caller.
    /// </summary>
    public sealed class Bounds {

        private double left;
        
        public double Left
        {
            get
            {
                return this.left;
            }
            set
            {
                this.left = value;
            }
        }

        private double top;

        public double Top
        {
            get
            {
                return this.top;
            }
            set
            {
                this.top = value;
            }
        }

        private double right;

        public double Right
        {
            get
            {
                return this.right;
            }
            set
            {
                this.right = value;
            }
        }

        private double bottom;
        
        public double Bottom
        {
            get
            {
                return this.bottom;
            }
            set
            {
                this.bottom = value;
            }
        }
    }
}
