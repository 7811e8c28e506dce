/*
 * Builds NewsModule as an ABP application in a bare service collection, with no web host. It then
 * checks what the module adds to MVC: the application part manager must find its API and page
 * controllers, and the ABP virtual file system must serve its index view. Telemetry is switched
 * off through the environment before the application is created.
 */
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Reflection;
using Volo.Abp;
using Volo.Abp.VirtualFileSystem;
using Xunit;

namespace News.Tests
{
    public class NewsModuleTests
    {
        [Fact]
        public void NewsModule_adds_its_controllers_and_embedded_views_to_the_abp_application()
        {
            Environment.SetEnvironmentVariable("Abp__Telemetry__IsEnabled", "false");
            var services = new ServiceCollection();
            using var application = services.AddApplication<NewsModule>();
            var mvcBuilder = services.AddControllersWithViews();
            // Applies to the MVC builder whatever the modules pre-configured for it, before the
            // part manager is read below.
            services.ExecutePreConfiguredActions(mvcBuilder);
            application.Initialize(services.BuildServiceProvider());

            var controllers = new ControllerFeature();
            // Fills the controller list from every application part the builder now holds.
            mvcBuilder.PartManager.PopulateFeature(controllers);
            Assert.Contains(typeof(Api.NewsArticleClassController).GetTypeInfo(), controllers.Controllers);
            Assert.Contains(typeof(Controllers.NewsArticleController).GetTypeInfo(), controllers.Controllers);

            var fileSets = application.ServiceProvider.GetRequiredService<IOptions<AbpVirtualFileSystemOptions>>().Value.FileSets;
            Assert.Contains(fileSets, files => files.GetFileInfo("Views/NewsArticle/Index.cshtml").Exists);
        }
    }
}
