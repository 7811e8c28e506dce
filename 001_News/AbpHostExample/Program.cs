// Example host: does the part of an ABP MVC host that News needs, since ABP's MVC host packages are
// not served here. It adds the ABP application with NewsModule, runs the IMvcBuilder pre-configure
// actions on its MVC builder as ABP's MVC module would, initializes the application and maps the
// default route.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using News;

var builder = WebApplication.CreateBuilder(args);
var abpApplication = builder.Services.AddApplication<NewsModule>();
builder.Services.ExecutePreConfiguredActions(builder.Services.AddControllersWithViews());

var app = builder.Build();
abpApplication.Initialize(app.Services);
app.UseRouting();
app.MapControllerRoute("default", "{controller=NewsArticleClass}/{action=Index}/{id?}");
app.Run();
