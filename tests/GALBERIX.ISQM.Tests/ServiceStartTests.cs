/*
 * Exercises five API areas end to end through the IsqmFactory host: findings with their
 * remediation files and deficiency report, workbook export and re-import between periods, per-user
 * notifications, the period hierarchy and licence activation. Each test signs in through
 * ItemSetup.SignIn and most seed a period with ItemSetup.Period, which gives one component and one
 * process whose names end with the given word; the assertions rely on those names. Export, Import
 * and EmptyPeriod chain together, so a workbook exported from a seeded period is uploaded into a
 * fresh empty period, and only imported items can show up there.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALBERIX.ISQM.Tests
{
    /// <summary>
    /// The API starts of the five registered services: findings, item import, notifications, hierarchy and
    /// licence activation.
    /// </summary>
    public class ServiceStartTests : IClassFixture<IsqmFactory>
    {
        /// <summary>
        /// One factory instance is shared by every test in the class through IClassFixture, so each
        /// test creates its own period and scopes most queries by that period's id.
        /// </summary>
        private readonly IsqmFactory _factory;

        public ServiceStartTests(IsqmFactory factory) => _factory = factory;

        /// <summary>
        /// Sends the type names as a JSON array body, for example ["Component","Process"], with the
        /// period in the query string, and returns the response body bytes without checking the
        /// status code.
        /// </summary>
        private static async Task<byte[]> Export(HttpClient c, string period, params string[] types) =>
            await (await c.PostAsync($"/api/Export/EvaluationPeriodContent?evaluationPeriodID={period}", new StringContent(JsonConvert.SerializeObject(types), Encoding.UTF8, "application/json"))).Content.ReadAsByteArrayAsync();

        /// <summary>
        /// Sends the bytes as a multipart part named uploadedFile with the xlsx content type and
        /// parses the reply as JSON; the export test reads its "id" to fetch and delete the stored
        /// file.
        /// </summary>
        private static async Task<JToken> Import(HttpClient c, string period, byte[] workbook, string fileName)
        {
            var file = new ByteArrayContent(workbook);
            file.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            return JToken.Parse(await (await c.PostAsync($"/api/ImportFile/upload/{period}", new MultipartFormDataContent { { file, "uploadedFile", fileName } })).Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Creates a period spanning the whole given year and returns its id; the description
        /// carries the year, giving for example "Empty 1990".
        /// </summary>
        private static async Task<string> EmptyPeriod(HttpClient c, int year) =>
            (string)(await c.Post("/api/EvaluationPeriod", new { Description = "Empty " + year, StartDate = new DateTime(year, 1, 1), EndDate = new DateTime(year, 12, 31) }))["id"];

        [Fact]
        public async Task FindingsAreCreatedUpdatedDeletedRestoredAndReported()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (period, component, _, _) = await ItemSetup.Period(c, "Findings");
            // The finding starts with no reviewers and is linked to the seeded component, which is
            // how GetAllComponentFindings finds it after the restore.
            var id = (string)(await c.Post("/api/Finding", new
            {
                EvaluationPeriodID = period, Identifier = "FND-1", Name = "Gap", Status = "AssessmentInProgress", Evaluation = "Finding", Nature = "QualityObjective",
                ItemSetup.Owners, Reviewers = new object[0], RelatedComponents = new[] { new { ItemID = component } }
            }))["id"];
            var finding = (JObject)await c.GetJson($"/api/Finding/{id}");
            // An update that adds a reviewer marked Approved is answered with 409; the reviewer
            // list is then emptied so the renaming PUT succeeds.
            finding["reviewers"] = JArray.FromObject(new[] { new { UserId = ItemSetup.Ben, Approved = true, DisplayName = "Okafor, Ben" } });
            Assert.Equal(409, await c.Status(HttpMethod.Put, "/api/Finding", finding));
            finding["reviewers"] = new JArray();
            finding["name"] = "Gap found";
            await c.Put("/api/Finding", finding);
            Assert.Equal(new[] { "Gap found" }, (await c.GetJson($"/api/Finding/getall?evaluationPeriodID={period}")).Values("name"));

            // After this delete with the true route flag the finding is gone from getall, yet
            // restore brings it back, as the component lookup below shows.
            await c.SendJson(HttpMethod.Delete, $"/api/Finding/{id}/true", null);
            Assert.Empty(await c.GetJson($"/api/Finding/getall?evaluationPeriodID={period}"));
            await c.Put($"/api/Finding/restore/{id}");
            Assert.Equal(new[] { "Gap found" }, (await c.GetJson($"/api/Finding/GetAllComponentFindings/{component}")).Values("name"));

            // The upload's response is not checked; the listing expects the stored name "plan",
            // the file name without its .xls extension.
            await c.PostAsync($"/api/RemediationFile?findingID={id}", new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes("plan")) { Headers = { ContentType = new MediaTypeHeaderValue("application/vnd.ms-excel") } }, "uploadedFile", "plan.xls" } });
            Assert.Equal(new[] { "plan" }, (await c.GetJson($"/api/RemediationFile/All/{id}")).Values("name"));
            // The report request carries only the period, and its findings count of 1 is the
            // restored finding.
            var report = await c.Post("/api/Report/FindingDeficiencyReport", new ItemSeed { PeriodID = period }.Request());
            Assert.Equal(1, (int)report["findingsReport"]["findings"]);
        }

        [Fact]
        public async Task AnExportedWorkbookIsImportedIntoAnotherPeriod()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (source, _, _, _) = await ItemSetup.Period(c, "Exported");
            var workbook = await Export(c, source, "Component", "Process");
            var target = await EmptyPeriod(c, 1990);

            // The target period was empty, so the single component and process listed next came
            // from the file; the stored file must match the uploaded bytes exactly, and its listed
            // name drops the .xlsx extension.
            var file = await Import(c, target, workbook, "exported.xlsx");
            Assert.Equal(new[] { "Component Exported" }, (await c.GetJson($"/api/Component/getall?evaluationPeriodID={target}")).Values("name"));
            Assert.Equal(new[] { "Process Exported" }, (await c.GetJson($"/api/Process/getall?evaluationPeriodID={target}")).Values("name"));
            Assert.Equal(workbook, await (await c.GetAsync($"/api/ImportFile/{file["id"]}")).Content.ReadAsByteArrayAsync());
            Assert.Equal(new[] { "exported" }, (await c.GetJson($"/api/ImportFile/All/{target}"))["importFiles"].Values("name"));
            await c.SendJson(HttpMethod.Delete, $"/api/ImportFile/{file["id"]}", null);
            Assert.Empty((await c.GetJson($"/api/ImportFile/All/{target}"))["importFiles"]);
        }

        [Fact]
        public async Task AWorkbookWithAMistakeGivesTheErrorsWorkbook()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (source, _, _, _) = await ItemSetup.Period(c, "Orphaned");
            var target = await EmptyPeriod(c, 1991);

            await Import(c, target, await Export(c, source, "Process"), "orphans.xlsx"); // its component is not in the workbook nor the period
            Assert.Empty(await c.GetJson($"/api/Process/getall?evaluationPeriodID={target}"));
            // The errors come from a separate download that ItemSeed.Workbook splits into sheets;
            // some row of "Import errors" must end with the file name without its extension and
            // mention Component Name in its second cell.
            var errors = (await ItemSeed.Workbook(await c.GetAsync("/api/ImportFile/Errors")))["Import errors"];
            Assert.Contains(errors, row => row.Last() == "orphans" && row[1].Contains("Component Name"));
        }

        [Fact]
        public async Task TheSignedInUsersNotificationsAreListedAndMarkedRead()
        {
            var (c, ben) = await ItemSetup.SignIn(_factory);
            var (period, _, _, _) = await ItemSetup.Period(c, "Notified"); // Ada owns its component and process, so she is notified
            // Seeding the period leaves the first client at least one unread notification, whose
            // id is then fetched on its own to check the lookup by id.
            var id = (string)(await c.GetJson("/api/Notification?getBy=NotRead")).First["id"];
            Assert.Equal(id, (string)(await c.GetJson($"/api/Notification/{id}"))["id"]);
            // A component whose primary owner is ItemSetup.Ben gives the second client an unread
            // notification; the first client's delete of it returns 418, and the notification
            // stays unread for the second client.
            await c.Post("/api/Component", new { EvaluationPeriodID = period, Number = 2, Name = "Ben's", Owners = new[] { new { UserID = ItemSetup.Ben, IsPrimary = true } } });
            var bens = (string)(await ben.GetJson("/api/Notification?getBy=NotRead")).First["id"];
            Assert.Equal(418, await c.Status(HttpMethod.Delete, $"/api/Notification/{bens}"));
            Assert.Contains(bens, (await ben.GetJson("/api/Notification?getBy=NotRead")).Values("id"));

            // Reading one notification moves it to the Read list; readall then empties NotRead for
            // the first client, while the second client's list is not checked again.
            await c.Put($"/api/Notification/read/{id}");
            Assert.Contains(id, (await c.GetJson("/api/Notification?getBy=Read")).Values("id"));
            await c.Put("/api/Notification/readall");
            Assert.Empty(await c.GetJson("/api/Notification?getBy=NotRead"));
        }

        [Fact]
        public async Task TheHierarchyShowsThePeriodsItems()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (period, _, _, _) = await ItemSetup.Period(c, "Tree");
            // Single throws unless there is exactly one component with exactly one process, so the
            // tuple comparison also checks both counts.
            var component = (await c.GetJson($"/api/Hierarchy/{period}"))["components"].Single();
            Assert.Equal(("Component Tree", "Process Tree"), ((string)component["name"], (string)component["processes"].Single()["name"]));
        }

        [Fact]
        public async Task ALicenceActivationIsAnsweredWithTheRefusal()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            // Activation with a random key returns the refusal text as a JSON string, and a later
            // request to /Reports must be redirected to /Home/License; with no Location header the
            // comparison sees null and fails.
            Assert.Equal("Licence refused: the licence key cannot be activated.", (string)await c.Post($"/api/License/activate/{Guid.NewGuid()}", null));
            Assert.Equal("/Home/License", (await c.GetAsync("/Reports")).Headers.Location?.OriginalString);
        }
    }
}
