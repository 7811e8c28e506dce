/*
 * Renders the article admin pages, with both actions putting the non-deleted class list into
 * ViewData["classes"] beside their model. Index pages ArticleQueryResp rows that carry each
 * article's class name, and Info loads one article.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Domain.DataEntiy;
using DomainShared;
using News.Models.ReqResp;
using News.Models.Serv;

namespace News.Controllers
{
    public class NewsArticleController : Controller
    {
        private readonly ILogger<NewsArticleController> _logger;

        public NewsArticleController(ILogger<NewsArticleController> logger)
        {
            _logger = logger;
        }
        public IActionResult Index(QueryPageReq<ArticleQueryReq> data)
        {
            ViewData["classes"] = new ArticleClassServ().GetList();
            var resp = new ArticleServ().QuerysPage<ArticleQueryResp, ArticleQueryReq>(data);
            return View(resp);
        }

        public IActionResult Info(long ID)
        {
            Article mode = new Article();
            // An ID of 0 or less leaves a new, empty Article for creation.
            if (ID > 0)
                mode = new ArticleServ().Get(ID);

            ViewData["classes"] = new ArticleClassServ().GetList();
            return View(mode);
        }
    }
}
