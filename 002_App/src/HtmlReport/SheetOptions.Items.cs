using System.Collections.Generic;

namespace HtmlReport
{
    public sealed partial class SheetOptions
    {
        /// <summary>
        /// Null until items are given, so ItemCount throws on a fresh instance.
        /// </summary>
        private List<string> items;

        public List<string> GetItems()
        {
            return items;
        }
    }
}
