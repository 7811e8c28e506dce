/*
 * Renders the article-class admin pages through conventional routing: Index shows a paged list
 * filtered by ArticleClassQueryReq, whose table attribute limits rows to non-deleted ones, and
 * Info shows one class.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Domain.DataEntiy;
using DomainShared;
using News.Models.ReqResp;
using News.Models.Serv;

namespace News.Controllers
{
    public class NewsArticleClassController : Controller
    {
        private readonly ILogger<NewsArticleClassController> _logger;

        public NewsArticleClassController(ILogger<NewsArticleClassController> logger)
        {
            _logger = logger;
        }
        public IActionResult Index(QueryPageReq<ArticleClassQueryReq> data)
        {
            var resp = new ArticleClassServ().QuerysPage<ArticleClass, ArticleClassQueryReq>(data);
            return View(resp);
        }

        public IActionResult Info(long ID)
        {
            ArticleClass mode = new ArticleClass();
            // An ID of 0 or less yields an empty ArticleClass, so the view opens as a blank form.
            if (ID > 0)
                mode = new ArticleClassServ().Get(ID);

            return View(mode);
        }
    }
}
