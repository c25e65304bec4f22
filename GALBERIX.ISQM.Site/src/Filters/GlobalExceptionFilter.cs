/*
 * Turns any unhandled controller exception into either a redirect or an error result. It traces
 * the exception, collects its inner exceptions, and tests them against types in a fixed order.
 * Sign-in challenges, missing permissions and missing licences redirect, while the other types
 * choose a status code. Paths containing /api/ get an object result with that status, and all
 * other requests are redirected to the Home Error action with the details carried in route values.
 */
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Resources;
using GALBERIX.ISQM.Domain;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Localization;
using System;
using Microsoft.Identity.Client;
using System.Diagnostics;
using System.Linq;
using System.Web;
using static Microsoft.AspNetCore.Http.Extensions.UriHelper;

namespace GALBERIX.ISQM.Site.Filters
{
   public class GlobalExceptionFilter : IExceptionFilter
   {
      private readonly IWebHostEnvironment _webHostEnvironment;
      private readonly IStringLocalizer<SharedTranslations> _localizer;
      private const string EXCEPTION_NETWORK_ERROR = "EXCEPTION_NETWORK_ERROR";
      private const string EXCEPTION_IDLE_ERROR = "EXCEPTION_IDLE_ERROR";
      private string APPLICATION_SETTING_APP_URL = "";
      public GlobalExceptionFilter(IWebHostEnvironment webHostEnvironment, IStringLocalizer<SharedTranslations> localizer)
      {
         _webHostEnvironment = webHostEnvironment;
         _localizer = localizer;
      }

      public void OnException(ExceptionContext context)
      {
         var exception = context.Exception;
         Trace.WriteLine(exception);
         // Outside local development, users see a localized generic message and no stack trace.
         var displayDetail = _webHostEnvironment.IsLocalDev();
         var statusCode = 500;
         var message = displayDetail
             ? exception.Message
             : _localizer[EXCEPTION_NETWORK_ERROR].ToString();
         // Each check below asks whether any exception in this list matches, and the first branch
         // that matches wins.
         var ex = exception.GetAllInnerExceptions().ToList();
         if (ex.Any(ex =>
                      ex is MsalUiRequiredException
                      || ex is Microsoft.Identity.Web.MicrosoftIdentityWebChallengeUserException
                      || ex is IdentityChallengeException))
         {
            context.HttpContext.Response.Redirect("/reauthenticate/OpenIdConnect?redirectUrl=" + context.HttpContext.Request.GetEncodedUrl());
         }
         else if (ex.Any(ex => ex is NotAuthorizedException || ex is AzureIdentityUserWithNoPermissionsException))
         {
            context.HttpContext.Response.Redirect("/Forbidden");
         }
         else if (ex.Any(ex => ex is NoLicenseException))
         {
            context.HttpContext.Response.Redirect("/Home/License");
         }
         else
         {
            // Conflict-type matches replace the generic text with the outer exception's message
            // and show its stack trace in every environment.
            if (ex.Any(ex => ex is ImportException || ex is ConflictException || ex is UpdateConflictException))
            {
               statusCode = 409;
               message = exception.Message;
               displayDetail = true;
            }
            else if (ex.Any(ex => ex is NotFoundException))
            {
               statusCode = 418;
            }
            else if (ex.Any(ex => ex is AuthenticationTimeoutException))
            {
               statusCode = 511;
               // The localized idle message replaces the generic one, but the environment check
               // still decides whether the stack trace is shown.
               message = _localizer[EXCEPTION_IDLE_ERROR];
            }
            else if (ex.Any(ex => ex is BadRequestException))
            {
               statusCode = 400;
            }

            var details = new ParsedException
            {
               Message = message,
               ExceptionType = exception.FormatExceptionTypeToString(),
               StackTrace = displayDetail ? exception.StackTrace : string.Empty
            };

            // The substring test is case-sensitive and matches /api/ anywhere in the path, not
            // only at its start.
            if (context.HttpContext.Request.Path.ToString().Contains("/api/"))
               context.Result = new ObjectResult(details)
               {
                  StatusCode = statusCode
               };
            else
            {
               // The message, stack trace and original path are HTML-encoded before travelling as
               // route values, which the redirect places in the query string of the Home Error
               // URL.
               var result = new RouteValueDictionary(new
               {
                  action = "Error",
                  controller = "Home",
                  Message = HttpUtility.HtmlEncode(details.Message),
                  StackTrace = HttpUtility.HtmlEncode(details.StackTrace),
                  ReturnURL = HttpUtility.HtmlEncode($"{context.HttpContext.Request.Path}")
               });
               // Marking the exception handled lets the redirect result replace the framework's
               // default error response.
               context.ExceptionHandled = true;
               context.Result = new RedirectToRouteResult(result);
            }
         }
      }
   }
}
