/*
 * Drives the app through HTTP clients that the shared IsqmFactory signs in by user name. The tests
 * check which role each user gets, what happens when the same user signs in twice, where
 * re-authentication sends the client back to, and that sign-out ends the session. ChooseUser
 * clicks the matching account link on the page that re-authentication shows.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace GALBERIX.ISQM.Tests
{
    /// <summary>
    /// xUnit creates one IsqmFactory for the whole class and passes that same instance to every
    /// test, so users signed in by one test remain known to the others.
    /// </summary>
    public class SignInTests : IClassFixture<IsqmFactory>
    {
        private readonly IsqmFactory _factory;

        public SignInTests(IsqmFactory factory) => _factory = factory;

        [Fact]
        public async Task FirstUserBecomesAdministratorAndSecondDoesNot()
        {
            var ada = await _factory.SignIn("Ada");
            var me = await ada.GetJson("/GetCurrentUser");
            Assert.Equal("ApplicationAdministrator", (string)me["role"]);
            // Both endpoints must name the same user: the bare ID must equal the userID field of
            // the full record.
            Assert.Equal((string)me["userID"], (string)await ada.GetJson("/GetCurrentUserID"));

            var ben = await _factory.SignIn("Ben");
            Assert.Equal("Reader", (string)(await ben.GetJson("/GetCurrentUser"))["role"]);
        }

        [Fact]
        public async Task SecondSignInOfTheSameUserSendsTheFirstClientToConcurrentLogin()
        {
            var first = await _factory.SignIn("Ada");
            var second = await _factory.SignIn("Ada");

            // /Home/License is the one page the licence gate leaves alone, so the check's redirect is not overwritten there.
            Assert.Equal("/ConcurrentLogin", (await first.GetAsync("/Home/License")).Headers.Location?.OriginalString);
            Assert.Equal(HttpStatusCode.OK, (await second.GetAsync("/Home/License")).StatusCode);
            // The first client's requests go no further than that redirect.
            await Assert.ThrowsAsync<HttpRequestException>(() => first.SendJson(HttpMethod.Post, "/api/Default/standard", new { Name = "From the first client" }));
            // The second client's list of standards is read back to confirm that the first
            // client's post left no trace.
            Assert.DoesNotContain("From the first client", (await second.GetJson("/api/Default/standard")).Select(standard => (string)standard["name"]));
        }

        [Fact]
        public async Task ReAuthenticationReturnsToLocalPagesOnlyAndSignOutEndsTheSession()
        {
            var client = await _factory.SignIn("Ada");
            // A relative redirectUrl is followed as given, while the absolute one on the next line
            // falls back to "/".
            Assert.Equal("/Reports", (await ChooseUser(client, "/reauthenticate/OpenIdConnect?redirectUrl=/Reports", "Ada")).Headers.Location?.OriginalString);
            Assert.Equal("/", (await ChooseUser(client, "/reauthenticate/OpenIdConnect?redirectUrl=https://elsewhere.example/", "Ada")).Headers.Location?.OriginalString);
            Assert.Equal("Lindqvist, Ada", (string)(await client.GetJson("/GetCurrentUser"))["displayName"]);

            await client.GetAsync("/MicrosoftIdentity/Account/SignOut");
            // After sign-out the same request no longer returns the user, only a body mentioning
            // the /signin-oidc callback.
            Assert.Contains("/signin-oidc", await (await client.GetAsync("/GetCurrentUser")).Content.ReadAsStringAsync());
        }

        private static async Task<HttpResponseMessage> ChooseUser(HttpClient client, string url, string userName)
        {
            var page = await (await client.GetAsync(url)).Content.ReadAsStringAsync();
            // Takes the first link whose text contains the user name, and First throws if none
            // does. The href is HTML-decoded so entities such as &amp; become plain characters
            // before it is requested.
            var link = Regex.Matches(page, "<a href=\"([^\"]+)\">([^<]+)</a>").First(m => m.Groups[2].Value.Contains(userName)).Groups[1].Value;
            return await client.GetAsync(WebUtility.HtmlDecode(link));
        }
    }
}
