/*
 * Tests evaluation periods and the evaluations inside them: create, list, update, freeze, roll
 * forward, soft delete and restore, all through HTTP. The statically imported AdminApi supplies
 * the Ada sign-in, Send, its Reply (Status and Json) and ChloeID. Periods may not overlap (an
 * overlap is answered with 409), so each test creates periods only in its own calendar years, and
 * those years are never reused across tests. Refusals are checked through the status code the API
 * returns: 409 for a rule broken, 418 for an unknown id, 204 for a successful change.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static GALBERIX.ISQM.Tests.AdminApi;

namespace GALBERIX.ISQM.Tests
{
    /// <summary>
    /// Evaluation periods and evaluations. Each test keeps to its own years, so no two overlap.
    /// </summary>
    public class EvaluationPeriodTests : IClassFixture<IsqmFactory>
    {
        private readonly IsqmFactory _factory;

        public EvaluationPeriodTests(IsqmFactory factory) => _factory = factory;

        /// <summary>
        /// Always creates a whole calendar year. It asserts 201 itself, so a clash with a period
        /// that already exists fails here and not in the caller.
        /// </summary>
        private static async Task<JToken> Period(HttpClient ada, string description, int year)
        {
            var created = await Send(ada, "POST", "/api/EvaluationPeriod", new { Description = description, StartDate = $"{year}-01-01", EndDate = $"{year}-12-31" });
            Assert.Equal(201, created.Status);
            return created.Json;
        }

        /// <summary>
        /// Returns the raw Reply, not just its JSON, so callers can assert on refused creates. A
        /// null operational value sends no operational evaluators.
        /// </summary>
        private static Task<Reply> Evaluation(HttpClient ada, JToken period, string name, string asAt, object operational = null) =>
            Send(ada, "POST", "/api/Evaluation", new { EvaluationPeriodID = period["id"], Name = name, AsAtDate = asAt, OperationalEvaluators = operational });

        [Fact]
        public async Task PeriodsAreCreatedListedUpdatedAndTheCurrentOneIsFound()
        {
            var ada = await Ada(_factory);
            var first = await Period(ada, "List 2001", 2001);
            var second = await Period(ada, "List 2002", 2002);
            var list = (await Send(ada, "GET", "/api/EvaluationPeriod/List")).Json.Select(p => (string)p["id"]).ToList();
            // The 2002 period comes before the 2001 period in the list, and the 2001 period is
            // present at all (IndexOf is not -1).
            Assert.True(list.IndexOf((string)second["id"]) < list.IndexOf((string)first["id"]) && list.IndexOf((string)first["id"]) >= 0);
            var page = (await Send(ada, "GET", "/api/EvaluationPeriod?searchParameters=List&orderBy=StartDate&isDescending=false&pageSize=1&page=1")).Json;
            Assert.Equal((string)second["id"], (string)page["evaluationPeriods"].Single()["id"]);

            // The fetched JSON is edited in place and sent back whole, so every other field keeps
            // its stored value.
            first["description"] = "List 2001 revised";
            Assert.Equal(204, (await Send(ada, "PUT", "/api/EvaluationPeriod", first)).Status);
            Assert.Equal("List 2001 revised", (string)(await Send(ada, "GET", "/api/EvaluationPeriod/" + first["id"])).Json["description"]);

            // The id of the current period comes back as a bare JSON string.
            var currentID = (string)(await Send(ada, "GET", "/api/EvaluationPeriod/currentevaluationperiod")).Json;
            var current = (await Send(ada, "GET", "/api/EvaluationPeriod/" + currentID)).Json;
            // The period found covers today's date.
            Assert.InRange(DateTime.Now, (DateTime)current["startDate"], (DateTime)current["endDate"]);
            // Asking a second time gives the same id.
            Assert.Equal(currentID, (string)(await Send(ada, "GET", "/api/EvaluationPeriod/currentevaluationperiod")).Json);

            var held = (string)(await Send(ada, "POST", "/api/Component", new { EvaluationPeriodID = currentID, Number = 1, Name = "Held", Owners = new object[0] })).Json["id"];
            // Even a hard delete (false) of a period that still holds a component is refused, and
            // the component survives.
            Assert.Equal(409, (await Send(ada, "DELETE", $"/api/EvaluationPeriod/{currentID}/false")).Status);
            Assert.Equal(200, (await Send(ada, "GET", "/api/Component/" + held)).Status);
        }

        [Fact]
        public async Task OverlapsAreRefusedAndSoftDeleteRestores()
        {
            var ada = await Ada(_factory);
            var first = await Period(ada, "Rules 2004", 2004);
            var second = await Period(ada, "Rules 2005", 2005);
            // July 2004 to June 2005 overlaps both existing periods, so the create is refused.
            Assert.Equal(409, (await Send(ada, "POST", "/api/EvaluationPeriod", new { Description = "Overlap", StartDate = "2004-07-01", EndDate = "2005-06-30" })).Status);
            second["startDate"] = "2004-12-01";
            // Moving the 2005 period's start into December 2004 would overlap the 2004 period, so
            // the update is refused too.
            Assert.Equal(409, (await Send(ada, "PUT", "/api/EvaluationPeriod", second)).Status);
            // An id that does not exist is answered with 418.
            Assert.Equal(418, (await Send(ada, "GET", "/api/EvaluationPeriod/" + Guid.NewGuid())).Status);

            Assert.Equal(200, (await Evaluation(ada, second, "Held", "2005-03-31")).Status);
            // A period that holds an evaluation cannot be soft-deleted; the 2004 period holds
            // none, so the next delete succeeds.
            Assert.Equal(409, (await Send(ada, "DELETE", $"/api/EvaluationPeriod/{second["id"]}/true")).Status);
            Assert.Equal(204, (await Send(ada, "DELETE", $"/api/EvaluationPeriod/{first["id"]}/true")).Status);
            Assert.DoesNotContain((await Send(ada, "GET", "/api/EvaluationPeriod/List")).Json, p => (string)p["id"] == (string)first["id"]);
            Assert.Equal(204, (await Send(ada, "PUT", "/api/EvaluationPeriod/restore/" + first["id"])).Status);
            Assert.Contains((await Send(ada, "GET", "/api/EvaluationPeriod/List")).Json, p => (string)p["id"] == (string)first["id"]);
        }

        [Fact]
        public async Task FrozenPeriodRefusesEdits()
        {
            var ada = await Ada(_factory);
            var period = await Period(ada, "Frozen 2006", 2006);
            // A period with no evaluation cannot be frozen.
            Assert.Equal(409, (await Send(ada, "PUT", "/api/EvaluationPeriod/Freeze/" + period["id"])).Status);
            var evaluation = (await Send(ada, "GET", "/api/Evaluation/" + (await Evaluation(ada, period, "Year end", "2006-12-31")).Json["id"])).Json;
            // Once an evaluation exists, freezing succeeds, and freezing a second time still
            // returns 204.
            Assert.Equal(204, (await Send(ada, "PUT", "/api/EvaluationPeriod/Freeze/" + period["id"])).Status);
            Assert.Equal(204, (await Send(ada, "PUT", "/api/EvaluationPeriod/Freeze/" + period["id"])).Status);

            // Reloaded so that the PUT below sends the stored, frozen state.
            period = (await Send(ada, "GET", "/api/EvaluationPeriod/" + period["id"])).Json;
            Assert.True((bool)period["isFrozen"]);
            period["description"] = "Changed";
            Assert.Equal(409, (await Send(ada, "PUT", "/api/EvaluationPeriod", period)).Status);
            Assert.Equal(409, (await Send(ada, "DELETE", $"/api/EvaluationPeriod/{period["id"]}/true")).Status);
            // Adding an evaluation to a frozen period is refused too.
            Assert.Equal(409, (await Evaluation(ada, period, "Late", "2006-11-30")).Status);
            evaluation["name"] = "Renamed";
            Assert.Equal(409, (await Send(ada, "PUT", "/api/Evaluation/Update", evaluation)).Status);
            var open = await Period(ada, "Open 2013", 2013);
            // Moving the evaluation out to an open period is still refused, because its own period
            // is frozen. The copy leaves the evaluation object itself unchanged for the retry
            // after unfreezing.
            Assert.Equal(409, (await Send(ada, "PUT", "/api/Evaluation/Update", new JObject((JObject)evaluation) { ["evaluationPeriodID"] = open["id"], ["asAtDate"] = "2013-12-31" })).Status);
            Assert.Equal(409, (await Send(ada, "DELETE", $"/api/Evaluation/{evaluation["id"]}/true")).Status);

            Assert.Equal(204, (await Send(ada, "PUT", "/api/EvaluationPeriod/UnFreeze/" + period["id"])).Status);
            // The same rename that was refused above now succeeds.
            Assert.Equal(204, (await Send(ada, "PUT", "/api/Evaluation/Update", evaluation)).Status);
        }

        [Fact]
        public async Task RollForwardCopiesItemsOnceFromAnEvaluatedPeriod()
        {
            var ada = await Ada(_factory);
            var from = await Period(ada, "Roll 2007", 2007);
            var to = await Period(ada, "Roll 2008", 2008);
            Assert.Equal(201, (await Send(ada, "POST", "/api/Component", new { EvaluationPeriodID = from["id"], Number = 1, Name = "Leadership", Owners = new object[0] })).Status);
            // Rolling forward from a period that is not yet marked evaluated is refused.
            Assert.Equal(409, (await Send(ada, "PUT", $"/api/EvaluationPeriod/RollForward/{from["id"]}/{to["id"]}")).Status);

            // The period is marked evaluated through an ordinary period update.
            from["evaluated"] = true;
            await Send(ada, "PUT", "/api/EvaluationPeriod", from);
            Assert.Equal(204, (await Send(ada, "PUT", $"/api/EvaluationPeriod/RollForward/{from["id"]}/{to["id"]}")).Status);
            Assert.Contains((await Send(ada, "GET", "/api/Component/getall?evaluationPeriodID=" + to["id"])).Json, c => (string)c["name"] == "Leadership");
            Assert.True((bool)(await Send(ada, "GET", "/api/EvaluationPeriod/" + from["id"])).Json["hasRolledForward"]);
            // A period that has already rolled forward cannot roll forward again, and
            // hasRolledForward records this.
            Assert.Equal(409, (await Send(ada, "PUT", $"/api/EvaluationPeriod/RollForward/{from["id"]}/{to["id"]}")).Status);
        }

        [Fact]
        public async Task RollForwardLeavesUnlinkedResponsesWithTheirTestsAndFindingsAndTheSourceDueDates()
        {
            var ada = await Ada(_factory);
            var from = await Period(ada, "Roll 2011", 2011);
            var to = await Period(ada, "Roll 2012", 2012);
            // Ada is the single, primary owner of every item in this test.
            var owners = new[] { new { UserID = (string)(await Send(ada, "GET", "/GetCurrentUser")).Json["userID"], IsPrimary = true } };
            var component = (await Send(ada, "POST", "/api/Component", new { EvaluationPeriodID = from["id"], Number = 1, Name = "Resources", Owners = owners })).Json["id"];
            var requirement = (await Send(ada, "POST", "/api/Requirement", new { ComponentID = component, EvaluationPeriodID = from["id"], Name = "Staffing", Identifier = "RQ-1", Owners = owners, Standards = new object[0], Citations = new object[0] })).Json["id"];
            string test = null;
            // Creates two responses, each with one test: "Linked" is tied to the requirement and
            // "Unlinked" to nothing. The loop runs in order, so afterwards test holds the id of
            // the Unlinked response's test.
            foreach (var (name, requirements) in new[] { ("Linked", new object[] { new { ItemID = requirement } }), ("Unlinked", new object[0]) })
            {
                var response = (await Send(ada, "POST", "/api/Response", new { EvaluationPeriodID = from["id"], Name = name, Identifier = name, ResponseType = "Policy", ResponseDetails = "d", ImplementationDate = "2011-01-31", ImplementationReason = "i", Owners = owners, RelatedRisks = new object[0], RelatedRequirements = requirements, RelatedFindings = new object[0] })).Json["id"];
                test = (string)(await Send(ada, "POST", "/api/Test/true", new { ResponseID = response, EvaluationPeriodID = from["id"], Identifier = name, Name = name + " test", Status = "InProgress", DueDate = "2011-06-30", Testers = owners, Reviewers = owners, RelatedFindings = new object[0] })).Json["id"];
            }

            // This finding's only related test is the unlinked one.
            await Send(ada, "POST", "/api/Finding", new { EvaluationPeriodID = from["id"], Identifier = "F-1", Name = "On the unlinked test", Status = "AssessmentInProgress", Evaluation = "Finding", Nature = "QualityResponse",
                Owners = owners, Reviewers = new object[0], RelatedTests = new[] { new { ItemID = test } } });

            from["evaluated"] = true;
            await Send(ada, "PUT", "/api/EvaluationPeriod", from);
            Assert.Equal(204, (await Send(ada, "PUT", $"/api/EvaluationPeriod/RollForward/{from["id"]}/{to["id"]}")).Status);
            // Only the response tied to a requirement is copied into the new period, and only its
            // test goes with it.
            Assert.Equal("Linked", (string)(await Send(ada, "GET", "/api/Response/getall?evaluationPeriodID=" + to["id"])).Json.Single()["name"]);
            Assert.Equal("Linked test", (string)(await Send(ada, "GET", "/api/Test/getall?evaluationPeriodID=" + to["id"])).Json.Single()["name"]);
            // The source test keeps its own due date after the roll.
            Assert.Equal(new DateTime(2011, 6, 30), (DateTime?)(await Send(ada, "GET", "/api/Test/" + test)).Json["dueDate"]);
            // The finding tied only to the test that stayed behind is not copied.
            Assert.Empty((await Send(ada, "GET", "/api/Finding/getall?evaluationPeriodID=" + to["id"])).Json);
        }

        [Fact]
        public async Task EvaluationsAreCreatedListedAndUpdated()
        {
            var ada = await Ada(_factory);
            var period = await Period(ada, "Evaluations 2009", 2009);
            // Chloe is named as an operational evaluator when the evaluation is created, and the
            // update below leaves her in place.
            var midYear = (await Evaluation(ada, period, "Mid-year", "2009-06-30", new[] { new { UserID = ChloeID, UserDisplayName = "Moreau, Chloe" } })).Json;
            await Evaluation(ada, period, "Year end", "2009-12-31");
            var all = (await Send(ada, "GET", "/api/Evaluation/All/" + period["id"])).Json;
            // Sorted, because the order of the list is not part of the check.
            Assert.Equal(new[] { "Mid-year", "Year end" }, all.Select(e => (string)e["name"]).OrderBy(n => n));

            // The full evaluation is fetched first so that the PUT sends every field.
            var evaluation = (await Send(ada, "GET", "/api/Evaluation/" + midYear["id"])).Json;
            evaluation["name"] = "Mid-year review";
            evaluation["operationalEvaluated"] = true;
            Assert.Equal(204, (await Send(ada, "PUT", "/api/Evaluation/Update", evaluation)).Status);
            evaluation = (await Send(ada, "GET", "/api/Evaluation/" + midYear["id"])).Json;
            Assert.Equal("Mid-year review", (string)evaluation["name"]);
            Assert.True((bool)evaluation["operationalEvaluated"]);
            Assert.Equal(ChloeID, (string)evaluation["operationalEvaluators"].Single()["userID"]);
        }

        [Fact]
        public async Task EvaluationDatesAreUniqueAndSoftDeleteRestores()
        {
            var ada = await Ada(_factory);
            var period = await Period(ada, "Evaluations 2010", 2010);
            var evaluation = (await Evaluation(ada, period, "Quarter", "2010-03-31")).Json;
            // A second evaluation with the same as-at date in the same period is refused.
            Assert.Equal(409, (await Evaluation(ada, period, "Same day", "2010-03-31")).Status);

            Assert.Equal(204, (await Send(ada, "DELETE", $"/api/Evaluation/{evaluation["id"]}/true")).Status);
            // A soft-deleted evaluation drops out of the period's list until it is restored.
            Assert.Empty((await Send(ada, "GET", "/api/Evaluation/All/" + period["id"])).Json);
            Assert.Equal(204, (await Send(ada, "PUT", "/api/Evaluation/Restore/" + evaluation["id"])).Status);
            Assert.Equal("Quarter", (string)(await Send(ada, "GET", "/api/Evaluation/All/" + period["id"])).Json.Single()["name"]);
        }
    }
}
