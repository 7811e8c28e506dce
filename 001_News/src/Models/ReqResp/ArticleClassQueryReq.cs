/*
 * Filter for paged class queries, read from non-deleted ArticleClass rows.
 */
using Dapper.Contrib.Extensions;

namespace News.Models.ReqResp
{
    [Table("(select * from ArticleClass where isDeleted=0)T")]
    public class ArticleClassQueryReq
    {
        public string ClassName_li { get; set; }
    }
}
