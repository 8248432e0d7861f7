// Stands in for the Webdiyer MvcPager package (namespace Webdiyer.WebControls.Mvc), which no
// registry here serves: only the paging the project's controllers call.
using System.Collections.Generic;
using System.Linq;

namespace Webdiyer.WebControls.Mvc
{
    /// <summary>
    /// One page of items, with the counts a view needs to draw the page links.
    /// </summary>
    public class PagedList<T> : List<T>
    {
        public PagedList(IEnumerable<T> items, int pageIndex, int pageSize, int totalItemCount)
            : base(items)
        {
            CurrentPageIndex = pageIndex;
            PageSize = pageSize;
            TotalItemCount = totalItemCount;
        }

        /// <summary>
        /// Index of this page, counted from 1.
        /// </summary>
        public int CurrentPageIndex { get; private set; }

        public int PageSize { get; private set; }

        /// <summary>
        /// Number of items on all pages together.
        /// </summary>
        public int TotalItemCount { get; private set; }

        public int TotalPageCount
        {
            get { return (TotalItemCount + PageSize - 1) / PageSize; }
        }
    }

    public static class PagerExtensions
    {
        /// <summary>
        /// Takes page pageIndex (from 1) of pageSize items; the count and the page are two queries
        /// run by the database.
        /// </summary>
        public static PagedList<T> ToPagedList<T>(this IQueryable<T> source, int pageIndex, int pageSize)
        {
            int total = source.Count();
            var items = source.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
            return new PagedList<T>(items, pageIndex, pageSize, total);
        }

        /// <summary>
        /// Takes page pageIndex (from 1) of pageSize items of an in-memory sequence.
        /// </summary>
        public static PagedList<T> ToPagedList<T>(this IEnumerable<T> source, int pageIndex, int pageSize)
        {
            var all = source.ToList();
            return new PagedList<T>(all.Skip((pageIndex - 1) * pageSize).Take(pageSize), pageIndex, pageSize, all.Count);
        }
    }
}
