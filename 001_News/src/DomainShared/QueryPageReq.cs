/*
 * Request and response envelopes for paged queries and single-value posts. A paged request
 * defaults to page 1 of 10 rows with an empty filter object of type T, and SimpleReq carries one
 * value under the form key data.
 */
using System.Collections.Generic;

namespace DomainShared
{
    public class QueryPageReq<T> where T : new()
    {
        public int pageIndex { get; set; } = 1;
        public int pageSize { get; set; } = 10;
        public T query { get; set; } = new T();
    }

    public class QueryPageResp<T>
    {
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
        public long total { get; set; }
        public List<T> data { get; set; }
    }

    public class SimpleReq<T>
    {
        public T data { get; set; }
    }
}
