/*
 * Serves the error page, marked never to be cached, tagged with the current activity id or else
 * the request's trace identifier.
 */
using Microsoft.AspNetCore.Mvc;
using News.Models;
using System.Diagnostics;

namespace News.Controllers
{
    public class HomeController : Controller
    {
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }
    }
}
