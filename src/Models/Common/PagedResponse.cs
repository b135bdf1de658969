/*
 * Holds one page of results: the items on the page, the overall total reported by the producer,
 * and the page position and size.
 */
using System.Collections.Generic;
using System.Linq;

namespace Victoria.DelegateApp.Portable.Models.Common
{
    public class PagedResponse<T>
    {
        public List<T> Data { get; set; }
        public int Total { get; set; }
        public int Count
        {
            // Count is the number of items on this page, while Total is the overall count.
            // Enumerable.Count throws ArgumentNullException while Data is null.
            get { return Data.Count(); }
        }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
}
