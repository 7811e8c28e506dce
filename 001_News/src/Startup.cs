/*
 * Configures MVC with two global filters and a Swagger document, then builds the request pipeline.
 * That pipeline serves static files, Swagger and conventionally routed controller pages.
 */
using DomainShared;
using DomainShared.Filter;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Models;
using System;

namespace News
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllersWithViews(options =>
            {
                // ExceptionFilter and LoggerFilter are added globally, so they run around every
                // action in both the API and page controllers.
                options.Filters.Add<ExceptionFilter>();
                options.Filters.Add<LoggerFilter>();
            });
            services.AddControllersWithViews();
            services.AddSwaggerGen(options =>
            {
                options.SwaggerDoc("v1", new OpenApiInfo { Title = "netCore API", Version = "v1" });
                // Returning true puts every action into the v1 document.
                options.DocInclusionPredicate((docName, description) => true);

                // Full type names keep schema IDs unique when types in different namespaces share
                // a short name.
                options.CustomSchemaIds(type => type.FullName);
            });


        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                app.UseExceptionHandler("/Home/Error");
                // The default HSTS value is 30 days. You may want to change this for production scenarios, see https://aka.ms/aspnetcore-hsts.
                app.UseHsts();
            }
            app.UseHttpsRedirection();
            app.UseStaticFiles();

            // UseRouting must come before UseAuthorization and UseEndpoints so the matched
            // endpoint is known when authorization and dispatch run.
            app.UseRouting();

            app.UseAuthorization();

            app.UseSwagger();

            // Enable middleware to serve swagger-ui (HTML, JS, CSS etc.), 
            // specifying the Swagger JSON endpoint.
            app.UseSwaggerUI(c =>
            {
                // The v1 segment of this URL must match the SwaggerDoc name registered in
                // ConfigureServices.
                c.SwaggerEndpoint("/swagger/v1/swagger.json", "Web App News");
                //路径配置，设置为空，表示直接在根域名访问该页面
                c.RoutePrefix = string.Empty;
            });
            app.UseEndpoints(endpoints =>
            {
                // Paths without a controller or action fall through to NewsArticleClass/Index; the
                // API controllers use their own attribute routes instead.
                endpoints.MapControllerRoute(
                    name: "default",
                    pattern: "{controller=NewsArticleClass}/{action=Index}/{id?}");
            });
        }
    }
}
