using AutoMapper;
using Dapper;
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Core.DataProtection;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Resources;
using GALBERIX.ISQM.Core.Services.Cache;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Core.Services.SQL;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Filters;
using GALBERIX.ISQM.Site.Services;
using GALBERIX.ISQM.Site.Swagger;
using Hangfire;
using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Microsoft.ApplicationInsights.DependencyCollector;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Identity.Web;
using Microsoft.SqlServer.Dac;
using Newtonsoft.Json;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace GALBERIX.ISQM.Site
{
  public class Startup
  {
    public Startup(IConfiguration configuration)
    {
      #if !DEBUG
        if(configuration["Application:Default:AppConfigInfo"] != string.Empty)
          configuration = configuration.Setup(configuration["Application:Default:AppConfigInfo"]);
      #endif
      Configuration = configuration;
    }

    public IConfiguration Configuration { get; }

    public void ConfigureServices(IServiceCollection services)
    {
      string applicationConnectionString = GenericConnectionStringBuilder.GetConnectionString(Configuration["Application:SQL:Server"],
                                                                                              Configuration["Application:SQL:ApplicationDatabase"],
                                                                                              Configuration["Application:SQL:Username"],
                                                                                              Configuration["Application:SQL:Password"]);

      #region Dacpac

      using (var sqlConnection = new SqlConnection(applicationConnectionString))
      {
        sqlConnection.Open();
        string sqlStatement = @"
                    SELECT count(*)
                    FROM INFORMATION_SCHEMA.TABLES 
                    WHERE TABLE_SCHEMA = 'dbo' 
                    AND  TABLE_NAME = 'ApplicationPermission'
                ";

        SqlCommand command = new SqlCommand(sqlStatement, sqlConnection);
        int tableExists = (int)command.ExecuteScalar();

        if (tableExists  == 0)
        {
          //services applies necessary table creation or updates
          DacServices dacServices = new DacServices(applicationConnectionString);
          using (var stream = typeof(Startup).Assembly.GetManifestResourceStream("GT.ISQM.Site.Resources.GT.ISQM.Database.dacpac"))
          {
            var dacpac = DacPackage.Load(stream);
            dacServices.Deploy(dacpac, Configuration["Application:SQL:ApplicationDatabase"], true);
          }
        }
        else
          System.Diagnostics.Debug.WriteLine("Database Initialized");
      }
      #endregion

      // Allow app insights
      services.AddApplicationInsightsTelemetry(Configuration);

      // Configure CookiePolicy
      services.Configure<Microsoft.AspNetCore.Builder.CookiePolicyOptions>(options =>
      {
        options.CheckConsentNeeded = context => true;
        options.MinimumSameSitePolicy = SameSiteMode.Lax;
        options.HandleSameSiteCookieCompatibility();
      });

      // Allow options 
      services.AddOptions();

      // Graph Scopes
      var initialScopes = Configuration.GetValue<string>("GraphApi:Scopes")?.Split(' ');

      // Map Identity from Azure AD
      services.AddAuthentication("OpenIdConnect")
          .AddMicrosoftIdentityWebApp(identityOptions =>
          {
            Configuration.Bind("AzureAd", identityOptions);

            // Save the clientID to the user's cookies
            var existingHandler = identityOptions.Events.OnTokenValidated;
            identityOptions.Events.OnTokenValidated = async context =>
            {
              if (existingHandler != null)
                await existingHandler(context);
              
              var cache = context.HttpContext.RequestServices.GetRequiredService<ICache>();

              string userID = context.Principal.Claims.First(x => x.Type == "http://schemas.microsoft.com/identity/claims/objectidentifier").Value;
              string cacheKey = "DeviceLoginID_" + userID;

              // Get or create the clientID in the cookies
              string userGuid = Guid.NewGuid().ToString();
            
              // Save the clientID to the user's cookies
              context.Response.Cookies.Append("DeviceLoginID", userGuid, new CookieOptions()
              {
                HttpOnly = false,
                Expires = DateTime.Now.AddDays(365),
                IsEssential = true,
                Secure = true,
                SameSite = SameSiteMode.Lax
              });

              await cache.Set(cacheKey, userGuid, TimeSpan.FromDays(365));

              #region User Language

              var cultureCookieExists = !string.IsNullOrWhiteSpace(context.Response.Headers.FirstOrDefault(header => header.Key == Microsoft.AspNetCore.Localization.CookieRequestCultureProvider.DefaultCookieName).Key);
              if (!cultureCookieExists)
              {
                var requestCultureFeature = context.Response.HttpContext.Features.Get<IRequestCultureFeature>();
                CultureInfo culture = requestCultureFeature.RequestCulture.Culture;
                context.Response.Cookies.Append(Microsoft.AspNetCore.Localization.CookieRequestCultureProvider.DefaultCookieName, Microsoft.AspNetCore.Localization.CookieRequestCultureProvider.MakeCookieValue(new Microsoft.AspNetCore.Localization.RequestCulture(culture)), new CookieOptions { Expires = DateTimeOffset.UtcNow.AddDays(1), IsEssential = true, Secure = true, SameSite = SameSiteMode.Lax });
              }

              #endregion

              try
              {
                await using (var db = new SqlConnection(applicationConnectionString))
                {
                  var result = await db.QuerySingleAsync<int>(@"SELECT COUNT(*) FROM ApplicationPermission");
                  if (result == 0)
                  {
                    //if the tables is empty, make the user an admin
                    var currentDateTime = DateTime.Now.ToUniversalTime();
                    var parameters = new
                    {
                      Id = Guid.NewGuid(),
                      UserId = userID,
                      RoleId = Roles.ApplicationAdministrator,
                      DisplayName = context.Principal.Claims.First(x => x.Type == "name").Value,
                      Email = context.Principal.Claims.First(x => x.Type == "preferred_username").Value,
                      CreatedById = userID,
                      CreatedDate = currentDateTime,
                      LastModifiedById = userID,
                      LastModifiedByDate = currentDateTime,
                      IsDeleted = 0,
                      LastLoginDate = currentDateTime
                    };
                    await db.ExecuteAsync(@"
                                        INSERT INTO[dbo].[ApplicationPermission]
                                            ([ID],[UserId],[RoleId],[DisplayName],[Email],[CreatedByID],[CreatedDate],[LastModifiedByID],[LastModifiedDate],[IsDeleted],[LastLoginDate])
                                        VALUES
                                            (@ID,@UserID,@RoleID,@DisplayName,@Email,@CreatedByID,@CreatedDate,@LastModifiedByID,@LastModifiedByDate,@IsDeleted,@LastLoginDate)
                                    ", parameters); 
                  }
                  else
                  {
                    await db.ExecuteAsync("UPDATE ApplicationPermission SET LastLoginDate=@currentDateTime WHERE UserId=@userID", new { userID, currentDateTime = DateTime.Now.ToUniversalTime() });
                  }
                }
              }
              catch (Exception exception)
              {
                Console.WriteLine(exception);
              }

              return;
            };

            var redirectToIdpHandler = identityOptions.Events.OnRedirectToIdentityProvider;
            identityOptions.Events.OnRedirectToIdentityProvider = async context =>
            {
              await redirectToIdpHandler(context);

              if (context.ProtocolMessage?.RedirectUri?.StartsWith("http://") == true)
              {
                context.ProtocolMessage.RedirectUri = context.ProtocolMessage.RedirectUri.Replace("http://", "https://");
              }
            };

            var redirectToIdpForSignOutHandler = identityOptions.Events.OnRedirectToIdentityProviderForSignOut;
            identityOptions.Events.OnRedirectToIdentityProviderForSignOut = async context =>
            {
              await redirectToIdpForSignOutHandler(context);

              if (context.ProtocolMessage?.PostLogoutRedirectUri?.StartsWith("http://") == true)
              {
                context.ProtocolMessage.PostLogoutRedirectUri = context.ProtocolMessage.PostLogoutRedirectUri.Replace("http://", "https://");
              }
            };
          },
              cookieOptions =>
              {
                Configuration.Bind("AzureAd", cookieOptions);
                double idleTimeoutInMinutes = double.Parse(Configuration["Application:Authentication:IdleTimeoutMinutes"]);
                cookieOptions.ExpireTimeSpan = TimeSpan.FromMinutes(idleTimeoutInMinutes);
              }, "OpenIdConnect", "Cookies", false, null)
              .EnableTokenAcquisitionToCallDownstreamApi(initialScopes)
              .AddMicrosoftGraph(Configuration.GetSection("GraphApi"))
              .AddDistributedTokenCaches();

      services.AddDistributedSqlServerCache(options =>
      {
        options.ConnectionString = applicationConnectionString;
        options.SchemaName = "dbo";
        options.TableName = "DistributedCache";
      });

      // Data Protection DB
      services.AddDbContext<DataProtectionKeysContext>(options => options.UseSqlServer(applicationConnectionString), contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);
      services.AddDataProtection().PersistKeysToDbContext<DataProtectionKeysContext>();

      // Localization
      services.AddLocalization();
      services.Configure<RequestLocalizationOptions>(localizationOptions =>
      {
        List<CultureInfo> supportedCultures = new List<CultureInfo>
        {
          new CultureInfo("en"),
          new CultureInfo("es"),
        };
        localizationOptions.DefaultRequestCulture = new Microsoft.AspNetCore.Localization.RequestCulture("en");
        localizationOptions.SupportedCultures = supportedCultures;
        localizationOptions.SupportedUICultures = supportedCultures;

        localizationOptions.RequestCultureProviders = new List<Microsoft.AspNetCore.Localization.IRequestCultureProvider>
        {
          new Microsoft.AspNetCore.Localization.QueryStringRequestCultureProvider(),
          new Microsoft.AspNetCore.Localization.CookieRequestCultureProvider()
        };
      });

      // ISQM Security Filter
      services.AddMvc(config => config.Filters.Add(new ModelValidationAttribute()))
              .AddViewLocalization(LanguageViewLocationExpanderFormat.Suffix)
              .AddNewtonsoftJson(options =>
              {
                options.SerializerSettings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
                options.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
              });

      //Documentation
      services.AddSwaggerGen(options =>
      {
        var xmlFile = $"{Assembly.GetExecutingAssembly().GetName().Name}.xml";
        var xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFile);
        options.IncludeXmlComments(xmlPath);
        options.EnableAnnotations();
        options.CustomSchemaIds(x => x.FullName);
        options.DocumentFilter<DocumentFilter>();
        options.SwaggerDoc(Configuration["Swagger:Version"], new Microsoft.OpenApi.Models.OpenApiInfo { Title = Configuration["Swagger:Title"], Version = Configuration["Swagger:Version"] });
      });

      services.AddSwaggerGenNewtonsoftSupport();

      services.AddControllersWithViews(options =>
      {
        options.Filters.Add<GlobalExceptionFilter>();
      }).AddMicrosoftIdentityUI().AddNewtonsoftJson();
      services.Configure<ForwardedHeadersOptions>(options =>
      {
        options.ForwardedHeaders =
            ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto;
      });

      services.AddRazorPages().AddNewtonsoftJson();

      services.AddHttpContextAccessor();
      services.AddHsts(options =>
      {
        options.MaxAge = TimeSpan.FromDays(365);
      });
      services.AddTransient<IIdentityService, IdentityService>();
      services.AddTransient<ICache, Cache>();
      services.AddSingleton<IMemoryCache, MemoryCache>();
      services.AddTransient<IHtmlLocalizer<SharedTranslations>, Microsoft.AspNetCore.Mvc.Localization.HtmlLocalizer<SharedTranslations>>();
      services.AddTransient<IHtmlLocalizerFactory, Microsoft.AspNetCore.Mvc.Localization.HtmlLocalizerFactory>();
      services.AddTransient<IViewLocalizer, Microsoft.AspNetCore.Mvc.Localization.ViewLocalizer>();

      services.AddAutoMapper(typeof(EvaluationPeriod).Assembly, typeof(Data.Mapping.MappingProfiles).Assembly);

      #region Action Filters
      services.AddScoped<ModelValidationAttribute>();
      #endregion

      // Don't add multiple sources to the azure config: https://stackoverflow.com/questions/74214859/errorwhile-accessing-configuration-from-azure-app-configuration-in-azure-functio
      services.AddAzureAppConfiguration();

      services.AddResponseCaching();

      services.AddCertificateForwarding(options => options.CertificateHeader = "X-ARR-ClientCert");

      services.ConfigureAll<Microsoft.AspNetCore.Authentication.Cookies.CookieAuthenticationOptions>(options =>
      {
        options.AccessDeniedPath = "/Error/AccessDenied";
      });

      #region Repositories

      services.AddScoped<IUserService, UserService>();
      services.AddScoped<IConnectionStringService, ConnectionStringService>();
      services.AddScoped<IEvaluationPeriodRepository, EvaluationPeriodRepository>();
      services.AddScoped<IComponentRepository, ComponentRepository>();
      services.AddScoped<IApplicationPermissionRepository, ApplicationPermissionRepository>();

      services.AddScoped<IObjectiveRepository, ObjectiveRepository>();
      services.AddScoped<IProcessRepository, ProcessRepository>();
      services.AddScoped<IRequirementRepository, RequirementRepository>();
      services.AddScoped<IValidationService, ValidationService>();
      services.AddScoped<IImportFileRepository, ImportFileRepository>();
      services.AddScoped<IBlobService, BlobService>();

      services.AddScoped<IRiskRepository, RiskRepository>();
      services.AddScoped<IResponseRepository, ResponseRepository>();
      services.AddScoped<ITestRepository, TestRepository>();
      services.AddScoped<IAuditControlChangeRepository, AuditControlChangeRepository>();
      services.AddScoped<ICitationRepository, CitationRepository>();
      services.AddScoped<IHierarchyRepository, HierarchyRepository>();
      services.AddScoped<IUserPermissionRepository, UserPermissionRepository>();
      services.AddScoped<IProcessFileRepository, ProcessFileRepository>();
      services.AddScoped<ITestFileRepository, TestFileRepository>();
      services.AddScoped<IRemediationFileRepository, RemediationFileRepository>();
      services.AddScoped<IFindingRepository, FindingRepository>();
      services.AddScoped<INotificationRepository, NotificationRepository>();
      services.AddScoped<IEvaluationRepository, EvaluationRepository>();
      services.AddScoped<IRemediationTestFileRepository, RemediationTestFileRepository>();
      services.AddScoped<IReportRepository, ReportRepository>();
      services.AddScoped<ILicenseRepository, LicenseRepository>();
      services.AddScoped<IDefaultRepository, DefaultRepository>();
      services.AddScoped<IBaseRepository, BaseRepository>();
      services.AddScoped<IStatusViewRepository, StatusViewRepository>();
      services.AddScoped<IApplicationSettingRepository, ApplicationSettingRepository>();
      services.AddScoped<ICommentRepository, CommentRepository>();
      services.AddScoped<IUserItemRepository, UserItemRepository>();
      #endregion

      #region Logic


      services.AddScoped<IDefaultService, DefaultService>();
      services.AddScoped<IEvaluationPeriodService, EvaluationPeriodService>();
      services.AddScoped<IApplicationPermissionService, ApplicationPermissionService>();
      services.AddScoped<IComponentService, ComponentService>();
      services.AddScoped<ICitationService, CitationService>();
      services.AddScoped<IAdminContentSearchService, AdminContentSearchService>();

      services.AddScoped<IObjectiveService, ObjectiveService>();
      services.AddScoped<IProcessService, ProcessService>();
      services.AddScoped<IRequirementService, RequirementService>();
      services.AddScoped<IRiskService, RiskService>();
      services.AddScoped<IResponseService, ResponseService>();
      services.AddScoped<ITestService, TestService>();
      services.AddScoped<IAuditControlChangeService, AuditControlChangeService>();
      services.AddScoped<IExportService, ExportService>();
      services.AddScoped<IHierarchyService, HierarchyService>();
      services.AddScoped<IProcessFileService, ProcessFileService>();
      services.AddScoped<ITestFileService, TestFileService>();
      services.AddScoped<IRemediationFileService, RemediationFileService>();
      services.AddScoped<IFindingService, FindingService>();
      services.AddScoped<INotificationService, NotificationService>();
      services.AddScoped<IEvaluationService, EvaluationService>();
      services.AddScoped<IRemediationTestFileService, RemediationTestFileService>();
      services.AddScoped<IReportService, ReportService>();
      services.AddScoped<ILicenseService, LicenseService>();
      services.AddScoped<IStatusViewService, StatusViewService>();
      services.AddScoped<IApplicationSettingService, ApplicationSettingService>();
      services.AddScoped<ICommentService, CommentService>();
      services.AddScoped<IUserItemService, UserItemService>();
      services.AddScoped<IEmailService, EmailService>();

      #endregion

      #region Services

      services.AddScoped<INavigationService, NavigationService>();

      #endregion

      services.AddScoped<IImportFileService, ImportFileService>();


      //---- Hangfire
      services.AddHangfire(x => x.UseSqlServerStorage(applicationConnectionString));
      services.AddHangfireServer();
    }

    public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IRecurringJobManager recurringJobManager)
    {
      app.Use(async (context, next) =>
      {
        context.Request.Scheme = "https";
        // serverless containerapps don't remember cert between requests, so this is a hardcode to allow everything to think it's secure.
        // otherwise it will throw for not having https, breaking machine-to-machine rest calls
        await next?.Invoke();
      });
      app.UseForwardedHeaders();

      #region Error Handling
      app.UseExceptionHandler(errorApp =>
      {
        errorApp.Run(async context =>
        {
          var exceptionAggregation = context.Features.Get<IExceptionHandlerPathFeature>()?.Error?.GetAllInnerExceptions().ToList();

          var azureIdentityAuthorizationFailed = exceptionAggregation.Any(exception => exception is Microsoft.Identity.Client.MsalUiRequiredException
                                                                        || exception is MicrosoftIdentityWebChallengeUserException
                                                                        || exception is Core.Exceptions.IdentityChallengeException).ToBoolean();

          if (azureIdentityAuthorizationFailed)
            context.Response.Redirect($"/reauthenticate/OpenIdConnect?redirectUrl={context.Request.GetEncodedUrl()}");

          var isAzureIdentityUserWithNoPermissionsException = exceptionAggregation.Any(exception => exception is Core.Exceptions.AzureIdentityUserWithNoPermissionsException || exception is Core.Exceptions.NotAuthorizedException).ToBoolean();

          if (isAzureIdentityUserWithNoPermissionsException)
            context.Response.Redirect("/Forbidden");

          var noLicenseException = exceptionAggregation.Any(exception => exception is Core.Exceptions.NoLicenseException);

          if (noLicenseException)
            context.Response.Redirect("/Home/License");
        });
      });
      #endregion

      #region App configuration
      // Sets up AzureAppConfiguration within the app.
      if (!env.IsLocalDev())
      {
        app.UseAzureAppConfiguration();
        app.UseHsts();
      }
      app.UseStaticFiles();
      app.UseRequestLocalization(app.ApplicationServices.GetService<Microsoft.Extensions.Options.IOptions<RequestLocalizationOptions>>()?.Value);
      app.UseRouting();
      app.UseCertificateForwarding();
      app.UseAuthentication();
      app.UseAuthorization();
      #endregion

      #region app insights
      TelemetryConfiguration.Active.DisableTelemetry = true;
      TelemetryDebugWriter.IsTracingDisabled = true;
      #endregion

      app.UseResponseCaching();

      app.Use(async (context, next) =>
      {
        context.Response.GetTypedHeaders().CacheControl =
            new Microsoft.Net.Http.Headers.CacheControlHeaderValue()
            {
              NoStore = true,
              NoCache = true
            };

        await next();
      });

      app.Use(async (context, next) =>
      {
        if (!context.Request.Path.Value.ToLower().Contains("concurrentlogin"))
        {
          var cache = context.RequestServices.GetRequiredService<ICache>();
          var identity = context.RequestServices.GetRequiredService<IIdentityService>();

          // Only check concurrent users in web mode
          string cacheKey = null;
          try
          {
            cacheKey = string.Format("DeviceLoginID_{0}", await identity.GetMyUserID());
          }
          catch
          {
            // Ignore
          }
          
          
          if(cacheKey != null)
          { 
            string cachedUserVal = await cache.Get<string>(cacheKey);
          

            if (context.Request.Cookies.Any(x => x.Key == "DeviceLoginID"))
            {
              // If a login is present, then check if the logins match
              var cookie = context.Request.Cookies.FirstOrDefault(x => x.Key == "DeviceLoginID");
              if (cookie.Value != cachedUserVal)
              {
                context.Response.Redirect("/ConcurrentLogin");
                return;
              }
            }
            else
            {
              // If a login is not there, then don't check
              // Attempt to add a new login
              try
              {
                if (cachedUserVal.IsNull())
                {
                  cachedUserVal = Guid.NewGuid().ToString();
                  context.Response.Cookies.Append("DeviceLoginID", cachedUserVal, new CookieOptions()
                  {
                    HttpOnly = false,
                    Expires = DateTime.Now.AddDays(365),
                    IsEssential = true,
                    Secure = true
                  });

                  await cache.Set(cacheKey, cachedUserVal, TimeSpan.FromDays(365));
                }

                try
                {
                  context.Response.Redirect($"/reauthenticate/OpenIdConnect?redirectUrl={context.Request.GetEncodedUrl()}");
                }
                catch (Exception exception)
                {
                  System.Diagnostics.Trace.WriteLine(exception);
                  await context.SignOutAsync();
                }
              }
              catch (Exception exception)
              {
                System.Diagnostics.Trace.WriteLine(exception);
                throw;
              }
            }
          }
        }
       
        await next();
      });

      app.Use(async (context, next) =>
      {
        context.Response.Headers.Add("Content-Security-Policy", "default-src 'self'; script-src 'self' 'unsafe-inline'  az416426.vo.msecnd.net; frame-src app.powerbi.com; connect-src 'self' dc.services.visualstudio.com *.in.applicationinsights.azure.com; img-src 'self' blob: data:; style-src 'self' 'unsafe-inline' cdnjs.cloudflare.com; font-src 'self'; base-uri 'self'; form-action 'self'");
        context.Response.Headers.Add("X-Xss-Protection", "1; mode=block"); // the CSP xss protection doesn't work at least in Chrome, so this backup is also required until it works

        await next();
      });

      #region License Check
      app.Use(async (context, next) =>
      {
        if (!context.Request.Path.Value.ToLower().Contains("license"))
        {
          var memoryCache = context.RequestServices.GetRequiredService<IMemoryCache>();
          string cacheKey = "LicenseCheck";
          var cacheCheck = memoryCache.Get(cacheKey);
          if (cacheCheck == null)
          {
            // Do the validation and place in cache
            var validateService = context.RequestServices.GetRequiredService<ILicenseService>();
            string resultString = await validateService.Validate();
            if (resultString == "Validated" || resultString == "Activated")
              memoryCache.Set(cacheKey, "valid", TimeSpan.FromHours(24));
            else
              context.Response.Redirect("/Home/License");
          }
        }

        await next();
      });
      #endregion

      #region Navigation
      app.UseEndpoints(endpoints =>
      {
        endpoints.MapControllerRoute(
            name: "default",
            pattern: "{controller=Home}/{action=Index}/{id?}");
        endpoints.MapRazorPages();
      });

      // Enable middleware to serve generated Swagger as a JSON endpoint.
      if (env.IsDeveloperEnvironment())
      {
        app.UseSwagger();

        // Enable middleware to serve swagger-ui (HTML, JS, CSS, etc.), specifying the Swagger JSON endpoint.
        app.UseSwaggerUI(c =>
            {
              c.DocExpansion(Swashbuckle.AspNetCore.SwaggerUI.DocExpansion.None);
              c.SwaggerEndpoint("/swagger/v1/swagger.json", Configuration["Swagger:Title"]);
            });
      }
      #endregion


      #region Hangfire
      try
      {
        bool notificationPurgeEnabled = Configuration["RecurringJob:NotificationPurgeEnabled"] == "1";
        bool notificationEmailEnabled = Configuration["RecurringJob:NotificationEmailEnabled"] == "1";
        string notificationPurgeCron = Configuration["RecurringJob:NotificationPurgeCRON"];
        string notificationEmailCron = Configuration["RecurringJob:NotificationEmailCRON"];
        string olderThanDays = Configuration["Application:DaysToRetainNotifications"]; //number of days to keep notifications

        var scope = app.ApplicationServices.CreateScope();
        var notificationService = scope.ServiceProvider.GetService<INotificationService>();
        if (notificationPurgeEnabled)
          recurringJobManager.AddOrUpdate("NotificationPurgeJob", () => notificationService.DeleteNotifications(int.Parse(olderThanDays)), notificationPurgeCron);
        else
          recurringJobManager.RemoveIfExists("NotificationPurgeJob");

        if (notificationEmailEnabled)
          recurringJobManager.AddOrUpdate("NotificationEmailJob", () => notificationService.SendUserNotificationsEmail(), notificationEmailCron);
        else
          recurringJobManager.RemoveIfExists("NotificationEmailJob");
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.TraceError(ex.GetAllInnerExceptionMessagesToString(), ex);
      }

      #endregion
    }
  }
}
