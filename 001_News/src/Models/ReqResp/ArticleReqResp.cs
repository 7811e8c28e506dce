/*
 * Filter and row types for paged article queries: the table attribute's subquery left-joins each
 * non-deleted article to its class, exposing ClassName as Class_Name.
 */
using Domain.DataEntiy;
using Dapper.Contrib.Extensions;

namespace News.Models.ReqResp
{
    [Table(@"(select a1.*,a2.ClassName Class_Name  from Article a1
left join ArticleClass a2 on a2.Id = a1.ClassID
where a1.isDeleted = 0)T")]
    public class ArticleQueryReq
    {
        public string Title_li { get; set; }
        public string ClassID_eq { get; set; }
        public string Source_eq { get; set; }
    }
    public class ArticleQueryResp : Article
    {
        public string Class_Name { get; set; }
    }
}
