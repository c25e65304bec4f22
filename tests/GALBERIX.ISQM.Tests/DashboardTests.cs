/*
 * Checks the status view, the per-user My Items lists and the admin content search against one
 * seeded evaluation period shared by every test through the SeededFactory fixture. Each test
 * awaits _factory.Seeded() for an ItemSeed that carries Ada's signed-in client, the period and
 * component ids and a name-to-id map, and then asserts on the JSON that comes back over HTTP. The
 * tests that add objectives to the shared period soft-delete them again, and the deleted items
 * stay out of the views, so the exact counts and sets asserted in the other tests still hold.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALBERIX.ISQM.Tests
{
    /// <summary>
    /// The status view, My Items and the admin content search, over the seeded period.
    /// </summary>
    public class DashboardTests : IClassFixture<SeededFactory>
    {
        private readonly SeededFactory _factory;

        public DashboardTests(SeededFactory factory) => _factory = factory;

        /// <summary>
        /// Reads one property, "name" by default, from each element in order; an element without
        /// that property gives null instead of throwing.
        /// </summary>
        private static string[] Names(JToken items, string property = "name") => items.Select(item => (string)item[property]).ToArray();

        /// <summary>
        /// The type is appended to the route, so "Objectives" calls PUT
        /// /api/UserItem/GetUserObjectives. A null search is sent as a null SearchConditions, which
        /// lists everything (compare the two calls in
        /// MyItemsListTheCallersItemsWithTheirRelatedItems).
        /// </summary>
        private static Task<JToken> MyItems(HttpClient client, string type, ItemSeed s, string search = null)
            => client.SendJson(HttpMethod.Put, "/api/UserItem/GetUser" + type, new { EvaluationPeriodID = s.PeriodID, SearchConditions = search });

        /// <summary>
        /// The path starts with "?" or "/", so Search(s, "?itemType=Risk") gives
        /// .../EvaluationPeriod/{id}/Items?itemType=Risk.
        /// </summary>
        private static string Search(ItemSeed s, string path) => $"/api/AdminContentSearch/EvaluationPeriod/{s.PeriodID}/Items{path}";

        [Fact]
        public async Task StatusViewGroupsEachComponentsItemsByStatusAndType()
        {
            var s = await _factory.Seeded();
            // Single() also asserts that the seeded period has exactly one component.
            var component = (await s.Ada.GetJson("/api/StatusView/" + s.PeriodID))["data"].Single();
            Assert.Equal("Governance", (string)component["name"]);
            // Both sides are sorted, so only the set of objective ids is checked and not the order
            // the server returns.
            Assert.Equal(new[] { s.ID["Obj One"], s.ID["Obj Two"] }.OrderBy(id => id), component["objectiveIDs"].Select(id => (string)id).OrderBy(id => id));
            // The bar-graph entries carry their id under "itemID", so Names reads that property
            // instead of "name".
            Assert.Equal(new[] { s.ID["Risk One"], s.ID["Risk Two"] }.OrderBy(id => id), Names(component["riskBarGraphData"], "itemID").OrderBy(id => id));
            Assert.Equal(s.ID["Test One"], (string)component["testStatus_InProgressIDs"].Single());
            Assert.Equal(s.ID["Resp One"], (string)component["responseType_ControlIDs"].Single());
            Assert.Equal(s.ID["Finding One"], (string)component["finding_FindingIDs"].Single());
        }

        [Fact]
        public async Task MyItemsListTheCallersItemsWithTheirRelatedItems()
        {
            var s = await _factory.Seeded();
            var objectives = (await MyItems(s.Ada, "Objectives", s))["objectives"];
            // This list is compared unsorted, so it also checks that the objectives come back in
            // this order.
            Assert.Equal(new[] { "Obj One", "Obj Two" }, Names(objectives));
            Assert.Equal("Risk One", (string)objectives[0]["risks"].Single()["name"]);
            Assert.Equal(new[] { "Obj Two" }, Names((await MyItems(s.Ada, "Objectives", s, "Two"))["objectives"]));
            Assert.Equal(new[] { "Resp One", "Resp Two" }, Names((await MyItems(s.Ada, "Responses", s))["responses"]).OrderBy(n => n));
            // Ada's only test is reported with the status PastDue.
            Assert.Equal("PastDue", (string)(await MyItems(s.Ada, "Tests", s))["tests"].Single()["status"]);
            Assert.Equal(new[] { "Deficiency One", "Finding One" }, Names((await MyItems(s.Ada, "Findings", s))["findings"]).OrderBy(n => n));

            var ben = await _factory.SignIn("Ben");
            // Ben owns nothing in the seeded period, so his list is empty.
            Assert.Empty((await MyItems(ben, "Objectives", s))["objectives"]);
        }

        [Fact]
        public async Task MyFindingsCountATestOnceAndMyTestsShowItsFindingsRemediation()
        {
            // Builds a second, separate seed with Ada's client, so the findings posted below leave
            // the shared period untouched.
            var s = await ItemSeed.Create(_factory, 2, (await _factory.Seeded()).Ada);
            // Posts two findings, both tied to Test One and both marked for remediation.
            foreach (var identifier in new[] { "FD-3", "FD-4" })
                await s.Post("/api/Finding", new { EvaluationPeriodID = s.PeriodID, Identifier = identifier, Name = identifier, Status = "AssessmentInProgress", Evaluation = "Finding", Nature = "QualityResponse", RemediateFinding = true,
                    Owners = new[] { new { s.UserID, IsPrimary = true } }, Reviewers = ItemSeed.None, RelatedTests = new[] { new { ItemID = s.ID["Test One"] } } });

            // Test One appears only once in the findings bar graph, even though several findings
            // point at it.
            Assert.Equal(new[] { s.ID["Test One"] }, Names((await MyItems(s.Ada, "Findings", s))["allFindingTestStatusBarGraphData"], "itemID"));
            // Exactly two findings hang under Ada's single test, and both report the remediation
            // status Remediation.
            Assert.Equal(new[] { "Remediation", "Remediation" }, Names((await MyItems(s.Ada, "Tests", s))["tests"].Single()["findings"], "remediationStatus"));
        }

        [Fact]
        public async Task MyComponentsCountOnlyUndeletedItemsAndFollowTheSearch()
        {
            var s = await _factory.Seeded();
            var dropped = (string)(await s.Post("/api/Objective", new { s.ComponentID, EvaluationPeriodID = s.PeriodID, Name = "Obj Dropped", Identifier = "OB-8", Owners = new[] { new { s.UserID, IsPrimary = true } }, Standards = ItemSeed.None, Citations = ItemSeed.None }))["id"];
            // The trailing true makes this a soft delete, and the item then drops out of the
            // counts below.
            await s.Ada.SendJson(HttpMethod.Delete, $"/api/Objective/{dropped}/true", null);

            // The count is 2 (Obj One and Obj Two); the deleted Obj Dropped is not counted.
            Assert.Equal(2, (int)(await MyItems(s.Ada, "Components", s))["components"].Single()["objectivesCount"]);
            Assert.Empty((await MyItems(s.Ada, "Components", s, "no such name"))["components"]);
        }

        [Fact]
        public async Task AdminContentSearchFindsItemsTheirRelatedItemsAndOwners()
        {
            var s = await _factory.Seeded();
            // The search offers exactly eight item types.
            Assert.Equal(8, (await s.Ada.GetJson("/api/AdminContentSearch/Types")).Count());
            Assert.Equal(new[] { "Obj Two" }, Names(await s.Ada.GetJson(Search(s, "?itemType=Objective&searchString=Two"))));
            var related = await s.Ada.GetJson(Search(s, "/RelatedItems?itemType=Objective&itemID=" + s.ID["Obj One"]));
            // Obj One's related items include Obj One itself along with its component, its risk
            // and its finding, sorted by name.
            Assert.Equal(new[] { "Finding One", "Governance", "Obj One", "Risk One" }, Names(related["relatedItems"]).OrderBy(n => n));
            Assert.Equal(new[] { "Risk One", "Risk Two" }, Names(await s.Ada.GetJson(Search(s, "/AllItemsOfType?itemType=Risk"))).OrderBy(n => n));
            // Ada is the only owner of findings, and her display name is given as "surname, first
            // name".
            Assert.Equal("Lindqvist, Ada", (string)(await s.Ada.GetJson(Search(s, "/GetAllOwnersByItemType?itemType=Finding"))).Single()["displayName"]);
            Assert.Contains(s.UserID, Names(await s.Ada.GetJson(Search(s, "/GetAllOwnersForAllItemTypes")), "userID"));
        }

        [Fact]
        public async Task SoftDeletedItemsLeaveTheSearchTheStatusViewAndTheReports()
        {
            var s = await _factory.Seeded();
            var gone = (string)(await s.Post("/api/Objective", new { s.ComponentID, EvaluationPeriodID = s.PeriodID, Name = "Obj Gone", Identifier = "OB-9", Owners = new[] { new { s.UserID, IsPrimary = true } }, Standards = ItemSeed.None, Citations = ItemSeed.None }))["id"];
            // The objective is found before the delete, so the empty result below can only come
            // from the delete.
            Assert.Contains("Obj Gone", Names(await s.Ada.GetJson(Search(s, "?itemType=Objective&searchString=Gone"))));
            await s.Ada.SendJson(HttpMethod.Delete, $"/api/Objective/{gone}/true", null);

            Assert.Empty(await s.Ada.GetJson(Search(s, "?itemType=Objective&searchString=Gone")));
            Assert.DoesNotContain(gone, (await s.Ada.GetJson("/api/StatusView/" + s.PeriodID))["data"].Single()["objectiveIDs"].Select(id => (string)id));
            // The objectives report lists each row's name under "objective".
            Assert.DoesNotContain("Obj Gone", Names((await s.Post("/api/Report/ObjectivesReport", s.Request()))["reportData"], "objective"));
        }

        [Fact]
        public async Task AReportReaderSeesTheStatusViewButNotMyItemsOrTheSearch()
        {
            var s = await _factory.Seeded();
            var chloe = await _factory.SignIn("Chloe");
            var chloeID = (string)(await chloe.GetJson("/GetCurrentUser"))["userID"];
            // Chloe's permission row exists once she has called the API, and Ada finds it by her
            // user id.
            var permission = (await s.Ada.GetJson("/api/ApplicationPermission"))["applicationPermissions"].Single(p => (string)p["userId"] == chloeID);
            // Lowering Chloe to ReportReader is what the three assertions below depend on.
            await s.Ada.SendJson(HttpMethod.Put, "/api/ApplicationPermission", new { ID = (string)permission["id"], Role = "ReportReader" });

            Assert.Equal("Governance", (string)(await chloe.GetJson("/api/StatusView/" + s.PeriodID))["data"].Single()["name"]);
            // A refused call shows up as a redirect whose Location is /Forbidden; when there is no
            // redirect, Location?. gives null and the assertion fails.
            Assert.Equal("/Forbidden", (await chloe.PutAsync("/api/UserItem/GetUserObjectives", new StringContent("{}", System.Text.Encoding.UTF8, "application/json"))).Headers.Location?.OriginalString);
            Assert.Equal("/Forbidden", (await chloe.GetAsync(Search(s, "?itemType=Objective"))).Headers.Location?.OriginalString);
        }
    }
}
