// Stand-in for the OpenID Connect sign-in with Azure AD that Microsoft.Identity.Web sets up: the challenge shows a page
// listing the directory's users (MicrosoftGraph.cs) instead of sending the browser to Azure AD; choosing one signs in
// as that user. The project's OpenIdConnectEvents run where Azure AD sign-in runs them. See README.
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Graph;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace Microsoft.Identity.Web
{
    internal class MicrosoftIdentityHandler : AuthenticationHandler<MicrosoftIdentityOptions>, IAuthenticationRequestHandler, IAuthenticationSignOutHandler
    {
        public MicrosoftIdentityHandler(IOptionsMonitor<MicrosoftIdentityOptions> options, ILoggerFactory logger, UrlEncoder encoder)
            : base(options, logger, encoder) { }

        /// <summary>
        /// The authentication properties travel through the page as a protected "state", as with Azure AD.
        /// </summary>
        private ISecureDataFormat<AuthenticationProperties> State
            => new PropertiesDataFormat(Context.RequestServices.GetRequiredService<IDataProtectionProvider>().CreateProtector(GetType().FullName, Scheme.Name));

        private Task<GraphServiceUsersCollectionPage> DirectoryUsers()
            => Context.RequestServices.GetRequiredService<GraphServiceClient>().Users.Request().GetAsync();

        /// <summary>
        /// Requests are authenticated by the cookie scheme (ForwardAuthenticate).
        /// </summary>
        protected override Task<AuthenticateResult> HandleAuthenticateAsync() => Task.FromResult(AuthenticateResult.NoResult());

        protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            if (string.IsNullOrEmpty(properties.RedirectUri))
                properties.RedirectUri = OriginalPathBase + OriginalPath + Request.QueryString;
            var redirectContext = new RedirectContext(Context, Scheme, Options, properties)
            {
                ProtocolMessage = new OpenIdConnectMessage { ClientId = Options.ClientId, RedirectUri = BuildRedirectUri(Options.CallbackPath) }
            };
            await Options.Events.RedirectToIdentityProvider(redirectContext);
            if (redirectContext.Handled) return;

            var state = State.Protect(redirectContext.Properties);
            var page = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Sign in</title></head><body><h1>Sign in as</h1><ul>");
            foreach (var user in await DirectoryUsers())
            {
                var callback = QueryHelpers.AddQueryString(redirectContext.ProtocolMessage.RedirectUri, new Dictionary<string, string> { ["user"] = user.Id, ["state"] = state });
                page.Append($"<li><a href=\"{HtmlEncoder.Default.Encode(callback)}\">{HtmlEncoder.Default.Encode(user.DisplayName ?? user.Id)}</a> {HtmlEncoder.Default.Encode(user.Mail ?? string.Empty)}</li>");
            }
            page.Append("</ul></body></html>");
            Response.ContentType = "text/html; charset=utf-8";
            await Response.WriteAsync(page.ToString());
        }

        /// <summary>
        /// The callback paths: signing in as the chosen user, and the return after signing out.
        /// </summary>
        public async Task<bool> HandleRequestAsync()
        {
            if (Request.Path == Options.SignedOutCallbackPath)
            {
                Response.Redirect(State.Unprotect(Request.Query["state"])?.RedirectUri ?? Options.SignedOutRedirectUri);
                return true;
            }
            if (Request.Path != Options.CallbackPath) return false;

            var properties = State.Unprotect(Request.Query["state"]);
            var user = (await DirectoryUsers()).FirstOrDefault(u => u.Id == Request.Query["user"]);
            if (properties == null || user == null)
            {
                Response.StatusCode = StatusCodes.Status400BadRequest;
                return true;
            }

            var identity = new ClaimsIdentity(new[]
            {
                new Claim("http://schemas.microsoft.com/identity/claims/objectidentifier", user.Id),
                new Claim("name", user.DisplayName),
                new Claim("preferred_username", user.Mail)
            }, Scheme.Name, "name", ClaimTypes.Role);
            var tokenValidated = new TokenValidatedContext(Context, Scheme, Options, new ClaimsPrincipal(identity), properties)
            {
                ProtocolMessage = new OpenIdConnectMessage()
            };
            await Options.Events.TokenValidated(tokenValidated);

            var returnUri = tokenValidated.Properties.RedirectUri;
            tokenValidated.Properties.RedirectUri = null;
            await Context.SignInAsync(Options.SignInScheme, tokenValidated.Principal, tokenValidated.Properties);
            Response.Redirect(returnUri);
            return true;
        }

        /// <summary>
        /// There is no session at the identity provider to end: after the project's event the browser goes
        /// straight to the signed-out callback, as Azure AD sends it there after signing out.
        /// </summary>
        public async Task SignOutAsync(AuthenticationProperties properties)
        {
            var redirectContext = new RedirectContext(Context, Scheme, Options, properties ?? new AuthenticationProperties())
            {
                ProtocolMessage = new OpenIdConnectMessage { PostLogoutRedirectUri = BuildRedirectUri(Options.SignedOutCallbackPath) }
            };
            await Options.Events.RedirectToIdentityProviderForSignOut(redirectContext);
            if (redirectContext.Handled) return;
            Response.Redirect(QueryHelpers.AddQueryString(redirectContext.ProtocolMessage.PostLogoutRedirectUri, "state", State.Protect(redirectContext.Properties)));
        }
    }
}
