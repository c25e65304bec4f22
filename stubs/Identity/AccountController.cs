// Stand-in for Microsoft.Identity.Web.UI's account actions (MicrosoftIdentity/Account/SignIn and SignOut). See README.
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Microsoft.Identity.Web
{
    [AllowAnonymous]
    [Area("MicrosoftIdentity")]
    [Route("[area]/[controller]/[action]")]
    public class AccountController : Controller
    {
        [HttpGet("{scheme?}")]
        public IActionResult SignIn([FromRoute] string scheme)
            => Challenge(new AuthenticationProperties { RedirectUri = Url.Content("~/") }, scheme ?? OpenIdConnectDefaults.AuthenticationScheme);

        /// <summary>
        /// Returns to the site root, unlike Microsoft.Identity.Web.UI, which returns to its
        /// SignedOut page.
        /// </summary>
        [HttpGet("{scheme?}")]
        public IActionResult SignOut([FromRoute] string scheme)
            => SignOut(new AuthenticationProperties { RedirectUri = Url.Content("~/") }, CookieAuthenticationDefaults.AuthenticationScheme, scheme ?? OpenIdConnectDefaults.AuthenticationScheme);
    }
}
