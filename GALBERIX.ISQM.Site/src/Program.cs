/*
 * Starts the web site: Main builds the host from CreateHostBuilder and runs it until shutdown.
 * Kestrel takes its HTTPS certificate from a Base64 configuration value and omits the Server
 * header, and Startup configures the app. Configuration adds environment variables,
 * appsettings.json and, in local development, user secrets; elsewhere an interim build supplies
 * the Azure App Configuration endpoint for a required store with Key Vault references. Outside
 * local development, logs also go to Application Insights.
 */
using Azure.Identity;
using GALBERIX.ISQM.Core.Extensions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Security.Cryptography.X509Certificates;

namespace GALBERIX.ISQM.Site
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        /// <summary>
        /// Creates the host builder. https://aka.ms/dotnet-extensions-configuration
        /// </summary>
        /// <param name="args">The args.</param>
        /// <returns></returns>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args).ConfigureWebHostDefaults(webBuilder =>
            {
                webBuilder.UseKestrel((context, options) =>
                {
                    var certEncoded = context.Configuration["Application:SSL:Cert"];
                    // With no value, Kestrel keeps its default HTTPS certificate handling.
                    if (!string.IsNullOrEmpty(certEncoded))
                    {
                        // A value that is not valid Base64 makes FromBase64String throw a
                        // FormatException, which stops startup.
                        var certBytes = Convert.FromBase64String(certEncoded);
                        var sslCert = new X509Certificate2(certBytes);

                        if (sslCert != null)
                        {
                            options.ConfigureHttpsDefaults(httpsOptions =>
                            {
                                httpsOptions.ServerCertificate = sslCert;
                            });
                        }
                    }

                    options.AddServerHeader = false;
                });

                webBuilder.UseStartup<Startup>();
            })
            .ConfigureAppConfiguration((hostingContext, configBuilder) =>
            {
                // Later sources override earlier ones, so appsettings.json, added next, wins over
                // matching environment variables.
                configBuilder.AddEnvironmentVariables();
                configBuilder.AddJsonFile("appsettings.json");

                if (hostingContext.HostingEnvironment.IsLocalDev())
                {
                    configBuilder.AddUserSecrets<Startup>();
                }

                // Interim build, needed to read the endpoint before the App Configuration source
                // can be added.
                var builtConfig = configBuilder.Build();

                if (!hostingContext.HostingEnvironment.IsLocalDev())
                {
                    configBuilder.AddAzureAppConfiguration(options =>
                    {
                        options.Connect(new Uri(builtConfig["ISQM_APP_CONFIG_ENDPOINT"]), new DefaultAzureCredential()).ConfigureRefresh(refresh =>
                        {
                            // When the Sentinel key changes, all settings reload, checked at most
                            // every 30 seconds.
                            refresh.Register("Sentinel", refreshAll: true)
                                .SetCacheExpiration(TimeSpan.FromSeconds(30));
                        }).ConfigureKeyVault(kv =>
                        {
                            kv.SetCredential(new DefaultAzureCredential());
                        });
                    }, optional: false);
                }
            })
            .ConfigureLogging((hostingContext, logging) =>
            {
                if (!hostingContext.HostingEnvironment.IsLocalDev())
                {
                    logging.AddApplicationInsights(hostingContext.Configuration["ApplicationInsights:InstrumentationKey"]);
                    logging.AddFilter<Microsoft.Extensions.Logging.ApplicationInsights.ApplicationInsightsLoggerProvider>(string.Empty, LogLevel.Trace);
                    // Categories starting with Microsoft reach Application Insights only at
                    // Warning and above; others from Trace.
                    logging.AddFilter<Microsoft.Extensions.Logging.ApplicationInsights.ApplicationInsightsLoggerProvider>("Microsoft", LogLevel.Warning);
                }
            });
    }
}
