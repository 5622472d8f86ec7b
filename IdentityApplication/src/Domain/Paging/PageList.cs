namespace Identity.Domain.Paging.Shared
{
    /// <summary>
    /// One page of a query, with the size of the whole query.
    /// </summary>
    public class PageList<T> : List<T>
    {
        public int TotalCount { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }

        public PageList(List<T> items, int count, int pageNumber, int pageSize)
        {
            TotalCount = count;
            CurrentPage = pageNumber;
            PageSize = pageSize;
            AddRange(items);
        }

        /// <summary>
        /// The whole query as a single page.
        /// </summary>
        public static PageList<T> ToPageList(IQueryable<T> source)
        {
            var items = source.ToList();
            return new PageList<T>(items, items.Count, 1, items.Count);
        }

        public static PageList<T> ToPageList(IQueryable<T> source, int pageNumber, int pageSize)
        {
            var count = source.Count();
            var items = source.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
            return new PageList<T>(items, count, pageNumber, pageSize);
        }
    }
}
