/*
 * Holds one entry's Name, Size and Tag as a plain mutable object with no behavior.
 */
using Resources;

namespace HtmlReport
{
    
    
    public sealed class FileEntry {

        /// <summary>
        /// Name and Tag start from StringDecoder.GetString18 rather than the field default. Size
        /// starts at 0 and is a long, so values beyond the int range fit.
        /// </summary>
        private string name = StringDecoder.GetString18();
        
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        private long size;

        public long Size
        {
            get
            {
                return this.size;
            }
            set
            {
                this.size = value;
            }
        }
        
        private string tag = StringDecoder.GetString18();
        
        public string Tag
        {
            get
            {
                return this.tag;
            }
            set
            {
                this.tag = value;
            }
        }
    }
}
