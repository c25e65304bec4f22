/*
 * Six xUnit tests drive the admin HTTP API of one IsqmFactory per test class, getting their
 * clients from AdminApi, which signs each user in once per factory. Each test writes through POST,
 * PUT or DELETE, reads the result back and checks status codes, JSON fields, redirect targets or
 * the cells of a downloaded workbook. Send turns every reply into a Reply of status, parsed JSON
 * and Location, so an assertion can use whichever one the endpoint answers with. Since the fixture
 * is shared, data one test creates stays visible to the others in the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static GALBERIX.ISQM.Tests.AdminApi;

namespace GALBERIX.ISQM.Tests
{
    /// <summary>
    /// Application permissions, settings and branding, risk-scale defaults and the audit log.
    /// </summary>
    public class AdminTests : IClassFixture<IsqmFactory>
    {
        private readonly IsqmFactory _factory;

        public AdminTests(IsqmFactory factory) => _factory = factory;

        [Fact]
        public async Task PermissionsAreAddedUpdatedListedSearchedAndExported()
        {
            var ada = await Ada(_factory);
            // Role 1 is what the export below shows as Editor; the 201 reply already carries the
            // user's email, looked up from the user ID alone.
            var chloe = await Send(ada, "POST", "/api/ApplicationPermission", new { UserId = ChloeID, Role = 1 });
            Assert.Equal(201, chloe.Status);
            Assert.Equal("chloe.moreau@isqm.local", (string)chloe.Json["email"]);
            var dan = (await Send(ada, "POST", "/api/ApplicationPermission", new { UserId = DanID, Role = 2 })).Json;
            // Dan goes from role 2 to role 3, which reads back as Reader.
            Assert.Equal(204, (await Send(ada, "PUT", "/api/ApplicationPermission", new { ID = dan["id"], Role = 3 })).Status);
            Assert.Equal("Reader", (string)(await Send(ada, "GET", "/api/ApplicationPermission/" + dan["id"])).Json["role"]);

            var names = (await Send(ada, "GET", "/api/ApplicationPermission")).Json["applicationPermissions"].Select(p => (string)p["displayName"]).ToList();
            // Subset rather than equality, since the shared factory may hold permissions from
            // other tests; the next line checks the list is sorted by display name in ordinal
            // order.
            Assert.Subset(names.ToHashSet(), new HashSet<string> { "Lindqvist, Ada", "Moreau, Chloe", "Tanaka, Dan" });
            Assert.Equal(names.OrderBy(n => n, StringComparer.Ordinal), names);
            Assert.Equal(7, (await Send(ada, "GET", "/api/roles")).Json.Count());
            // Part of an email is enough to find a user, and Single asserts exactly one match.
            Assert.Equal("Okafor, Ben", (string)(await Send(ada, "GET", "/api/usersearch?email=ben")).Json.Single()["displayName"]);
            Assert.Equal(DanID, (string)(await Send(ada, "GET", "/api/appusersearch?email=tanaka")).Json.Single()["userID"]);
            var mentions = (await Send(ada, "GET", "/api/ApplicationPermission/AtMentionSuggestions")).Json.Select(m => (string)m["name"]);
            Assert.Contains("Moreau, Chloe", mentions);

            // Chloe's exported row has four cells with the last one empty; only Dan's first three
            // cells are compared.
            var rows = await Workbook(ada, "/api/Export/AllApplicationPermissions");
            Assert.Contains(rows, r => r.SequenceEqual(new[] { "Moreau, Chloe", "chloe.moreau@isqm.local", "Editor", "" }));
            Assert.Contains(rows, r => r.Take(3).SequenceEqual(new[] { "Tanaka, Dan", "dan.tanaka@isqm.local", "Reader" }));
        }

        [Fact]
        public async Task RolesGateAccessAndPermissionRulesHold()
        {
            var ada = await Ada(_factory);
            var ben = await Ben(_factory);
            Assert.Equal("/Forbidden", (await Send(ben, "GET", "/api/ApplicationPermission")).Location);
            // Ben's permission row ID, not his user ID, is what the PUT, DELETE and restore calls
            // below take.
            var benID = (await Send(ada, "GET", "/api/ApplicationPermission")).Json["applicationPermissions"].Single(p => (string)p["userId"] == BenID)["id"];

            // Ben already holds a permission, so adding another for him conflicts.
            Assert.Equal(409, (await Send(ada, "POST", "/api/ApplicationPermission", new { UserId = BenID, Role = 3 })).Status);
            // Role -1 is refused with a conflict while role 0 is accepted, and with role 0 Ben can
            // read the admin list that redirected him just before.
            Assert.Equal(409, (await Send(ada, "PUT", "/api/ApplicationPermission", new { ID = benID, Role = -1 })).Status);
            Assert.Equal(204, (await Send(ada, "PUT", "/api/ApplicationPermission", new { ID = benID, Role = 0 })).Status);
            Assert.Equal(200, (await Send(ben, "GET", "/api/ApplicationPermission")).Status);

            // The delete is soft: Ben loses access, his row is still listed when soft-deleted rows
            // are asked for, and restoring it gives the access back.
            Assert.Equal(204, (await Send(ada, "DELETE", "/api/ApplicationPermission/" + benID)).Status);
            Assert.Equal("/Forbidden", (await Send(ben, "GET", "/api/Default/standard")).Location);
            Assert.Contains((await Send(ada, "GET", "/api/ApplicationPermission?getSoftDeleted=true")).Json["applicationPermissions"], p => (string)p["userId"] == BenID);
            Assert.Equal(204, (await Send(ada, "PUT", "/api/ApplicationPermission/restore/" + benID)).Status);
            Assert.Equal(200, (await Send(ben, "GET", "/api/Default/standard")).Status);
        }

        [Fact]
        public async Task SettingsToggleUpdateAndBrandingImageRoundTrip()
        {
            var ada = await Ada(_factory);
            // Read first so the toggle is checked against whatever state earlier tests left.
            bool complex = (bool)(await Send(ada, "GET", "/HasComplexRisks")).Json;
            Assert.Equal(204, (await Send(ada, "PUT", "/ToggleComplexRisks")).Status);
            Assert.Equal(!complex, (bool)(await Send(ada, "GET", "/HasComplexRisks")).Json);
            // The whole settings object goes back with one field changed, so the other settings
            // are resent as they were read.
            var settings = (await Send(ada, "GET", "/GetApplicationSettings")).Json;
            settings["primaryColor"] = "#123456";
            Assert.Equal(204, (await Send(ada, "PUT", "/api/ApplicationSettings", settings)).Status);

            // The same bytes serve both uploads: under a gif name and type they are refused with
            // 400, under a png name and type accepted.
            var png = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 1, 2, 3 };
            Assert.Equal(400, (await Upload(ada, png, "logo.gif", "image/gif")).Status);
            Assert.Equal(204, (await Upload(ada, png, "logo.png", "image/png")).Status);
            settings = (await Send(ada, "GET", "/GetApplicationSettings")).Json;
            Assert.Equal("#123456", (string)settings["primaryColor"]);
            // The image URL from the settings is fetched with the same client and must give back
            // the uploaded bytes and media type.
            var url = (string)settings["brandingImageDataUrl"];
            var image = await ada.GetAsync(url);
            Assert.Equal("image/png", image.Content.Headers.ContentType.MediaType);
            Assert.Equal(png, await image.Content.ReadAsByteArrayAsync());

            Assert.Equal(204, (await Send(ada, "PUT", "/api/ApplicationSettings/RestoreDefaultBranding")).Status);
            settings = (await Send(ada, "GET", "/GetApplicationSettings")).Json;
            Assert.True(string.IsNullOrEmpty((string)settings["brandingImageDataUrl"]) && string.IsNullOrEmpty((string)settings["primaryColor"]));
            // After the defaults are restored, the old image URL answers 418, as a missing entity
            // does.
            Assert.Equal(418, (await Send(ada, "GET", url)).Status);
        }

        [Fact]
        public async Task RiskScaleDefaultsAreKeptAndMapped()
        {
            var ada = await Ada(_factory);
            var isqm1 = (await Send(ada, "POST", "/api/Default/standard", new { Name = "ISQM 1" })).Json;
            var isqm2 = (await Send(ada, "POST", "/api/Default/standard", new { Name = "ISQM 2" })).Json;
            await Send(ada, "PUT", "/api/Default/standard", new { ID = isqm2["id"], Name = "ISQM 2 revised" });
            Assert.Equal(204, (await Send(ada, "DELETE", $"/api/Default/standard/{isqm1["id"]}/true")).Status);
            var standards = (await Send(ada, "GET", "/api/Default/standard")).Json.Select(s => (string)s["name"]).ToList();
            Assert.Contains("ISQM 2 revised", standards);
            Assert.DoesNotContain("ISQM 1", standards);
            Assert.Equal("ISQM 2 revised", (string)(await Send(ada, "GET", "/api/Default/standard/" + isqm2["id"])).Json["name"]);

            // Type 3 is listed as Extreme; the batch update below renames this level and keeps its
            // type.
            var extreme = (await Send(ada, "POST", "/api/Default/risklevel", new { Name = "Extreme", Type = 3 })).Json;
            await Send(ada, "PUT", "/api/Default/BatchUpdateRiskLevels", new[] { new { ID = extreme["id"], Name = "Extreme risk", Type = 3 } });
            var levels = (await Send(ada, "GET", "/api/Default/risklevel")).Json;
            // Level reads the captured levels variable, so once it is reassigned below, lookups
            // use the fresh list.
            JToken Level(string name) => levels.Single(l => (string)l["name"] == name);
            Assert.Equal("Extreme", (string)Level("Extreme risk")["type"]);
            // After swapping the types of Low and High, the fresh read expects Low to carry
            // Significant and High to carry Small.
            Assert.Equal(204, (await Send(ada, "PUT", $"/api/Default/SwapRiskLevelType/{Level("Low")["id"]}/{Level("High")["id"]}")).Status);
            levels = (await Send(ada, "GET", "/api/Default/risklevel")).Json;
            Assert.Equal(new[] { "Significant", "Small" }, new[] { (string)Level("Low")["type"], (string)Level("High")["type"] });

            var frequent = (await Send(ada, "POST", "/api/Default/PossibilityOfOccurrence", new { Name = "Frequent", Type = 3 })).Json;
            await Send(ada, "PUT", "/api/Default/PossibilityOfOccurrence", new { ID = frequent["id"], Name = "Very frequent", Type = 3 });
            Assert.Equal("Very frequent", (string)(await Send(ada, "GET", "/api/Default/PossibilityOfOccurrence/" + frequent["id"])).Json["name"]);
            var severe = (await Send(ada, "POST", "/api/Default/SignificanceOfEffect", new { Name = "Severe", Type = 3 })).Json;
            await Send(ada, "PUT", "/api/Default/BatchUpdateSignificanceOfEffects", new[] { new { ID = severe["id"], Name = "Very severe", Type = 3 } });
            Assert.Contains((await Send(ada, "GET", "/api/Default/SignificanceOfEffect")).Json, s => (string)s["name"] == "Very severe");

            // The first cell of the complex map supplies both axis IDs; the PUT maps it to the
            // Extreme level, and the GET by those IDs returns that level's current name.
            var cell = (await Send(ada, "GET", "/api/Default/ComplexRiskLevelMap")).Json.First();
            var mapUrl = $"/api/Default/MapComplexRiskLevel/{cell["possibilityOfOccurrenceId"]}/{cell["significanceOfEffectId"]}";
            Assert.Equal(204, (await Send(ada, "PUT", "/api/Default/ComplexRiskLevelMap", new { ID = cell["id"], PossibilityOfOccurrenceId = cell["possibilityOfOccurrenceId"], SignificanceOfEffectId = cell["significanceOfEffectId"], RiskLevelId = extreme["id"] })).Status);
            Assert.Equal("Extreme risk", (string)(await Send(ada, "GET", mapUrl)).Json["name"]);
            // The batch update maps the same cell to High, checked through its label in the full
            // map.
            await Send(ada, "PUT", "/api/Default/BatchUpdateComplexRiskLevelMaps", new[] { new { ID = cell["id"], PossibilityOfOccurrenceId = cell["possibilityOfOccurrenceId"], SignificanceOfEffectId = cell["significanceOfEffectId"], RiskLevelId = Level("High")["id"] } });
            Assert.Equal("High", (string)(await Send(ada, "GET", "/api/Default/ComplexRiskLevelMap")).Json.Single(c => (string)c["id"] == (string)cell["id"])["riskLevelLabel"]);
        }

        [Fact]
        public async Task RiskScaleRulesRefuseDuplicateTypesAndProtectedDeletes()
        {
            var ada = await Ada(_factory);
            var levels = (await Send(ada, "GET", "/api/Default/risklevel")).Json;
            // Single asserts there is exactly one level of type Moderate; a map cell pointing at
            // some other level serves the protected-delete case.
            var baseLevel = levels.Single(l => (string)l["type"] == "Moderate");
            var mapped = (await Send(ada, "GET", "/api/Default/ComplexRiskLevelMap")).Json.First(c => (string)c["riskLevelId"] != (string)baseLevel["id"]);

            // Each of these is refused with 409: a level of a duplicate type, deleting the
            // Moderate level, deleting a level a map cell still uses, and mapping a cell to no
            // level.
            Assert.Equal(409, (await Send(ada, "POST", "/api/Default/risklevel", new { Name = "Another moderate", Type = 0 })).Status);
            Assert.Equal(409, (await Send(ada, "DELETE", $"/api/Default/risklevel/{baseLevel["id"]}/true")).Status);
            Assert.Equal(409, (await Send(ada, "DELETE", $"/api/Default/risklevel/{mapped["riskLevelId"]}/true")).Status);
            Assert.Equal(409, (await Send(ada, "PUT", "/api/Default/ComplexRiskLevelMap", new { ID = mapped["id"], PossibilityOfOccurrenceId = mapped["possibilityOfOccurrenceId"], SignificanceOfEffectId = mapped["significanceOfEffectId"], RiskLevelId = Guid.Empty })).Status);
            Assert.Equal(418, (await Send(ada, "GET", "/api/Default/risklevel/" + Guid.NewGuid())).Status);
            // Of the levels read at the start, three must still be listed after the refused
            // requests.
            Assert.Equal(3, (await Send(ada, "GET", "/api/Default/risklevel")).Json.Count(l => levels.Any(o => (string)o["id"] == (string)l["id"])));
        }

        [Fact]
        public async Task AuditLogPagesAndDownloadsTheChangesOfWrites()
        {
            var ada = await Ada(_factory);
            var standard = (await Send(ada, "POST", "/api/Default/standard", new { Name = "Audited" })).Json;
            await Send(ada, "PUT", "/api/Default/standard", new { ID = standard["id"], Name = "Audited twice" });

            // With a page size of 1 the page holds one log while totalLogs counts every match, at
            // least the create and the update made above.
            var page = (await Send(ada, "GET", "/api/AuditControlChange/data?searchParameters=Standard&pageSize=1")).Json;
            Assert.Single(page["changeLogs"]);
            Assert.True((int)page["totalLogs"] >= 2);
            // A page size of 300 is taken to be enough for every Standard log, which are then
            // narrowed to this standard's ID.
            var logs = (await Send(ada, "GET", "/api/AuditControlChange/data?searchParameters=Standard&pageSize=300")).Json["changeLogs"].Where(l => (string)l["entityKey"] == (string)standard["id"]).ToList();
            // Sorted so the check does not depend on the order the logs come back in.
            Assert.Equal(new[] { "Create", "Update" }, logs.Select(l => (string)l["changeType"]).OrderBy(t => t));
            Assert.All(logs, l => Assert.Equal("Lindqvist, Ada", (string)l["loggedBy"]));

            var rows = await Workbook(ada, "/api/AuditControlChange?searchParameters=Standard");
            Assert.Equal(2, rows.Count(r => r.Contains((string)standard["id"])));
            Assert.Contains(rows, r => r.Contains((string)standard["id"]) && r.Contains("Update") && r.Any(c => c.Contains("Audited twice")));
        }
    }

    /// <summary>
    /// Sign-in once per factory (Ada first, so she is the administrator) and requests that return status and body alike.
    /// </summary>
    internal static class AdminApi
    {
        /// <summary>
        /// Fixed IDs for Ben, Chloe and Dan, which the assertions compare with the userID fields
        /// the application returns.
        /// </summary>
        public const string BenID = "8b1d4e7f-2c3a-4f5b-8d6e-7a9b0c1d2e22";
        public const string ChloeID = "c5e9f0a1-6d2b-4c3e-a7f8-1b2c3d4e5f33";
        public const string DanID = "e7a0b2c4-9f1d-4a6b-b3c5-4d6e8f0a1c44";

        /// <summary>
        /// Keyed by factory instance and held only as long as that factory lives, so each fixture
        /// gets its own sign-ins, and later calls reuse the stored Task instead of signing in
        /// again.
        /// </summary>
        private static readonly ConditionalWeakTable<IsqmFactory, Task<HttpClient>> Admins = new(), Readers = new();

        public static Task<HttpClient> Ada(IsqmFactory factory) => Admins.GetValue(factory, f => f.SignIn("Ada"));

        /// <summary>
        /// Even when a test asks only for Ben, Ada's shared sign-in Task is awaited before his
        /// sign-in starts.
        /// </summary>
        public static Task<HttpClient> Ben(IsqmFactory factory) => Readers.GetValue(factory, async f => { await Ada(f); return await f.SignIn("Ben"); });

        /// <summary>
        /// Json is null unless the reply was non-empty JSON; Location is the redirect target, or
        /// null when the header is absent.
        /// </summary>
        public record Reply(int Status, JToken Json, string Location);

        public static async Task<Reply> Send(HttpClient client, string method, string url, object body = null, HttpContent content = null)
        {
            // A passed HttpContent is sent as it is, unless a body is also given, in which case
            // the serialised body replaces it.
            var request = new HttpRequestMessage(new HttpMethod(method), url) { Content = content };
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = await client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            // Only a non-empty application/json reply is parsed, so 204s, HTML pages and files
            // give null Json instead of a parse error.
            var json = response.Content.Headers.ContentType?.MediaType == "application/json" && text.Length > 0 ? JToken.Parse(text) : null;
            return new Reply((int)response.StatusCode, json, response.Headers.Location?.OriginalString);
        }

        public static Task<Reply> Upload(HttpClient client, byte[] data, string fileName, string contentType)
        {
            var file = new ByteArrayContent(data);
            file.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            // Sent as multipart form data, with the file in the brandingImage field under the
            // given file name and content type.
            return Send(client, "POST", "/api/ApplicationSettings/UploadBrandingImage", content: new MultipartFormDataContent { { file, "brandingImage", fileName } });
        }

        /// <summary>
        /// The rows of every sheet of the downloaded workbook, as cell texts.
        /// </summary>
        public static async Task<List<string[]>> Workbook(HttpClient client, string url)
        {
            // The status is not checked here, so a failed download surfaces as an error when the
            // bytes are opened as a spreadsheet.
            var bytes = await (await client.GetAsync(url)).Content.ReadAsByteArrayAsync();
            using var document = SpreadsheetDocument.Open(new MemoryStream(bytes), false);
            return document.WorkbookPart.WorksheetParts.SelectMany(p => p.Worksheet.Descendants<Row>())
                .Select(r => r.Elements<Cell>().Select(c => c.InnerText).ToArray()).ToList();
        }
    }
}
