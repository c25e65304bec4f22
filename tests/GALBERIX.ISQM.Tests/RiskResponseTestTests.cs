/*
 * Tests creating, updating, listing and deleting risks, responses and tests through the HTTP API,
 * plus the business rules the server enforces. ItemSetup signs in the two users once per factory.
 * It gives every call its own evaluation period, in a year no other call uses, so tests sharing a
 * factory never see each other's items. Its helpers build request bodies and return status codes
 * for calls that are meant to be refused. Each test posts items, then reads them back or asserts
 * the status code of a refused call. The complex-risk test switches a setting for the whole
 * factory and switches it back in a finally block.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using GALBERIX.ISQM.Data;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALBERIX.ISQM.Tests
{
    /// <summary>
    /// Setup shared by the item, file and comment tests: Ada (admin) and Ben (reader) signed in once per factory,
    /// and an evaluation period with a component and a process owned by Ada.
    /// </summary>
    internal static class ItemSetup
    {
        /// <summary>
        /// The same user IDs the sign-ins produce. The tests compare owner, tester and reviewer IDs
        /// against them.
        /// </summary>
        public const string Ada = "3f2a6c1e-5b7d-4e8a-9c01-2d4e6f8a0b11", Ben = "8b1d4e7f-2c3a-4f5b-8d6e-7a9b0c1d2e22";
        /// <summary>
        /// The only owner of every item these helpers make, marked primary so that the
        /// primary-owner rule passes.
        /// </summary>
        public static readonly object[] Owners = { new { UserID = Ada, IsPrimary = true } };
        /// <summary>
        /// The year counter behind Period. It is static, so it is shared by every factory in the
        /// test process.
        /// </summary>
        private static int _year = 2000;
        /// <summary>
        /// One sign-in task per factory. The entry is released along with the factory, and
        /// concurrent callers share one task.
        /// </summary>
        private static readonly ConditionalWeakTable<IsqmFactory, Task<(HttpClient, HttpClient)>> Clients = new();

        public static Task<(HttpClient Ada, HttpClient Ben)> SignIn(IsqmFactory factory) =>
            Clients.GetValue(factory, async f =>
            {
                var ada = await f.SignIn("Ada");
                var ben = await f.SignIn("Ben");
                await ben.GetJson("/GetCurrentUser"); // Ben's first request with a role check gives him his Reader permission
                return (ada, ben);
            });

        public static Task<JToken> Post(this HttpClient c, string url, object body) => c.SendJson(HttpMethod.Post, url, body);

        public static Task<JToken> Put(this HttpClient c, string url, object body = null) => c.SendJson(HttpMethod.Put, url, body);

        /// <summary>
        /// Always sends a JSON body, which is "null" when none is given, even for GET and DELETE.
        /// It returns the code as a number so tests can assert refusals such as 409 and 418.
        /// </summary>
        public static async Task<int> Status(this HttpClient c, HttpMethod method, string url, object body = null)
        {
            var request = new HttpRequestMessage(method, url) { Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json") };
            return (int)(await c.SendAsync(request)).StatusCode;
        }

        public static async Task<(string Period, string Component, string Process, JToken Raw)> Period(HttpClient c, string name)
        {
            // Interlocked gives every call its own year (2001, then 2002, and so on), so periods
            // from parallel tests never overlap.
            var year = Interlocked.Increment(ref _year);
            var period = await c.Post("/api/EvaluationPeriod", new { Description = name, StartDate = new DateTime(year, 1, 1), EndDate = new DateTime(year, 12, 31) });
            var component = await c.Post("/api/Component", new { EvaluationPeriodID = period["id"], Number = 1, Name = "Component " + name, Owners });
            var process = await c.Post("/api/Process", new { ComponentID = component["id"], EvaluationPeriodID = period["id"], Name = "Process " + name, Identifier = "PRC-1", Owners });
            // The raw period JSON is returned too, so tests can reuse fields such as endDate.
            return ((string)period["id"], (string)component["id"], (string)process["id"], period);
        }

        /// <summary>
        /// Returned as a JObject so tests can add or change fields, such as related objectives or
        /// scores, before posting. It sets no risk level or scores.
        /// </summary>
        public static JObject Risk(string period, string process, string name, string identifier) => JObject.FromObject(new
        {
            ProcessID = process, EvaluationPeriodID = period, Name = name, Identifier = identifier, AssessmentRationale = "rationale",
            IdentificationDate = DateTime.Today, IdentificationReason = "reason", Owners
        });

        /// <summary>
        /// Each given risk becomes a related-risk entry by its id. With no risks the list is empty,
        /// while IsSpecificResponse stays true.
        /// </summary>
        public static object Response(string period, string name, string identifier, params JToken[] risks) => new
        {
            EvaluationPeriodID = period, Name = name, Identifier = identifier, ResponseType = "Control", ResponseDetails = "details", IsSpecificResponse = true,
            ImplementationDate = DateTime.Today, ImplementationReason = "reason", Owners, RelatedRisks = risks.Select(r => new { ItemID = r["id"] })
        };

        /// <summary>
        /// Sorts the values as strings, so asserts do not depend on the order the API lists items
        /// in.
        /// </summary>
        public static string[] Values(this JToken list, string field) => list.Select(x => (string)x[field]).OrderBy(x => x).ToArray();
    }

    public class RiskResponseTestTests : IClassFixture<IsqmFactory>
    {
        private readonly IsqmFactory _factory;

        public RiskResponseTestTests(IsqmFactory factory) => _factory = factory;

        [Fact]
        public async Task RisksAreCreatedUpdatedAndListed()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (period, _, process, _) = await ItemSetup.Period(c, "Risks");
            // An empty period starts at RSK-1. After two risks the next one is RSK-3.
            Assert.Equal("RSK-1", (string)await c.GetJson($"/api/Risk/nextavailableidentifier?evaluationPeriodID={period}"));
            var fraud = await c.Post("/api/Risk", ItemSetup.Risk(period, process, "Fraud", "RSK-1"));
            await c.Post("/api/Risk", ItemSetup.Risk(period, process, "Outage", "RSK-2"));

            var risk = (JObject)await c.GetJson($"/api/Risk/{fraud["id"]}");
            risk["name"] = "Fraud risk";
            risk["relatedObjectives"] = null;
            ((JArray)risk["owners"]).Add(JObject.FromObject(new { userID = ItemSetup.Ben, isPrimary = false, displayName = "Okafor, Ben", email = "ben.okafor@isqm.local" }));
            await c.Put("/api/Risk", risk);

            var updated = await c.GetJson($"/api/Risk/{fraud["id"]}");
            Assert.Equal("Fraud risk", (string)updated["name"]);
            // Both owners are kept after the PUT, and sorting puts Ada's ID before Ben's.
            Assert.Equal(new[] { ItemSetup.Ada, ItemSetup.Ben }, updated["owners"].Values("userID"));
            Assert.Equal(new[] { "Fraud risk", "Outage" }, (await c.GetJson($"/api/Risk/getall?evaluationPeriodID={period}")).Values("name"));
            Assert.Equal("RSK-3", (string)await c.GetJson($"/api/Risk/nextavailableidentifier?evaluationPeriodID={period}"));
        }

        [Fact]
        public async Task RiskGetAndPutKeepItsProcessAndObjectiveLinks()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (period, component, process, _) = await ItemSetup.Period(c, "Risk links");
            // Uses the name as the identifier too; the test passes OBJ-1 and OBJ-2.
            async Task<string> objective(string name) => (string)(await c.Post("/api/Objective", new { ComponentID = component, EvaluationPeriodID = period, Name = name, Identifier = name, Owners = ItemSetup.Owners, Standards = new object[0], Citations = new object[0] }))["id"];
            var (ethics, staffing) = (await objective("OBJ-1"), await objective("OBJ-2"));
            var body = ItemSetup.Risk(period, process, "Fraud", "RSK-1");
            body["RelatedObjectives"] = JArray.FromObject(new[] { new { ItemID = ethics } });
            var created = await c.Post("/api/Risk", body);
            // The risk is given a response before it is read back, so the objective update happens
            // while a response links it.
            await c.Post("/api/Response", ItemSetup.Response(period, "Review", "RSP-1", created));

            var risk = (JObject)await c.GetJson($"/api/Risk/{created["id"]}");
            Assert.Equal((process, ethics), ((string)risk["processID"], (string)risk["relatedObjectives"].Single()["itemID"]));
            risk["relatedObjectives"] = JArray.FromObject(new[] { new { itemID = staffing } });
            await c.Put("/api/Risk", risk);
            risk = (JObject)await c.GetJson($"/api/Risk/{created["id"]}");
            // The PUT replaces the objective link with the new one and keeps the process.
            Assert.Equal((process, staffing), ((string)risk["processID"], (string)risk["relatedObjectives"].Single()["itemID"]));
        }

        [Fact]
        public async Task RiskGetKeepsTheStoredOccurrenceAndEffect()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (period, _, process, _) = await ItemSetup.Period(c, "Risk scores");
            // Takes the third entry of each lookup list.
            var (likely, major) = ((await c.GetJson("/api/Default/PossibilityOfOccurrence"))[2]["id"], (await c.GetJson("/api/Default/SignificanceOfEffect"))[2]["id"]);
            var body = ItemSetup.Risk(period, process, "Fraud", "RSK-1");
            (body["PossibilityOfOccurrenceID"], body["SignificanceOfEffectID"]) = (likely, major); // references alone, no type numbers
            var risk = await c.GetJson($"/api/Risk/{(await c.Post("/api/Risk", body))["id"]}");
            // The read returns the same IDs that were posted.
            Assert.Equal(((string)likely, (string)major), ((string)risk["possibilityOfOccurrenceID"], (string)risk["significanceOfEffectID"]));
        }

        [Fact]
        public async Task UpdatesAfterOwnerChangesKeepTheirChangesNoticesAndRemovals()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (period, _, process, _) = await ItemSetup.Period(c, "Owner changes");
            var fraud = await c.Post("/api/Risk", ItemSetup.Risk(period, process, "Fraud", "RSK-1"));
            // The response links both Fraud and Outage.
            var response = await c.Post("/api/Response", ItemSetup.Response(period, "Review", "RSP-1", fraud, await c.Post("/api/Risk", ItemSetup.Risk(period, process, "Outage", "RSK-2"))));
            // Reads the item, applies the change, and PUTs the whole body back. It returns the
            // status code instead of the body.
            async Task<int> put(string kind, JToken item, Action<JObject> change)
            {
                var body = (JObject)await c.GetJson($"/api/{kind}/{item["id"]}");
                change(body);
                return await c.Status(HttpMethod.Put, $"/api/{kind}", body);
            }

            await put("Response", response, r =>
            {
                // Ben becomes the only, and primary, owner, and the response's risk links are
                // cleared.
                r["owners"] = JArray.FromObject(new[] { new { userID = ItemSetup.Ben, isPrimary = true, displayName = "Okafor, Ben", email = "ben.okafor@isqm.local" } });
                r["relatedRisks"] = new JArray();
            });
            var updated = await c.GetJson($"/api/Response/{response["id"]}");
            // Both changes are kept: Ben is the single owner and no risks remain.
            Assert.Equal((ItemSetup.Ben, 0), ((string)updated["owners"].Single()["userID"], updated["relatedRisks"].Count()));

            foreach (var description in new[] { "first", "second" })
                await put("Risk", fraud, r => r["description"] = description);
            // Changes the name and adds Ben as owner in one update. The notice checked next comes
            // from this change.
            await put("Risk", fraud, r => { r["name"] = "Fraud risk"; ((JArray)r["owners"]).Add(JObject.FromObject(new { userID = ItemSetup.Ben, isPrimary = false, displayName = "Okafor, Ben", email = "ben.okafor@isqm.local" })); });
            using (var scope = _factory.Services.CreateScope())
            await using (var db = new SqlConnection(scope.ServiceProvider.GetRequiredService<IConnectionStringService>().GetApplicationConnectionString()))
                Assert.Contains(await db.QueryAsync<string>("SELECT Content FROM Notification WHERE ItemID = @id", new { id = (string)fraud["id"] }), n => n.Contains("Name changed") && n.EndsWith("Owners updated."));
            // "third" gives the same summary as "second", whose notice Ben has not had yet.
            Assert.Equal(204, await put("Risk", fraud, r => r["description"] = "third"));
            // The description is really stored, not just answered with 204.
            Assert.Equal("third", (string)(await c.GetJson($"/api/Risk/{fraud["id"]}"))["description"]);
        }

        [Fact]
        public async Task ComplexRisksTakeTheirLevelFromOccurrenceAndEffect()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (period, _, process, _) = await ItemSetup.Period(c, "Complex");
            var occurrences = await c.GetJson("/api/Default/PossibilityOfOccurrence");
            var effects = await c.GetJson("/api/Default/SignificanceOfEffect");
            // Turns the setting on for the whole factory. The finally block turns it off again, so
            // other tests keep their state.
            await c.Put("/ToggleComplexRisks");
            try
            {
                // With the setting on, a risk with no occurrence or effect is refused.
                Assert.Equal(409, await c.Status(HttpMethod.Post, "/api/Risk", ItemSetup.Risk(period, process, "No effect", "RSK-1")));
                var body = ItemSetup.Risk(period, process, "Scored", "RSK-1");
                body["PossibilityOfOccurrence"] = 2;
                // The numeric score and its lookup ID are both sent, using the same list position,
                // 2.
                body["PossibilityOfOccurrenceID"] = occurrences[2]["id"];
                body["SignificanceOfEffect"] = 2;
                body["SignificanceOfEffectID"] = effects[2]["id"];
                var created = await c.Post("/api/Risk", body);
                // The expected level is the one the API maps from the third occurrence and the
                // third effect.
                var high = await c.GetJson($"/api/Default/MapComplexRiskLevel/{occurrences[2]["id"]}/{effects[2]["id"]}");
                Assert.Equal((string)high["id"], (string)created["riskLevelID"]);

                var risk = (JObject)await c.GetJson($"/api/Risk/{created["id"]}");
                Assert.Equal((string)occurrences[2]["id"], (string)risk["possibilityOfOccurrenceID"]);
                risk["possibilityOfOccurrence"] = 0;
                // Only the numeric scores are set to 0 while the lookup IDs stay as they were. The
                // assert that follows expects the level of the first entries, so the scores decide
                // it.
                risk["significanceOfEffect"] = 0;
                risk["relatedObjectives"] = null;
                await c.Put("/api/Risk", risk);
                var low = await c.GetJson($"/api/Default/MapComplexRiskLevel/{occurrences[0]["id"]}/{effects[0]["id"]}");
                Assert.Equal((string)low["id"], (string)(await c.GetJson($"/api/Risk/{created["id"]}"))["riskLevelID"]);
                // Makes sure the two mapped levels differ, so that the previous assert shows a
                // real change.
                Assert.NotEqual((string)high["id"], (string)low["id"]);
            }
            finally
            {
                await c.Put("/ToggleComplexRisks");
            }
        }

        [Fact]
        public async Task ResponsesAreCreatedWithTheirRisksAndLookupsListed()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (period, _, process, _) = await ItemSetup.Period(c, "Responses");
            var risk = await c.Post("/api/Risk", ItemSetup.Risk(period, process, "Fraud", "RSK-1"));
            var created = await c.Post("/api/Response", ItemSetup.Response(period, "Review", "RSP-1", risk));
            // A response with no risks, to check that the list shows both.
            await c.Post("/api/Response", ItemSetup.Response(period, "Policy", "RSP-2"));

            var response = (JObject)await c.GetJson($"/api/Response/{created["id"]}");
            // The read carries each linked risk's identifier, not only its id.
            Assert.Equal("RSK-1", (string)response["relatedRisks"].Single()["identifier"]);
            response["name"] = "Monthly review";
            await c.Put("/api/Response", response);
            Assert.Equal("Monthly review", (string)(await c.GetJson($"/api/Response/{created["id"]}"))["name"]);
            Assert.Equal(new[] { "Monthly review", "Policy" }, (await c.GetJson($"/api/Response/getall?evaluationPeriodID={period}")).Values("name"));
            // Two responses are made, so RSP-3 is next.
            Assert.Equal("RSP-3", (string)await c.GetJson($"/api/Response/nextavailableidentifier?evaluationPeriodID={period}"));

            Assert.Equal(new[] { "Control", "Policy", "Procedure" }, (await c.GetJson("/api/Response/ResponseTypes")).Values("type"));
            Assert.Equal(new[] { "Detective", "Preventative" }, (await c.GetJson("/api/Response/PreventionTypes")).Values("type"));
            Assert.Equal(new[] { "Automated", "Manual", "ManualITDependent" }, (await c.GetJson("/api/Response/AutomationTypes")).Values("type"));
        }

        [Fact]
        public async Task TestsAreCreatedUpdatedAndListedWithTheirTesters()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (period, _, _, raw) = await ItemSetup.Period(c, "Tests");
            var response = await c.Post("/api/Response", ItemSetup.Response(period, "Review", "RSP-1"));
            // Posted with true and a ResponseID. The other test below is posted with false and no
            // response.
            var created = await c.Post("/api/Test/true", new
            {
                ResponseID = response["id"], EvaluationPeriodID = period, Identifier = "TST-1", Name = "Walkthrough", Status = "NotStarted", DueDate = raw["endDate"], // the period's last second, saved again below
                Testers = new[] { new { UserID = ItemSetup.Ada } }, Reviewers = new[] { new { UserID = ItemSetup.Ben } }
            });
            // A completed test carries a start date, both effectiveness flags and a conclusion.
            await c.Post("/api/Test/false", new
            {
                EvaluationPeriodID = period, Identifier = "TST-2", Name = "Sample", Status = "Completed", StartDate = DateTime.Today, DesignEffectiveness = true,
                OperatingEffectiveness = true, Conclusion = true, Testers = new[] { new { UserID = ItemSetup.Ben } }
            });

            var test = (JObject)await c.GetJson($"/api/Test/{created["id"]}");
            // The response link comes back as relatedResponse with that response's id.
            Assert.Equal((string)response["id"], (string)test["relatedResponse"]["itemID"]);
            Assert.Equal(ItemSetup.Ben, (string)test["reviewers"].Single()["userID"]);
            test["name"] = "Walkthrough 2";
            await c.Put("/api/Test/true", test);
            Assert.Equal(new[] { "Sample", "Walkthrough 2" }, (await c.GetJson($"/api/Test/getall?evaluationPeriodID={period}")).Values("name"));
            // Lists the testers across both tests: Ada from the first and Ben from the second.
            Assert.Equal(new[] { ItemSetup.Ada, ItemSetup.Ben }, (await c.GetJson($"/api/Test/GetAllTesters/{period}")).Values("userID"));
            Assert.Equal("TST-3", (string)await c.GetJson($"/api/Test/nextavailableidentifier?evaluationPeriodID={period}"));
            // The status list has six entries.
            Assert.Equal(6, (await c.GetJson("/api/Test/StatusTypes")).Count());
        }

        [Fact]
        public async Task NormalTestsAreCreatedNotStartedOrInProgressWithoutResults()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (period, _, _, _) = await ItemSetup.Period(c, "Open tests");
            await c.Post("/api/Test/false", new { EvaluationPeriodID = period, Identifier = "TST-1", Name = "Open", Status = "NotStarted" });
            // An in-progress test may carry effectiveness flags as long as it has no conclusion.
            await c.Post("/api/Test/false", new { EvaluationPeriodID = period, Identifier = "TST-2", Name = "Started", Status = "InProgress", StartDate = DateTime.Today, DesignEffectiveness = true, OperatingEffectiveness = true });
            Assert.Equal(new[] { "Open", "Started" }, (await c.GetJson($"/api/Test/getall?evaluationPeriodID={period}")).Values("name"));
        }

        [Fact]
        public async Task ItemRulesRefuseDuplicatesRelatedDeletesAndUnknownIds()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (period, _, process, _) = await ItemSetup.Period(c, "Rules");
            var risk = await c.Post("/api/Risk", ItemSetup.Risk(period, process, "Fraud", "RSK-1"));
            var response = await c.Post("/api/Response", ItemSetup.Response(period, "Review", "RSP-1", risk));
            var test = await c.Post("/api/Test/true", new { ResponseID = response["id"], EvaluationPeriodID = period, Identifier = "TST-1", Name = "Walkthrough", Status = "NotStarted" });

            // The same name with a new identifier is refused as a duplicate.
            Assert.Equal(409, await c.Status(HttpMethod.Post, "/api/Risk", ItemSetup.Risk(period, process, "Fraud", "RSK-2")));
            // Review is a response name already in use, so it is refused.
            Assert.Equal(409, await c.Status(HttpMethod.Post, "/api/Response", ItemSetup.Response(period, "Review", "RSP-2")));
            // A not-started test that carries a conclusion is refused.
            Assert.Equal(409, await c.Status(HttpMethod.Post, "/api/Test/false", new { EvaluationPeriodID = period, Identifier = "TST-2", Name = "Open", Status = "NotStarted", Conclusion = true }));
            var noPrimary = ItemSetup.Risk(period, process, "Orphan", "RSK-3");
            noPrimary["Owners"][0]["IsPrimary"] = false;
            // A risk whose only owner is not primary is refused.
            Assert.Equal(409, await c.Status(HttpMethod.Post, "/api/Risk", noPrimary));
            // The risk still has a response, so deleting it is refused.
            Assert.Equal(409, await c.Status(HttpMethod.Delete, $"/api/Risk/{risk["id"]}/true"));

            // The response still has a test, so it cannot be deleted until that test is gone.
            Assert.Equal(409, await c.Status(HttpMethod.Delete, $"/api/Response/{response["id"]}/true"));
            await c.SendJson(HttpMethod.Delete, $"/api/Test/{test["id"]}/true", null);
            await c.SendJson(HttpMethod.Delete, $"/api/Response/{response["id"]}/true", null);
            Assert.Empty(await c.GetJson($"/api/Test/getall?evaluationPeriodID={period}"));
            Assert.Empty(await c.GetJson($"/api/Response/getall?evaluationPeriodID={period}"));
            // The response is restored before its test, and both lists then show one item again.
            await c.Put($"/api/Response/restore/{response["id"]}");
            await c.Put($"/api/Test/restore/{test["id"]}");
            Assert.Single(await c.GetJson($"/api/Test/getall?evaluationPeriodID={period}"));
            Assert.Single(await c.GetJson($"/api/Response/getall?evaluationPeriodID={period}"));

            var unknown = Guid.NewGuid();
            foreach (var kind in new[] { "Risk", "Test" })
                Assert.Equal(418, await c.Status(HttpMethod.Get, $"/api/{kind}/{unknown}"));
            Assert.Equal(418, await c.Status(HttpMethod.Delete, $"/api/Risk/{unknown}/true"));
            Assert.Equal(418, await c.Status(HttpMethod.Put, $"/api/Risk/restore/{unknown}"));
        }

        [Fact]
        public async Task FrozenPeriodRefusesItemChanges()
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (period, _, process, raw) = await ItemSetup.Period(c, "Frozen");
            var risk = await c.Post("/api/Risk", ItemSetup.Risk(period, process, "Fraud", "RSK-1"));
            // An evaluation is made, dated at the period's last day, and then the period is
            // frozen.
            await c.Post("/api/Evaluation", new { EvaluationPeriodID = period, Name = "Year end", AsAtDate = raw["endDate"] });
            await c.Put($"/api/EvaluationPeriod/Freeze/{period}");

            Assert.Equal(409, await c.Status(HttpMethod.Post, "/api/Risk", ItemSetup.Risk(period, process, "Outage", "RSK-2")));
            Assert.Equal(409, await c.Status(HttpMethod.Post, "/api/Response", ItemSetup.Response(period, "Review", "RSP-1")));
            Assert.Equal(409, await c.Status(HttpMethod.Post, "/api/Test/true", new { EvaluationPeriodID = period, Identifier = "TST-1", Name = "Walkthrough", Status = "NotStarted" }));
            // Deleting is refused as well.
            Assert.Equal(409, await c.Status(HttpMethod.Delete, $"/api/Risk/{risk["id"]}/true"));
            // The risk made before the freeze is still the only one listed.
            Assert.Single(await c.GetJson($"/api/Risk/getall?evaluationPeriodID={period}"));
        }
    }
}
