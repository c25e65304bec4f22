/*
 * Two xUnit tests share one IsqmFactory through IClassFixture, so data one test writes stays in
 * the application for the other. Users are signed in by name and then call pages and endpoints
 * over HTTP; a refusal is read from the Location of the redirect, not from a status code. The
 * licence test also resolves ILicenseService from the factory to check validation and activation
 * directly.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GALBERIX.ISQM.Logic;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALBERIX.ISQM.Tests
{
    /// <summary>
    /// The authorisation gates (MinimumRole, RequiredRole, the exception mapping) and the licence gate.
    /// </summary>
    public class AccessTests : IClassFixture<IsqmFactory>
    {
        private readonly IsqmFactory _factory;

        public AccessTests(IsqmFactory factory) => _factory = factory;

        [Fact]
        public async Task RoleGatesSendReadersToForbiddenExceptWhereTheyMayAct()
        {
            var ada = await _factory.SignIn("Ada");
            var ben = await _factory.SignIn("Ben");
            var chloe = await _factory.SignIn("Chloe");
            // Taken from Ben's own session so the component below names him as its primary owner,
            // which is what later lets a Reader update it.
            var benID = (string)(await ben.GetJson("/GetCurrentUser"))["userID"];
            var period = await ada.SendJson(HttpMethod.Post, "/api/EvaluationPeriod", new { Description = "FY2024", StartDate = "2024-01-01", EndDate = "2024-12-31" });
            var id = (string)(await ada.SendJson(HttpMethod.Post, "/api/Component", new { EvaluationPeriodID = period["id"], Name = "Governance", Owners = new[] { new { UserID = benID, IsPrimary = true } } }))["id"];

            // MinimumRole: a Reader is refused on admin pages and endpoints, and passes on reader endpoints.
            Assert.Equal("/Forbidden", (await ben.GetAsync("/Admin/SystemRoles")).Headers.Location?.OriginalString);
            Assert.Equal("/Forbidden", (await ben.PutAsync($"/api/Component/restore/{id}", null)).Headers.Location?.OriginalString);
            Assert.False((bool)await ben.GetJson("/AuthenticateMinimumRole?minimumRolePermission=Editor&currentUserPermissionRole=Reader"));
            // Reading works for a Reader; this object is edited and sent back whole as the PUT
            // body below.
            var component = (JObject)await ben.GetJson($"/api/Component/{id}");
            // The forbidden page's links follow the role: a Reader gets the user items link and
            // not the admin one.
            var forbidden = await (await ben.GetAsync("/Forbidden")).Content.ReadAsStringAsync();
            Assert.Contains("href=\"/UserItems\"", forbidden);
            Assert.DoesNotContain("/admin/evaluationperiods", forbidden);

            // RequiredRole: the owning Reader may update the component, another Reader may not.
            Assert.True((bool)await ben.GetJson($"/HasEntityUserPermission/{id}"));
            Assert.False((bool)await chloe.GetJson($"/HasEntityUserPermission/{id}"));
            component["name"] = "Governance and leadership";
            Assert.Equal(HttpStatusCode.NoContent, (await ben.PutAsync("/api/Component", Body(component))).StatusCode);
            component["name"] = "Renamed by Chloe";
            Assert.Equal("/Forbidden", (await chloe.PutAsync("/api/Component", Body(component))).Headers.Location?.OriginalString);
            // Read back as Ada: Ben's rename was stored and Chloe's refused one left nothing.
            Assert.Equal("Governance and leadership", (string)(await ada.GetJson($"/api/Component/{id}"))["name"]);

            // GlobalExceptionFilter: not found on /api/ answers 418 with the parsed exception.
            var missing = await ada.GetAsync($"/api/Component/{Guid.NewGuid()}");
            // A fresh Guid matches no component, so the lookup fails inside the API and the
            // exception filter answers.
            Assert.Equal(418, (int)missing.StatusCode);
            Assert.Contains("NotFoundException", (string)JObject.Parse(await missing.Content.ReadAsStringAsync())["message"]);
        }

        [Fact]
        public async Task RefusedLicenceRedirectsEveryRequestToTheLicencePage()
        {
            var ada = await _factory.SignIn("Ada");
            Assert.Equal("/Home/License", (await ada.GetAsync("/Reports")).Headers.Location?.OriginalString);
            Assert.Equal("/Home/License", (await ada.GetAsync("/GetCurrentUser")).Headers.Location?.OriginalString);
            var licence = await ada.GetAsync("/Home/License");
            Assert.Equal(HttpStatusCode.OK, licence.StatusCode);
            Assert.Contains("not valid", await licence.Content.ReadAsStringAsync());

            // Resolved from a new scope, disposed at the end of the test, instead of going through
            // HTTP, where the licence gate redirects.
            using var scope = _factory.Services.CreateScope();
            var service = scope.ServiceProvider.GetRequiredService<ILicenseService>();
            Assert.Equal("No licence key is stored.", await service.Validate());
            // An empty key is not activated, and the next check shows the failed attempt stored
            // nothing.
            Assert.NotEqual("Activated", await service.Activate(Guid.Empty));
            Assert.Equal("No licence key is stored.", await service.Validate());
        }

        private static StringContent Body(JToken json) => new StringContent(json.ToString(), Encoding.UTF8, "application/json");
    }
}
