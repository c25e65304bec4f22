// Stand-in for Microsoft.Identity.Web (+ .MicrosoftGraph, .UI): Azure AD sign-in is replaced by a page listing the
// directory's users (MicrosoftIdentityHandler.cs), Graph by the directory file (MicrosoftGraph.cs). See README.
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Identity.Web
{
    /// <summary>
    /// Acquires tokens for downstream APIs. The stand-in calls no API that needs a token.
    /// </summary>
    public interface ITokenAcquisition { }

    /// <summary>
    /// The user has to sign in again before a token can be had.
    /// </summary>
    public class MicrosoftIdentityWebChallengeUserException : Exception { }

    /// <summary>
    /// The "AzureAd" settings and the OpenID Connect events of the sign-in scheme.
    /// </summary>
    public class MicrosoftIdentityOptions : OpenIdConnectOptions
    {
        /// <summary>
        /// There is no identity provider to reach, so none of its settings (authority, metadata) is required.
        /// </summary>
        public override void Validate() { }
    }

    public class MicrosoftIdentityWebAppAuthenticationBuilder
    {
        public MicrosoftIdentityWebAppAuthenticationBuilder(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        public MicrosoftIdentityAppCallsWebApiAuthenticationBuilder EnableTokenAcquisitionToCallDownstreamApi(IEnumerable<string> initialScopes = null)
            => new MicrosoftIdentityAppCallsWebApiAuthenticationBuilder(Services);
    }

    public class MicrosoftIdentityAppCallsWebApiAuthenticationBuilder
    {
        public MicrosoftIdentityAppCallsWebApiAuthenticationBuilder(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        /// <summary>
        /// Token caches: the stand-in acquires no tokens, so there is nothing to cache.
        /// </summary>
        public MicrosoftIdentityAppCallsWebApiAuthenticationBuilder AddDistributedTokenCaches() => this;
    }

    public static class MicrosoftIdentityWebExtensions
    {
        /// <summary>
        /// Adds the cookie scheme and the sign-in scheme; the sign-in scheme signs users in to the cookie scheme,
        /// which then authenticates their requests.
        /// </summary>
        public static MicrosoftIdentityWebAppAuthenticationBuilder AddMicrosoftIdentityWebApp(this AuthenticationBuilder builder,
            Action<MicrosoftIdentityOptions> configureMicrosoftIdentityOptions, Action<CookieAuthenticationOptions> configureCookieAuthenticationOptions = null,
            string openIdConnectScheme = OpenIdConnectDefaults.AuthenticationScheme, string cookieScheme = CookieAuthenticationDefaults.AuthenticationScheme,
            bool subscribeToOpenIdConnectMiddlewareDiagnosticsEvents = false, string displayName = null)
        {
            builder.AddCookie(cookieScheme, configureCookieAuthenticationOptions);
            builder.AddScheme<MicrosoftIdentityOptions, MicrosoftIdentityHandler>(openIdConnectScheme, displayName, options =>
            {
                configureMicrosoftIdentityOptions(options);
                options.SignInScheme = cookieScheme;
                options.ForwardAuthenticate = cookieScheme;
                options.ForwardForbid = cookieScheme;
            });
            return new MicrosoftIdentityWebAppAuthenticationBuilder(builder.Services);
        }

        /// <summary>
        /// Registers the GraphServiceClient over the directory file named by the section's DirectoryFile
        /// (default: directory.json beside the program).
        /// </summary>
        public static MicrosoftIdentityAppCallsWebApiAuthenticationBuilder AddMicrosoftGraph(this MicrosoftIdentityAppCallsWebApiAuthenticationBuilder builder,
            IConfigurationSection configurationSection)
        {
            var directoryFile = configurationSection["DirectoryFile"];
            if (string.IsNullOrWhiteSpace(directoryFile)) directoryFile = Path.Combine(AppContext.BaseDirectory, "directory.json");
            builder.Services.AddScoped(_ => new GraphServiceClient(directoryFile));
            return builder;
        }

        /// <summary>
        /// Adds the MicrosoftIdentity/Account/SignIn and SignOut actions.
        /// </summary>
        public static IMvcBuilder AddMicrosoftIdentityUI(this IMvcBuilder builder)
            => builder.AddApplicationPart(typeof(AccountController).Assembly);

        /// <summary>
        /// Works around browsers that reject SameSite=None cookies. The stand-in sets no such cookie, so
        /// the options stay as they are.
        /// </summary>
        public static CookiePolicyOptions HandleSameSiteCookieCompatibility(this CookiePolicyOptions options) => options;
    }
}
