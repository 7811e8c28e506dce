/*
 * Exposes form-posted create, update and soft-delete endpoints for article classes under
 * api/NewsArticleClass/{action}. Each one builds a fresh ArticleClassServ for the request and
 * returns its boolean result. Missing or already-deleted rows make the service raise ApiException.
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
    public class NewsArticleClassController : ControllerBase
    {
        [HttpPost]
        public bool Add([FromForm]ArticleClass req)
        {
            return new ArticleClassServ().Add(req, 0);
        }
        [HttpPost]
        public bool Modify([FromForm] ArticleClass req)
        {
            return new ArticleClassServ().Modify(req);
        }

        [HttpPost]
        public bool Delete([FromForm] SimpleReq<long> req)
        {
            return new ArticleClassServ().Delete(req.data);
        }
    }
}
