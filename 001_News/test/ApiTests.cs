/*
 * Integration tests that post forms to the article and article-class API through the test host.
 * They check both the reply text and the rows left in the news_test database, which the shared
 * NewsFactory fixture reads through its own connection. One test swaps in fake logging to find
 * LoggerFilter's entry, and another calls ArticleClassServ and ArticleServ directly to check paged
 * filtering by the _li and _eq query fields.
 */
using Dapper;
using Domain.DataEntiy;
using DomainShared;
using DomainShared.Filter;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Testing;
using News.Models.ReqResp;
using News.Models.Serv;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace News.Tests
{
    public class ApiTests : IClassFixture<NewsFactory>
    {
        readonly NewsFactory _news;

        public ApiTests(NewsFactory news)
        {
            _news = news;
        }

        [Fact]
        public async Task ArticleClass_is_added_modified_and_deleted()
        {
            // A successful call replies with the bare text true, so the new row's Id has to be
            // read back by its class name.
            Assert.Equal("true", await _news.Post("/api/NewsArticleClass/Add", "ClassName", "体育"));
            var id = _news.Db.ExecuteScalar<long>("select Id from ArticleClass where ClassName='体育'");

            Assert.Equal("true", await _news.Post("/api/NewsArticleClass/Modify", "Id", id.ToString(), "ClassName", "财经"));
            Assert.Equal("财经", _news.Db.ExecuteScalar<string>("select ClassName from ArticleClass where Id=@id", new { id }));

            // Delete takes the id under the form key data and only flags the row, so the select
            // below still finds it, with IsDeleted set.
            Assert.Equal("true", await _news.Post("/api/NewsArticleClass/Delete", "data", id.ToString()));
            Assert.True(_news.Db.ExecuteScalar<bool>("select IsDeleted from ArticleClass where Id=@id", new { id }));
            // A flagged row counts as missing: Modify and a second Delete both get the same error
            // text instead of true.
            Assert.Equal("数据不存在", await _news.Post("/api/NewsArticleClass/Modify", "Id", id.ToString(), "ClassName", "x"));
            Assert.Equal("数据不存在", await _news.Post("/api/NewsArticleClass/Delete", "data", id.ToString()));
        }

        [Fact]
        public async Task Article_is_added_modified_and_deleted()
        {
            Assert.Equal("true", await _news.Post("/api/NewsArticle/Add", "ClassID", "1", "Title", "旧标题", "Sort", "3"));
            var id = _news.Db.ExecuteScalar<long>("select Id from Article where Title='旧标题'");

            // Every editable column gets a new value, so the tuple comparison below shows that
            // Modify writes each of them.
            Assert.Equal("true", await _news.Post("/api/NewsArticle/Modify", "Id", id.ToString(), "ClassID", "2", "Title", "新标题",
                "SubTitle", "副", "Author", "王", "Source", "新华社", "ImgUrl", "/a.png", "Detail", "正文", "IsPublish", "true", "Sort", "5"));
            var row = _news.Db.QuerySingle<Article>("select * from Article where Id=@id", new { id });
            Assert.Equal(("新标题", "副", 2L, "王", "新华社", "/a.png", "正文", true, 5),
                (row.Title, row.SubTitle, row.ClassID, row.Author, row.Source, row.ImgUrl, row.Detail, row.IsPublish, row.Sort));

            Assert.Equal("true", await _news.Post("/api/NewsArticle/Delete", "data", id.ToString()));
            Assert.Equal("数据不存在", await _news.Post("/api/NewsArticle/Delete", "data", id.ToString()));
            // Modify on Id 0 gets the same missing-row reply.
            Assert.Equal("数据不存在", await _news.Post("/api/NewsArticle/Modify", "Id", "0", "Title", "x"));
        }

        [Fact]
        public async Task LoggerFilter_logs_each_action_with_its_arguments()
        {
            // WithWebHostBuilder builds a second host whose logs go to a FakeLogCollector; the
            // using statement shuts that host down at the end of the test.
            using var logged = _news.WithWebHostBuilder(host => host.ConfigureServices(services => services.AddFakeLogging()));
            await logged.CreateClient().PostAsync("/api/NewsArticle/Delete", new System.Net.Http.FormUrlEncodedContent(new[] { KeyValuePair.Create("data", "0") }));
            // Arguments are logged as JSON keyed by parameter name, so the action's req argument
            // appears as {"req":{"data":0}}, with the posted 0 unquoted because it was bound as a
            // number.
            Assert.Contains(logged.Services.GetRequiredService<FakeLogCollector>().GetSnapshot(), log => log.Category == typeof(LoggerFilter).FullName
                && log.Message.Contains("News.Api.NewsArticleController.Delete") && log.Message.Contains("{\"req\":{\"data\":0}}"));
        }

        [Fact]
        public void QuerysPage_filters_by_li_and_eq_and_pages()
        {
            // Calls the services directly, without the web host; Add fills in the new entity's Id,
            // and the articles below use it as their ClassID.
            var classes = new ArticleClassServ();
            var sport = new ArticleClass { ClassName = "QP体育" };
            classes.Add(sport, 0);
            classes.Add(new ArticleClass { ClassName = "QP财经" }, 0);
            var articles = new ArticleServ();
            for (int i = 0; i < 5; i++)
                articles.Add(new Article { ClassID = sport.Id, Title = "QP新闻" + i, Source = i < 2 ? "新华社" : "人民网" }, 0);

            // ClassName_li matches any name containing the text, so both QP classes count; the
            // total of 2 holds only if no other class name contains QP.
            var page = classes.QuerysPage<ArticleClass, ArticleClassQueryReq>(new QueryPageReq<ArticleClassQueryReq> { query = { ClassName_li = "QP" } });
            Assert.Equal(2, page.total);

            // Both filters apply together. Page 2 with a page size of 2 skips the first two of the
            // five matches, so with the rows in insertion order it holds titles 2 and 3, while
            // total still counts all five.
            var req = new QueryPageReq<ArticleQueryReq> { pageIndex = 2, pageSize = 2, query = { ClassID_eq = sport.Id.ToString(), Title_li = "新闻" } };
            var resp = articles.QuerysPage<ArticleQueryResp, ArticleQueryReq>(req);
            Assert.Equal(5, resp.total);
            Assert.Equal(new[] { "QP新闻2", "QP新闻3" }, resp.data.ConvertAll(a => a.Title));
            // Each result carries the name of its class, joined in from ArticleClass as
            // Class_Name.
            Assert.All(resp.data, a => Assert.Equal("QP体育", a.Class_Name));

            // Source_eq narrows the same query further, leaving only the two articles from the
            // first source.
            req.query.Source_eq = "新华社";
            Assert.Equal(2, articles.QuerysPage<ArticleQueryResp, ArticleQueryReq>(req).total);
        }
    }
}
