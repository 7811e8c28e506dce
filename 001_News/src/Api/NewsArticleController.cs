/*
 * Mirrors the article-class API for articles: Add, Modify and Delete read form fields, hand them
 * to a new ArticleServ and return whether the row was written.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Domain.DataEntiy;
using DomainShared;
using News.Models.Serv;
using News.Models.ReqResp;

namespace News.Api
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class NewsArticleController : ControllerBase
    {
        [HttpPost]
        public bool Add([FromForm]Article req)
        {
            // The creator ID is fixed at 0 here.
            return new ArticleServ().Add(req, 0);
        }
        [HttpPost]
        public bool Modify([FromForm] Article req)
        {
            return new ArticleServ().Modify(req);
        }

        [HttpPost]
        public bool Delete([FromForm] SimpleReq<long> req)
        {
            return new ArticleServ().Delete(req.data);
        }
    }
}
