/*
 * Tests the page shell and the start-up wiring through HTTP and direct reads. Pages are fetched
 * with a signed-in client and checked by plain string and regex matches on the HTML. The start-up
 * test uses an anonymous client for health and swagger, then reads the database schema and
 * Hangfire's recurring jobs straight from their stores.
 */
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dapper;
using GALBERIX.ISQM.Data;
using Hangfire;
using Hangfire.Storage;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GALBERIX.ISQM.Tests
{
    /// <summary>
    /// The page shell (layout, side menu, the plain screens) and the platform Startup brings up.
    /// </summary>
    public class PageTests : IClassFixture<IsqmFactory>
    {
        private readonly IsqmFactory _factory;

        public PageTests(IsqmFactory factory) => _factory = factory;

        [Fact]
        public async Task PagesRenderTheirTitleAndTheAdministratorsMenu()
        {
            var ada = await _factory.SignIn("Ada");
            // The expected side-menu hrefs, in order. Every page checked below must render this
            // same list.
            var menu = new[] { "/", "/UserItems", "/item/search", "/comment", "/notification", "/reports", "/evaluation", "/admin/evaluationperiods" };
            foreach (var (url, title) in new[] { ("/", "Overview"), ("/Admin/EvaluationPeriods", "Evaluation periods"), ("/Reports/RiskHeatMap", "Risk heat map") })
            {
                var page = await Page(ada, url);
                Assert.Contains($"<title>{title} - ISQM</title>", page);
                // Captures each link's href inside a menu list item that starts with an icon. The
                // link may be wrapped in strong, and Assert.Equal compares the sequence in order.
                Assert.Equal(menu, Regex.Matches(page, "<li>\\s*<img[^>]*>\\s*(?:<strong>)?<a href=\"([^\"]+)\"").Select(m => m.Groups[1].Value));
            }
            // On the overview page, its own menu link is the one wrapped in strong.
            Assert.Contains("<strong><a href=\"/\">Overview</a></strong>", await Page(ada, "/"));
            // The query decodes to the text "boom &amp; bust", and the page must emit that markup
            // as it is. Encoding it once more would give "&amp;amp;" and fail the match.
            Assert.Contains("<p>boom &amp; bust</p>", await Page(ada, "/Home/Error?message=boom%20%26amp%3B%20bust&returnURL=/"));
            Assert.Contains("<title>Concurrent login - ISQM</title>", await Page(ada, "/ConcurrentLogin"));
        }

        [Fact]
        public async Task StartupDeploysTheSchemaSchedulesTheJobsAndAnswersHealth()
        {
            // A fresh client with no sign-in, so Health answers without authentication.
            Assert.Equal("Ok", await _factory.CreateClient().GetStringAsync("/Health"));
            // The swagger document must list the upload route with its processID route parameter.
            Assert.Contains("\"/api/ProcessFile/upload/{processID}\"", await _factory.CreateClient().GetStringAsync("/swagger/v1/swagger.json"));

            using var scope = _factory.Services.CreateScope();
            await using var db = new SqlConnection(scope.ServiceProvider.GetRequiredService<IConnectionStringService>().GetApplicationConnectionString());
            // Table names are lower-cased so the asserts do not depend on how each table's name is
            // cased.
            var tables = (await db.QueryAsync<string>("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo'")).Select(t => t.ToLower()).ToList();
            Assert.Contains("applicationpermission", tables);
            Assert.Contains("dataprotectionkeys", tables);
            Assert.Contains("license", tables);

            using var jobs = _factory.Services.GetRequiredService<JobStorage>().GetConnection();
            // Each job is checked with its cron: daily at 06:00 for email and daily at 03:00 for
            // purge. The pairs are sorted so their order in storage does not matter.
            Assert.Equal(new[] { "NotificationEmailJob 0 6 * * *", "NotificationPurgeJob 0 3 * * *" }, jobs.GetRecurringJobs().Select(j => $"{j.Id} {j.Cron}").OrderBy(j => j));
        }

        /// <summary>
        /// Returns the body whatever the status code, so an error page fails on its content, not
        /// here.
        /// </summary>
        private static async Task<string> Page(HttpClient client, string url) => await (await client.GetAsync(url)).Content.ReadAsStringAsync();
    }
}
