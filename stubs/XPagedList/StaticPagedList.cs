// Stand-in for the X.PagedList package (not served here): one page of a longer list, with the
// paging figures worked out from page number, page size and the count of all items.
using System.Collections;

namespace X.PagedList
{
    /// <summary>The items of one page and where that page stands among all pages.</summary>
    public interface IPagedList<out T> : IEnumerable<T>
    {
        /// <summary>Number of this page, from 1.</summary>
        int PageNumber { get; }

        int PageSize { get; }

        int PageCount { get; }

        /// <summary>Count of the items on all pages.</summary>
        int TotalItemCount { get; }

        bool HasPreviousPage { get; }

        bool HasNextPage { get; }

        bool IsFirstPage { get; }

        bool IsLastPage { get; }

        /// <summary>Count of the items on this page.</summary>
        int Count { get; }

        T this[int index] { get; }
    }

    /// <summary>A page whose items were already cut out by the caller (e.g. by the database).</summary>
    public class StaticPagedList<T> : IPagedList<T>
    {
        private readonly List<T> subset;

        public StaticPagedList(IEnumerable<T> subset, int pageNumber, int pageSize, int totalItemCount)
        {
            if (pageNumber < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(pageNumber), pageNumber, "PageNumber cannot be below 1.");
            }
            if (pageSize < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(pageSize), pageSize, "PageSize cannot be less than 1.");
            }
            this.subset = subset?.ToList() ?? new List<T>();
            PageNumber = pageNumber;
            PageSize = pageSize;
            TotalItemCount = Math.Max(totalItemCount, 0);
            PageCount = (TotalItemCount + pageSize - 1) / pageSize;
        }

        public int PageNumber { get; }

        public int PageSize { get; }

        public int PageCount { get; }

        public int TotalItemCount { get; }

        public bool HasPreviousPage => PageNumber > 1;

        public bool HasNextPage => PageNumber < PageCount;

        public bool IsFirstPage => PageNumber == 1;

        public bool IsLastPage => PageNumber >= PageCount;

        public int Count => subset.Count;

        public T this[int index] => subset[index];

        public IEnumerator<T> GetEnumerator() => subset.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
