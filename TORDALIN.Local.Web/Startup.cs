/*
 * Sets up the web host by registering the database context, controllers with localized validation
 * responses, versioned Swagger documents, SignalR, caching, a Quartz scheduler and the MQTT
 * service, then building the request pipeline. At pipeline setup the database is migrated first.
 * Requests under /api then pass through a de-chunking middleware, and all requests go through
 * routing, CORS, site-user validation and static files before the controllers and the /realtime
 * hub are mapped. The configuration passed to the constructor picks the database and the outside
 * URLs.
 */
using GW.Basic;
using TORDALIN.Local.BLL;
using TORDALIN.Local.BLL.Cache;
using TORDALIN.Local.BLL.Helpers;
using TORDALIN.Local.BLL.Hubs;
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.Models;
using TORDALIN.Local.Web;
using TORDALIN.Local.Web.AutoMapper;
using TORDALIN.Local.Web.Base;
using TORDALIN.Local.Web.Tasks.Jobs;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.Versioning;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Quartz.Impl.AdoJobStore;
using MQTTnet.AspNetCore;
using MQTTnet.AspNetCore.AttributeRouting;
using Quartz;
using Quartz.AspNetCore;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORDALIN.Local.Web
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }
        public IConfiguration Configuration { get; }

        /// <summary>
        /// Replaces the default invalid-model response: each field keeps only messages that begin
        /// with "validate.", translated through LanguageService. For example, Name:
        /// ["validate.required", "bad value"] gives Name: [the translation of validate.required],
        /// and that translation also becomes the Message; a field with no such key gets an empty
        /// list.
        /// </summary>
        private IActionResult ResponseInvalidModel(ActionContext context)
        {
            var ls = context.HttpContext.RequestServices.GetService<LanguageService>();

            var problemDetails = new ValidationProblemDetails(context.ModelState);
            var errors = new Dictionary<string, List<string>>();

            //Test Result Error Message
            var resultErrorMsg = "";
            foreach (var item in problemDetails.Errors)
            {
                List<string> msgs = new List<string>();

                foreach (var msg in item.Value)
                {
                    if (msg.StartsWith("validate.", StringComparison.CurrentCulture))
                    {
                        msgs.Add(ls.GetString(msg));
                    }
                    // This check sits inside the inner loop, so the first translated message
                    // across all fields wins; if there is none, the generic English text below is
                    // used.
                    if (string.IsNullOrEmpty(resultErrorMsg) && msgs.Count > 0)
                    {
                        resultErrorMsg = msgs[0];
                    }
                }
                errors.Add(item.Key, msgs);
            }
            if (string.IsNullOrEmpty(resultErrorMsg))
            {
                resultErrorMsg = "One or more validation errors occurred.";
            }

            return new JsonResult(new Result<Dictionary<string, List<string>>>
            {
                Message = resultErrorMsg,
                Successful = false,
                Data = errors
            });
        }
        private void ConfigureDbContext(DbContextOptionsBuilder options)
        {
            // The match on "MySQL" is exact and case-sensitive, so any other or missing DBType
            // falls back to SQLite. AutoDetect contacts the server to read its version, so MySQL
            // must be reachable when the context is configured.
            if (Configuration.GetValue<string>("DBType") == "MySQL")
            {
                var connectionString = Configuration.GetConnectionString("MySqlConnectionString");
                // Each provider uses its own migrations assembly, so migrations made for one
                // database are not applied to the other. Both providers split queries that include
                // several collections into separate queries.
                options.UseMySql(connectionString, ServerVersion.AutoDetect(connectionString), builder => builder.UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery).MigrationsAssembly("TORDALIN.Local.Migrations.MySql"));
                return;
            }
            options.UseSqlite(Configuration.GetConnectionString("SqlLiteConnectionString"), builder => builder.UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery).MigrationsAssembly("TORDALIN.Local.Models"));
        }
        private void ConfigureApiBehavior(ApiBehaviorOptions setup)
        {
            setup.InvalidModelStateResponseFactory = ResponseInvalidModel;
        }

        /// <summary>
        /// Registers the program's services; the database and everything the MQTT broker's
        /// validator needs come before ConfigueMyService, which builds a provider from them.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            // Configured URLs replace the helpers' built-in defaults only when the keys are
            // present.
            PVOutputHelper.UrlRoot = Configuration.GetValue<string>("PVOutputUrl") ?? PVOutputHelper.UrlRoot;
            CloudHelper.CloudUrlRoot = Configuration.GetValue<string>("CloudUrl") ?? CloudHelper.CloudUrlRoot;

            services.AddDbContext<MyContext>(ConfigureDbContext);
            services.AddControllers().ConfigureApiBehaviorOptions(ConfigureApiBehavior);
            services.AddApiVersioning(options =>
            {
                options.DefaultApiVersion = new ApiVersion(1, 0);
                options.AssumeDefaultVersionWhenUnspecified = true;
            });
            services.AddVersionedApiExplorer(options =>
            {
                // Group names become "v1", "v1.1" and so on, and ConfigSwagger uses them in the
                // document and UI paths.
                options.GroupNameFormat = "'v'VVV";
                options.SubstituteApiVersionInUrl = true;
            });
            services.AddTransient<IConfigureOptions<SwaggerGenOptions>, ConfigureSwaggerOptions>();
            services.AddSwaggerGen();
            services.AddSignalR();
            services.AddAutoMapper(typeof(AutomapperConfig));
            services.AddMemoryCache();
            services.AddHttpContextAccessor();
            services.Configure<AppConfig>(Configuration.GetSection(nameof(AppConfig)));
            ConfigueMyService(services);
        }

        static void ConfigueMyService(IServiceCollection services)
        {
            services.TryAddSingleton<MyCacheContainer>();
            services.AddRepositoryService();

            services.AddQuartz(q =>
            {
                // Lets Quartz build PVOutPutJob through dependency injection, which is how the job
                // receives its MyContext.
                q.UseMicrosoftDependencyInjectionJobFactory();
                q.ScheduleJob<PVOutPutJob>(trigger =>
                {
                    // The job first fires on the next even second at least one second from now,
                    // then every two minutes through the day.
                    trigger.WithIdentity("PVOutPut")
                    .StartAt(DateBuilder.EvenSecondDate(DateTimeOffset.UtcNow.AddSeconds(1)))
                    .WithDailyTimeIntervalSchedule(x => x.WithInterval(2, IntervalUnit.Minute));
                });
            });
            services.AddQuartzServer(options =>
            {
                // when shutting down we want jobs to complete gracefully
                options.WaitForJobsToComplete = true;
            });
            services.AddMyMqttService();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public static void Configure(IApplicationBuilder app, IWebHostEnvironment env, IApiVersionDescriptionProvider provider)
        {
            if (app != null)
            {
                // Migrations run before any middleware is added, so the schema is current before
                // the first request is handled.
                UpdateDatabase(app);
            }
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            // Meters read the API's answers and cannot take chunked bodies; SignalR streams stay
            // outside.
            app.UseWhen(context => context.Request.Path.StartsWithSegments("/api"), api => api.UseMiddleware<DeChunkerMiddleware>());
            // Middleware runs in registration order, so routing is resolved before CORS and
            // site-user validation, and the endpoints run only after all of them.
            app.UseRouting();
            app.UseCors();
            app.UseSiteUserValidate();
            app.UseDefaultFiles();
            app.UseStaticFiles(new StaticFileOptions
            {
                OnPrepareResponse = ctx =>
                 {
                     // Clients and proxies may cache static files for 18000 seconds, which is five
                     // hours.
                     ctx.Context.Response.Headers.Append("Cache-Control", "public, max-age=18000");
                 }
            });
            ConfigSwagger(app, provider);

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                endpoints.MapHub<DataHub>("/realtime");
            });
        }

        private static void ConfigSwagger(IApplicationBuilder app, IApiVersionDescriptionProvider provider)
        {
            // Documents are served at /docs/{group}/api.json, for example /docs/v1/api.json, which
            // matches the endpoints registered for the UI below.
            app.UseSwagger(c => c.RouteTemplate = "/docs/{documentname}/api.json");
            app.UseSwaggerUI(options =>
            {
                //route prefix:http://localhost:8081/docs/index.html
                foreach (var description in provider.ApiVersionDescriptions)
                {
                    // Adds one UI entry per discovered API version, labelled with the upper-cased
                    // group name, such as V1.
                    options.SwaggerEndpoint($"/docs/{description.GroupName}/api.json", $"{description.GroupName.ToUpperInvariant()}");
                }
                options.DocumentTitle = "TORDALIN Documents";
                options.InjectStylesheet("/docs/custom.css", "screen");
                options.RoutePrefix = "docs";
            });
        }

        public static void UpdateDatabase(IApplicationBuilder app)
        {
            // AddDbContext registers MyContext as scoped, so a scope is created to resolve it
            // outside a request. Migrate then applies any pending migrations for the configured
            // provider.
            using (var serviceScope = app.ApplicationServices.GetRequiredService<IServiceScopeFactory>().CreateScope())
            {
                using (var context = serviceScope.ServiceProvider.GetService<MyContext>())
                {
                    context.Database.Migrate();
                }
            }
        }
    }
}
