/*
 * Starts the web host. It first makes sure a data folder exists under the working directory and,
 * on first run, seeds data/config.json from config.json, so later starts keep the edited copy. It
 * then configures Serilog from the static Configuration, writing to the debug output, the console
 * and a daily rolling file under data/logs. The host adds data/config.json as a required
 * configuration source that reloads on change, and uses Startup for the web pipeline.
 */
using TORDALIN.Local.BLL.Helpers;
using TORDALIN.Local.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;
using System;
using System.Diagnostics;
using System.IO;


namespace TORDALIN.Local.Web
{
    public static class Program
    {
        /// <summary>
        /// Built from the working directory so Serilog can read it before the host exists. The
        /// environment-specific file defaults to Production when ASPNETCORE_ENVIRONMENT is unset,
        /// and environment variables override both files.
        /// </summary>
        public static IConfiguration Configuration { get; } = new ConfigurationBuilder()
          .SetBasePath(System.IO.Directory.GetCurrentDirectory())
          .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
          .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production"}.json", optional: true)
          .AddEnvironmentVariables()
          .Build();
        public static void Main(string[] args)
        {
            var folder = Path.Combine(System.IO.Directory.GetCurrentDirectory(), "data");// 程序发端发布根目录路径
            var file = Path.Combine(System.IO.Directory.GetCurrentDirectory(), "data/config.json");// 程序发端发布根目录路径
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            if (!System.IO.File.Exists(file))
            {
                // If config.json is missing from the working directory this throws, and because
                // the copy sits outside the try block, Main ends before logging is set up.
                System.IO.File.Copy(Path.Combine(System.IO.Directory.GetCurrentDirectory(), "config.json"), file);
            }
            Serilog.Log.Logger = new Serilog.LoggerConfiguration()
               .ReadFrom.Configuration(Configuration)
               .Enrich.FromLogContext()
               .WriteTo.Debug()
               .WriteTo.Console()
               .WriteTo.File("data/logs/log.txt", rollingInterval: Serilog.RollingInterval.Day)
               .CreateLogger();

            try
            {
                Serilog.Log.Information("Getting the motors running...");
                CreateHostBuilder(args).Build().Run();
            }
            catch (Exception ex)
            {
                // Failures during host build or run are logged as fatal and not rethrown.
                Serilog.Log.Fatal(ex, "Host terminated unexpectedly");
            }
            finally
            {
                // Flushes buffered log events, including a fatal one, before the process exits.
                Serilog.Log.CloseAndFlush();
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
              Host.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration(cfgBuilder =>
                {
                    var physicalProvider = new PhysicalFileProvider(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "data"));
                    // This source is required, so the host fails to build if data/config.json is
                    // absent; that is why Main copies the file in first.
                    cfgBuilder.AddJsonFile(physicalProvider, "config.json", optional: false, reloadOnChange: true);
                })
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();
                })
                .UseSerilog();

    }
}
