/*
 * Renders the article and article-class MVC pages through the test host and checks the HTML for
 * rows, filter results, paging buttons and edit forms. Classes and articles are written through
 * ArticleClassServ and ArticleServ straight into the database the host reads. Every value shares
 * one leading character, so the filters can pick out these rows. Get decodes HTML entities so
 * Chinese text can be searched as written.
 */
using Domain.DataEntiy;
using News.Models.Serv;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace News.Tests
{
    public class PageTests : IClassFixture<NewsFactory>
    {
        readonly NewsFactory _news;
        /// <summary>
        /// xUnit makes a new instance for every test, so both classes are added again before each
        /// test; the names repeat across tests but each instance has its own Ids.
        /// </summary>
        readonly ArticleClass _sport = new ArticleClass { ClassName = "页体育" };
        readonly ArticleClass _money = new ArticleClass { ClassName = "页财经" };

        public PageTests(NewsFactory news)
        {
            _news = news;
            new ArticleClassServ().Add(_sport, 0);
            new ArticleClassServ().Add(_money, 0);
        }

        async Task<string> Get(string url)
        {
            // The page's HTML encoding may write Chinese text as character references, so decoding
            // it first lets the asserts search plain text.
            return WebUtility.HtmlDecode(await _news.CreateClient().GetStringAsync(url));
        }

        long AddArticle(string title, ArticleClass articleClass, string source)
        {
            var article = new Article { Title = title, ClassID = articleClass.Id, Source = source, Author = "页作者" };
            // Add sets article.Id, which the info-page test then requests.
            new ArticleServ().Add(article, 0);
            return article.Id;
        }

        [Fact]
        public async Task ArticleClass_list_renders_rows_filters_and_pages()
        {
            var html = await Get("/NewsArticleClass/Index?query.ClassName_li=页");
            Assert.Contains("页体育", html);
            Assert.Contains("页财经", html);

            // The longer filter text matches only the sport class, and its row links to its own
            // info page by Id.
            html = await Get("/NewsArticleClass/Index?query.ClassName_li=页体");
            Assert.Contains($"/NewsArticleClass/Info?ID={_sport.Id}", html);
            Assert.DoesNotContain("页财经", html);

            // With one row per page, page 2 is expected to show its page label and buttons
            // submitting pageIndex 1 and 3.
            html = await Get("/NewsArticleClass/Index?query.ClassName_li=页&pageSize=1&pageIndex=2");
            Assert.Contains("第 2 页", html);
            Assert.Contains("<button name=\"pageIndex\" value=\"1\">上一页</button>", html);
            Assert.Contains("<button name=\"pageIndex\" value=\"3\">下一页</button>", html);
        }

        [Fact]
        public async Task ArticleClass_info_renders_the_row()
        {
            var html = await Get($"/NewsArticleClass/Info?ID={_sport.Id}");
            Assert.Contains($"value=\"{_sport.Id}\"", html);
            Assert.Contains("value=\"页体育\"", html);
            Assert.Contains("/api/NewsArticleClass/Modify", html);
        }

        [Fact]
        public async Task Article_list_renders_rows_and_filters()
        {
            AddArticle("页标题甲", _sport, "页新华社");
            AddArticle("页标题乙", _money, "页人民网");

            // The title filter matches both articles, and the class Id keeps only the sport one,
            // whose row also shows the joined class name.
            var html = await Get($"/NewsArticle/Index?query.Title_li=页标题&query.ClassID_eq={_sport.Id}");
            Assert.Contains("页标题甲", html);
            Assert.Contains("页体育", html);
            Assert.DoesNotContain("页标题乙", html);

            // Source_eq is an exact match on Source, so only the second article's row is shown.
            html = await Get("/NewsArticle/Index?query.Source_eq=页人民网");
            Assert.Contains("页标题乙", html);
            Assert.DoesNotContain("页标题甲", html);
        }

        [Fact]
        public async Task Article_info_renders_the_row_with_its_class_selected()
        {
            var id = AddArticle("页标题丙", _money, "页来源");
            var html = await Get($"/NewsArticle/Info?ID={id}");
            Assert.Contains("value=\"页标题丙\"", html);
            // The class dropdown marks the option holding the article's ClassID as selected.
            Assert.Contains($"<option value=\"{_money.Id}\" selected=\"selected\">页财经</option>", html);
            Assert.Contains("/api/NewsArticle/Modify", html);
        }
    }
}
