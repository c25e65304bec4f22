/*
 * Tests components, quality objectives, processes, requirements and citations through the HTTP
 * API, with one check made directly in SQL at the end. xUnit builds a new ItemTests for every
 * test, so the state shared between tests sits in static fields: one sign-in task for Ada, the
 * cached user ids of Ada and Ben, and a year counter that gives each test its own evaluation
 * period. Ada() has to be awaited before _adaID is read, because only Ada() fills it. Most tests
 * create a period, add components and items under it, and then check lists, refusals (409, 418, or
 * a 302 redirect for a forbidden call) or the stored JSON after a PUT.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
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
    /// Components, quality objectives, processes, requirements and citations, each in an evaluation period.
    /// </summary>
    public class ItemTests : IClassFixture<IsqmFactory>
    {
        private readonly IsqmFactory _factory;
        /// <summary>
        /// Holds the task, not the client, so the first caller starts the sign-in and every later
        /// caller awaits the same task and gets the same client.
        /// </summary>
        private static Task<HttpClient> _ada;
        /// <summary>
        /// _adaID is set only inside Ada(), and _benID only inside BenID().
        /// </summary>
        private static string _adaID, _benID;
        /// <summary>
        /// Incremented before use, so the first test period covers the year 2001, the next 2002,
        /// and so on.
        /// </summary>
        private static int _year = 2000;

        public ItemTests(IsqmFactory factory) => _factory = factory;

        private async Task<HttpClient> Ada()
        {
            // The sign-in runs once per test run; every test after that reuses the same client.
            var client = await (_ada ??= _factory.SignIn("Ada"));
            _adaID ??= (string)(await client.GetJson("/GetCurrentUser"))["userID"];
            return client;
        }

        /// <summary>
        /// Passing primary as false gives an item with no primary owner, which the API refuses
        /// (DuplicateNamesMissingPrimaryOwnersAndRelatedDeletesAreRefused).
        /// </summary>
        private static object Owners(string userID, bool primary = true) => new[] { new { UserID = userID, IsPrimary = primary } };

        /// <summary>Ben's id, his permission row made by his first call.</summary>
        private async Task<string> BenID() => _benID ??= (string)(await (await _factory.SignIn("Ben")).GetJson("/GetCurrentUser"))["userID"];

        /// <summary>
        /// The name includes a new Guid, so every call makes a distinct standard whatever the
        /// database already holds.
        /// </summary>
        private static async Task<string> Standard(HttpClient c) => (string)(await c.SendJson(HttpMethod.Post, "/api/Default/standard", new { Name = "ISQM " + Guid.NewGuid() }))["id"];

        /// <summary>A period of its own (periods may not overlap) in a new year.</summary>
        private static async Task<string> Period(HttpClient c)
        {
            // Interlocked makes each caller get its own year; periods may not overlap, so a year
            // used twice would make the create fail.
            var year = Interlocked.Increment(ref _year);
            return (string)(await c.SendJson(HttpMethod.Post, "/api/EvaluationPeriod", new { Description = "Period " + year, StartDate = $"{year}-01-01", EndDate = $"{year}-12-31" }))["id"];
        }

        /// <summary>
        /// No number is sent; the server gives each new component the next free number, starting at
        /// 1.
        /// </summary>
        private static async Task<string> Component(HttpClient c, string period, string name, string owner) =>
            (string)(await c.SendJson(HttpMethod.Post, "/api/Component", new { EvaluationPeriodID = period, Name = name, Owners = Owners(owner) }))["id"];

        /// <summary>
        /// The process's identifier is set equal to its name.
        /// </summary>
        private static async Task<string> Process(HttpClient c, string period, string component, string name, string owner) =>
            (string)(await c.SendJson(HttpMethod.Post, "/api/Process", new { ComponentID = component, EvaluationPeriodID = period, Name = name, Identifier = name, Owners = Owners(owner) }))["id"];

        /// <summary>
        /// Returns the status code whatever it is, so refusals such as 409, 418 or a 302 can be
        /// asserted. A null body sends no content at all.
        /// </summary>
        private static async Task<int> Status(HttpClient c, HttpMethod method, string url, object body = null)
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return (int)(await c.SendAsync(request)).StatusCode;
        }

        /// <summary>
        /// Sends a GET when there is no body and a POST with the body otherwise, then sorts the
        /// names so that comparisons do not depend on the server's order.
        /// </summary>
        private static async Task<string[]> Names(HttpClient c, string url, object body = null) =>
            (body == null ? await c.GetJson(url) : await c.SendJson(HttpMethod.Post, url, body)).Select(x => (string)x["name"]).OrderBy(x => x).ToArray();

        /// <summary>GETs the item, applies the change (with its component) and PUTs it back.</summary>
        private static async Task Update(HttpClient c, string type, string id, string component, string name)
        {
            var item = await c.GetJson($"/api/{type}/{id}");
            item["name"] = name;
            // When component is null, componentID is sent as null;
            // OnlyOwnersOrEditorsMayEditOrDeleteAnItem does this for a component.
            item["componentID"] = component;
            await c.SendJson(HttpMethod.Put, $"/api/{type}", item);
        }

        /// <summary>Soft-deletes the item, checks the list without it, restores it and checks the list with it.</summary>
        private static async Task DeleteAndRestore(HttpClient c, string type, string id, string list, string[] remaining, string[] all)
        {
            // The remaining and all arrays must be sorted, because Names sorts the list it
            // returns.
            await c.SendJson(HttpMethod.Delete, $"/api/{type}/{id}/true", null);
            Assert.Equal(remaining, await Names(c, list));
            await c.SendJson(HttpMethod.Put, $"/api/{type}/restore/{id}", null);
            Assert.Equal(all, await Names(c, list));
        }

        [Fact]
        public async Task ComponentsAreNumberedListedUpdatedDeletedAndRestored()
        {
            var c = await Ada();
            var period = await Period(c);
            // Sent directly, not through Component(), so the whole create response is kept and can
            // be sent back as the update below.
            var c1 = await c.SendJson(HttpMethod.Post, "/api/Component", new { EvaluationPeriodID = period, Name = "Governance", Description = "d", Owners = Owners(_adaID) });
            var c2 = await Component(c, period, "Resources", _adaID);
            // The first component in a new period gets number 1, and the owner comes back with a
            // display name.
            Assert.Equal(1, (int)c1["number"]);
            Assert.Equal("Lindqvist, Ada", (string)c1["owners"][0]["displayName"]);

            var list = $"/api/Component/getall?evaluationPeriodID={period}";
            Assert.Equal(new[] { 1, 2 }, (await c.GetJson(list)).Select(x => (int)x["number"]));
            // Numbers 1 and 2 are in use, so the next free number is 3.
            Assert.Equal(3, (int)await c.GetJson($"/api/Component/nextavailablenumber?evaluationPeriodID={period}"));

            // Edited straight from the create response: its times must match the stored row.
            c1["name"] = "Leadership";
            await c.SendJson(HttpMethod.Put, "/api/Component", c1);
            Assert.Equal("Leadership", (string)(await c.GetJson($"/api/Component/{c1["id"]}"))["name"]);

            await c.SendJson(HttpMethod.Delete, $"/api/Component/{c2}/true", null);
            // Soft-deleting component 2 frees its number, so the next free number drops back to 2.
            Assert.Equal(2, (int)await c.GetJson($"/api/Component/nextavailablenumber?evaluationPeriodID={period}"));
            await c.SendJson(HttpMethod.Put, $"/api/Component/restore/{c2}", null);
            Assert.Equal(new[] { "Leadership", "Resources" }, await Names(c, list));
            // A delete with false also removes the restored component from the list.
            await c.SendJson(HttpMethod.Delete, $"/api/Component/{c2}/false", null);
            Assert.Equal(new[] { "Leadership" }, await Names(c, list));
        }

        [Fact]
        public async Task ObjectivesAreCreatedUnderComponentsWithStandardsAndCitations()
        {
            var c = await Ada();
            var period = await Period(c);
            var standard = (string)(await c.SendJson(HttpMethod.Post, "/api/Default/standard", new { Name = "ISQM 1 " + Guid.NewGuid() }))["id"];
            var c1 = await Component(c, period, "Governance", _adaID);
            var c2 = await Component(c, period, "Resources", _adaID);

            // In a period with no objectives the first free identifier is OBJ-1.
            var identifier = (string)await c.GetJson($"/api/Objective/nextavailableidentifier?evaluationPeriodID={period}");
            Assert.Equal("OBJ-1", identifier);
            var o1 = (string)(await c.SendJson(HttpMethod.Post, "/api/Objective", new { ComponentID = c1, EvaluationPeriodID = period, Name = "Tone at the top", Identifier = identifier, Owners = Owners(_adaID),
                Standards = new[] { new { ID = standard } }, Citations = new[] { new { StandardID = standard, Name = "ISQM 1.28" } } }))["id"];
            var o2 = (string)(await c.SendJson(HttpMethod.Post, "/api/Objective", new { ComponentID = c2, EvaluationPeriodID = period, Name = "Staffing", Identifier = "OBJ-2", Owners = Owners(_adaID), Standards = new object[0], Citations = new object[0] }))["id"];

            var stored = await c.GetJson($"/api/Objective/{o1}");
            Assert.Equal(standard, (string)stored["standards"].Single()["id"]);
            Assert.Equal("ISQM 1.28", (string)stored["citations"].Single()["name"]);
            // Filtering by c1 and the standard returns only the objective under c1 that carries
            // that standard.
            Assert.Equal(new[] { "Tone at the top" }, await Names(c, "/api/Objective/GetAllObjectivesByComponents", new { EvaluationPeriodID = period, ComponentIDs = new[] { c1 }, StandardIDs = new[] { standard } }));

            // Renames o1 to Ethics, and that name is then expected in the list checks that follow.
            await Update(c, "Objective", o1, c1, "Ethics");
            await DeleteAndRestore(c, "Objective", o2, $"/api/Objective/getall?evaluationPeriodID={period}", new[] { "Ethics" }, new[] { "Ethics", "Staffing" });
        }

        [Fact]
        public async Task ProcessesAreCreatedUnderComponentsAndListedByComponent()
        {
            var c = await Ada();
            var period = await Period(c);
            var c1 = await Component(c, period, "Governance", _adaID);
            var c2 = await Component(c, period, "Resources", _adaID);
            // The first free process identifier in an empty period is PRC-1.
            Assert.Equal("PRC-1", (string)await c.GetJson($"/api/Process/nextavailableidentifier?evaluationPeriodID={period}"));
            var p1 = await Process(c, period, c1, "PRC-1", _adaID);
            var p2 = await Process(c, period, c2, "PRC-2", _adaID);

            // A process lists its component as its only related item.
            Assert.Equal("Governance", (string)(await c.GetJson($"/api/Process/{p1}"))["relatedItems"].Single()["name"]);
            Assert.Equal(new[] { "PRC-1" }, await Names(c, "/api/Process/GetAllProcessesByComponents", new { EvaluationPeriodID = period, ComponentIDs = new[] { c1 } }));

            await Update(c, "Process", p1, c1, "Hiring");
            await DeleteAndRestore(c, "Process", p2, $"/api/Process/getall?evaluationPeriodID={period}", new[] { "Hiring" }, new[] { "Hiring", "PRC-2" });
        }

        [Fact]
        public async Task RequirementsAreCreatedUnderComponentsAndListedByComponent()
        {
            var c = await Ada();
            var period = await Period(c);
            var c1 = await Component(c, period, "Governance", _adaID);
            var c2 = await Component(c, period, "Resources", _adaID);
            Assert.Equal("REQ-1", (string)await c.GetJson($"/api/Requirement/nextavailableidentifier?evaluationPeriodID={period}"));
            // Builds a requirement body for a component; the name also serves as the identifier.
            object requirement(string component, string name) => new { ComponentID = component, EvaluationPeriodID = period, Name = name, Identifier = name, Owners = Owners(_adaID), Standards = new object[0], Citations = new object[0] };
            var r1 = (string)(await c.SendJson(HttpMethod.Post, "/api/Requirement", requirement(c1, "REQ-1")))["id"];
            var r2 = (string)(await c.SendJson(HttpMethod.Post, "/api/Requirement", requirement(c2, "REQ-2")))["id"];

            // An empty StandardIDs list does not filter out REQ-1, even though REQ-1 has no
            // standards.
            Assert.Equal(new[] { "REQ-1" }, await Names(c, "/api/Requirement/GetAllRequirementsByComponents", new { EvaluationPeriodID = period, ComponentIDs = new[] { c1 }, StandardIDs = new string[0] }));

            await Update(c, "Requirement", r1, c1, "Monitoring");
            Assert.Equal("Monitoring", (string)(await c.GetJson($"/api/Requirement/{r1}"))["name"]);

            // Only an owner that an update removes is logged as removed.
            var item = await c.GetJson($"/api/Requirement/{r1}");
            // The item from the GET is sent back with its component set, as Update() does.
            item["componentID"] = c1;
            // Replaces the owners with Ben alone, which removes Ada.
            item["owners"] = JToken.FromObject(Owners(await BenID()));
            await c.SendJson(HttpMethod.Put, "/api/Requirement", item);
            // Reads up to 500 audit entries for requirement owners. Each entry's previousValue is
            // the JSON of the removed owner row, and the entries are narrowed to this requirement.
            var removedOwners = JToken.Parse(await (await c.GetAsync("/api/AuditControlChange/data?searchParameters=RequirementOwner&pageSize=500")).Content.ReadAsStringAsync())["changeLogs"]
                .Select(log => JObject.Parse((string)log["previousValue"])).Where(owner => (string)owner["RequirementId"] == r1);
            // Exactly one removal is logged for this requirement: Ada, with her display name.
            // Adding Ben is not logged as a removal.
            Assert.Equal(new[] { (_adaID, "Lindqvist, Ada") }, removedOwners.Select(owner => ((string)owner["UserId"], (string)owner["User"]["DisplayName"])));
            await DeleteAndRestore(c, "Requirement", r2, $"/api/Requirement/getall?evaluationPeriodID={period}", new[] { "Monitoring" }, new[] { "Monitoring", "REQ-2" });
        }

        [Fact]
        public async Task ItemsStillOpenWithTheirOtherCitationAfterOneIsDeleted()
        {
            var c = await Ada();
            var period = await Period(c);
            var standard = (string)(await c.SendJson(HttpMethod.Post, "/api/Default/standard", new { Name = "ISQM 1 " + Guid.NewGuid() }))["id"];
            var component = await Component(c, period, "Governance", _adaID);
            foreach (var kind in new[] { "Objective", "Requirement" })
            {
                // Each item is created with two citations, A and B, under the same standard.
                var id = (string)(await c.SendJson(HttpMethod.Post, "/api/" + kind, new { ComponentID = component, EvaluationPeriodID = period, Name = kind, Identifier = kind, Owners = Owners(_adaID),
                    Standards = new[] { new { ID = standard } }, Citations = new[] { new { StandardID = standard, Name = kind + " A" }, new { StandardID = standard, Name = kind + " B" } } }))["id"];
                var deleted = (await c.GetJson($"/api/{kind}/{id}"))["citations"].First(citation => (string)citation["name"] == kind + " A");
                // The citation is deleted through the citation endpoint, not through the item.
                await c.SendJson(HttpMethod.Delete, $"/api/Citation/{deleted["id"]}", null);
                // The item still loads, now with only citation B.
                Assert.Equal(kind + " B", (string)(await c.GetJson($"/api/{kind}/{id}"))["citations"].Single()["name"]);
            }
        }

        [Fact]
        public async Task CitationsAreCreatedFoundUpdatedAndDeleted()
        {
            var c = await Ada();
            // A random Guid is used as the standard id for these citations.
            var standard = Guid.NewGuid();
            var first = (string)(await c.SendJson(HttpMethod.Post, "/api/Citation", new { StandardID = standard, Name = "Cit A" }))["id"];
            var second = (string)(await c.SendJson(HttpMethod.Post, "/api/Citation", new { StandardID = standard, Name = "Cit B" }))["id"];
            // A citation can be found by its exact name.
            Assert.Equal(second, (string)(await c.GetJson("/api/Citation/GetCitationByName/Cit B"))["id"]);

            await c.SendJson(HttpMethod.Put, "/api/Citation", new { ID = first, StandardID = standard, Name = "Cit C" });
            Assert.Equal("Cit C", (string)(await c.GetJson($"/api/Citation/{first}"))["name"]);
            var moved = Guid.NewGuid();
            // Changing only StandardID moves the citation to another standard.
            await c.SendJson(HttpMethod.Put, "/api/Citation", new { ID = first, StandardID = moved, Name = "Cit C" });
            Assert.Equal(moved.ToString(), (string)(await c.GetJson($"/api/Citation/{first}"))["standardID"]);
            // The plain citation list holds every citation, including B.
            Assert.Contains("Cit B", await Names(c, "/api/Citation"));

            await c.SendJson(HttpMethod.Delete, $"/api/Citation/{second}", null);
            var names = await Names(c, "/api/Citation");
            Assert.Contains("Cit C", names);
            Assert.DoesNotContain("Cit B", names);
        }

        [Fact]
        public async Task DuplicateNamesMissingPrimaryOwnersAndRelatedDeletesAreRefused()
        {
            var c = await Ada();
            var period = await Period(c);
            var component = await Component(c, period, "Governance", _adaID);
            await Process(c, period, component, "PRC-1", _adaID);
            // Same name as the existing process but a new identifier: names must be unique within
            // the period, so this is refused with 409.
            var process = new { ComponentID = component, EvaluationPeriodID = period, Name = "PRC-1", Identifier = "PRC-2", Owners = Owners(_adaID) };
            Assert.Equal(409, await Status(c, HttpMethod.Post, "/api/Process", process));
            // An owner list without a primary owner is refused with 409.
            Assert.Equal(409, await Status(c, HttpMethod.Post, "/api/Process", new { process.ComponentID, process.EvaluationPeriodID, Name = "PRC-3", Identifier = "PRC-3", Owners = Owners(_adaID, false) }));
            // Neither refused create left a process behind.
            Assert.Equal(new[] { "PRC-1" }, await Names(c, $"/api/Process/getall?evaluationPeriodID={period}"));

            var requirement = new { ComponentID = component, EvaluationPeriodID = period, Name = "REQ-1", Identifier = "REQ-1", Owners = Owners(_adaID), Standards = new object[0], Citations = new object[0] };
            await c.SendJson(HttpMethod.Post, "/api/Requirement", requirement);
            Assert.Equal(409, await Status(c, HttpMethod.Post, "/api/Requirement", requirement));

            // The citation name includes the period id, so it is new on every run.
            var citation = new { StandardID = Guid.NewGuid(), Name = "Cit " + period };
            await c.SendJson(HttpMethod.Post, "/api/Citation", citation);
            // Only the absence of a 201 is asserted for the duplicate citation, not any particular
            // refusal code.
            Assert.NotEqual(201, await Status(c, HttpMethod.Post, "/api/Citation", citation));
            // Exactly one citation with this name is stored.
            Assert.Single((await Names(c, "/api/Citation")).Where(x => x == citation.Name));

            // The component has a process and a requirement under it.
            Assert.Equal(409, await Status(c, HttpMethod.Delete, $"/api/Component/{component}/true"));
        }

        [Fact]
        public async Task UnknownItemsAreNotFound()
        {
            var c = await Ada();
            // Each of these types answers an unknown id with 418.
            foreach (var type in new[] { "Component", "Requirement", "Citation" })
                Assert.Equal(418, await Status(c, HttpMethod.Get, $"/api/{type}/{Guid.NewGuid()}"));
        }

        [Fact]
        public async Task NextIdentifierIsTheFirstFreeNumberAmongLiveItems()
        {
            var c = await Ada();
            var period = await Period(c);
            var component = await Component(c, period, "Governance", _adaID);
            async Task<string> objective(string identifier) => (string)(await c.SendJson(HttpMethod.Post, "/api/Objective", new { ComponentID = component, EvaluationPeriodID = period, Name = identifier, Identifier = identifier, Owners = Owners(_adaID), Standards = new object[0], Citations = new object[0] }))["id"];
            // Created in lower case, yet it still takes number 1 from the OBJ- sequence, as the
            // next assertion shows.
            var first = await objective("obj-1");
            await objective("OBJ-3");
            var next = $"/api/Objective/nextavailableidentifier?evaluationPeriodID={period}";
            // Numbers 1 and 3 are in use, so the first gap, 2, is offered.
            Assert.Equal("OBJ-2", (string)await c.GetJson(next));
            await c.SendJson(HttpMethod.Delete, $"/api/Objective/{first}/true", null);
            // Once obj-1 is soft-deleted, number 1 is free again and OBJ-1 is offered.
            Assert.Equal("OBJ-1", (string)await c.GetJson(next));
        }

        [Fact]
        public async Task FrozenPeriodRefusesProcessAndRequirementChanges()
        {
            var c = await Ada();
            var period = await Period(c);
            var component = await Component(c, period, "Governance", _adaID);
            var process = await Process(c, period, component, "PRC-1", _adaID);
            // An evaluation dated at the period's end date is added first, because a period with
            // no evaluation cannot be frozen.
            await c.SendJson(HttpMethod.Post, "/api/Evaluation", new { EvaluationPeriodID = period, Name = "Year end", AsAtDate = (string)(await c.GetJson($"/api/EvaluationPeriod/{period}"))["endDate"] });
            await c.SendJson(HttpMethod.Put, $"/api/EvaluationPeriod/Freeze/{period}", null);

            Assert.Equal(409, await Status(c, HttpMethod.Post, "/api/Process", new { ComponentID = component, EvaluationPeriodID = period, Name = "PRC-2", Identifier = "PRC-2", Owners = Owners(_adaID) }));
            Assert.Equal(409, await Status(c, HttpMethod.Delete, $"/api/Process/{process}/true"));
            Assert.Equal(409, await Status(c, HttpMethod.Post, "/api/Requirement", new { ComponentID = component, EvaluationPeriodID = period, Name = "REQ-1", Identifier = "REQ-1", Owners = Owners(_adaID), Standards = new object[0], Citations = new object[0] }));
            // The refused delete left PRC-1 in place, and the refused create added nothing.
            Assert.Equal(new[] { "PRC-1" }, await Names(c, $"/api/Process/getall?evaluationPeriodID={period}"));
        }

        [Fact]
        public async Task OnlyOwnersOrEditorsMayEditOrDeleteAnItem()
        {
            var ada = await Ada();
            var period = await Period(ada);
            var adas = await Component(ada, period, "Governance", _adaID);
            var ben = await _factory.SignIn("Ben");
            var benID = (string)(await ben.GetJson("/GetCurrentUser"))["userID"];
            var create = new { EvaluationPeriodID = period, Name = "Ben's", Owners = Owners(benID) };
            // Ben has no role yet, so his create is redirected (302) instead of being carried out.
            Assert.Equal(302, await Status(ben, HttpMethod.Post, "/api/Component", create));

            // Ada finds Ben's permission row by his user id and makes him an ItemOwner, after
            // which his create succeeds.
            var permission = (await ada.GetJson("/api/ApplicationPermission"))["applicationPermissions"].First(p => (string)p["userId"] == benID);
            await ada.SendJson(HttpMethod.Put, "/api/ApplicationPermission", new { ID = (string)permission["id"], Role = "ItemOwner" });
            var bens = (string)(await ben.SendJson(HttpMethod.Post, "/api/Component", create))["id"];

            var other = await ben.GetJson($"/api/Component/{adas}");
            other["name"] = "Taken over";
            // As an ItemOwner, Ben still cannot edit or delete a component that Ada owns; both
            // calls are redirected.
            Assert.Equal(302, await Status(ben, HttpMethod.Put, "/api/Component", other));
            Assert.Equal(302, await Status(ben, HttpMethod.Delete, $"/api/Component/{adas}/true"));
            // Ben can rename and delete his own component, passing a null component id.
            await Update(ben, "Component", bens, null, "Ben's own");
            Assert.Equal(204, await Status(ben, HttpMethod.Delete, $"/api/Component/{bens}/true"));
            // Only Ada's component remains under its original name: Ben's was soft-deleted and his
            // takeover was refused.
            Assert.Equal(new[] { "Governance" }, await Names(ada, $"/api/Component/getall?evaluationPeriodID={period}"));
        }

        [Fact]
        public async Task ObjectiveAndRequirementUpdatesKeepWhatWasSent()
        {
            var c = await Ada();
            // Calling BenID() first makes sure Ben exists as a user before he is named as an
            // owner.
            var benID = await BenID();
            var period = await Period(c);
            var component = await Component(c, period, "Governance", _adaID);
            var standards = new[] { await Standard(c), await Standard(c) };
            foreach (var type in new[] { "Objective", "Requirement" })
            {
                var id = (string)(await c.SendJson(HttpMethod.Post, $"/api/{type}", new { ComponentID = component, EvaluationPeriodID = period, Name = type, Identifier = "ID-1", Owners = Owners(_adaID),
                    Standards = new[] { new { ID = standards[0] } }, Citations = new[] { new { StandardID = standards[0], Name = type + " cit " + period } } }))["id"];
                var item = await c.GetJson($"/api/{type}/{id}");
                // The id of the one existing citation is kept, so that it can be checked to
                // survive the update.
                var citation = (string)item["citations"].Single()["id"];
                item["componentID"] = component;
                item["identifier"] = "ID-7";
                // Tries to set the last editor to Ben; the stored value below is Ada, who sent the
                // update.
                item["lastModifiedById"] = benID;
                // Swaps the primary owner from Ada to Ben, keeping both as owners.
                item["owners"] = JToken.FromObject(new[] { new { UserID = _adaID, IsPrimary = false }, new { UserID = benID, IsPrimary = true } });
                item["standards"] = JToken.FromObject(standards.Select(s => new { ID = s }));
                ((JArray)item["citations"]).Add(JToken.FromObject(new { StandardID = standards[1], Name = type + " cit 2 " + period }));
                await c.SendJson(HttpMethod.Put, $"/api/{type}", item);

                var stored = await c.GetJson($"/api/{type}/{id}");
                // The new identifier is kept as sent, the last editor is the caller (Ada) rather
                // than the Ben that was sent, and both owners remain.
                Assert.Equal(("ID-7", _adaID, 2), ((string)stored["identifier"], (string)stored["lastModifiedById"], stored["owners"].Count()));
                Assert.Equal(benID, (string)stored["owners"].Single(o => (bool)o["isPrimary"])["userID"]);
                // Both standards are now linked to the item.
                Assert.Equal(standards.OrderBy(s => s), stored["standards"].Select(s => (string)s["id"]).OrderBy(s => s));
                Assert.Equal(2, stored["citations"].Count());
                // The item now has two citations, and the original one keeps its id.
                Assert.Contains(citation, stored["citations"].Select(x => (string)x["id"]));
            }
        }

        [Fact]
        public async Task ListsByComponentsHoldTheLiveItemsOfThoseComponentsWithOwnerNamesAndLinks()
        {
            var c = await Ada();
            var period = await Period(c);
            var standard = await Standard(c);
            var c1 = await Component(c, period, "Governance", _adaID);
            var c2 = await Component(c, period, "Resources", _adaID);
            // Creates an objective under the given component with the single shared standard; the
            // name also serves as the identifier.
            async Task<string> objective(string component, string name) => (string)(await c.SendJson(HttpMethod.Post, "/api/Objective", new { ComponentID = component, EvaluationPeriodID = period, Name = name, Identifier = name, Owners = Owners(_adaID), Standards = new[] { new { ID = standard } }, Citations = new object[0] }))["id"];
            await objective(c1, "OBJ-1");
            await objective(c2, "OBJ-2");
            // OBJ-3 and, below, PRC-2 are created and then soft-deleted, so they must not appear
            // in any list.
            await c.SendJson(HttpMethod.Delete, $"/api/Objective/{await objective(c1, "OBJ-3")}/true", null);
            await Process(c, period, c1, "PRC-1", _adaID);
            await c.SendJson(HttpMethod.Delete, $"/api/Process/{await Process(c, period, c1, "PRC-2", _adaID)}/true", null);
            await c.SendJson(HttpMethod.Post, "/api/Requirement", new { ComponentID = c1, EvaluationPeriodID = period, Name = "REQ-1", Identifier = "REQ-1", Owners = Owners(_adaID), Standards = new object[0], Citations = new object[0] });

            // The same filter (component c1 and the standard) is sent to all three list endpoints.
            var filter = new { EvaluationPeriodID = period, ComponentIDs = new[] { c1 }, StandardIDs = new[] { standard } };
            // Only OBJ-1 is listed: OBJ-2 sits under c2 and OBJ-3 is deleted.
            Assert.Equal(new[] { "OBJ-1" }, await Names(c, "/api/Objective/GetAllObjectivesByComponents", filter));
            var process = (await c.SendJson(HttpMethod.Post, "/api/Process/GetAllProcessesByComponents", filter)).Single();
            // The single live process comes back with its owner's display name.
            Assert.Equal(("PRC-1", "Lindqvist, Ada"), ((string)process["name"], (string)process["owners"].Single()["displayName"]));
            // REQ-1 is returned even though it has no standards, and its related component ids
            // hold only c1.
            Assert.Equal(c1, (string)(await c.SendJson(HttpMethod.Post, "/api/Requirement/GetAllRequirementsByComponents", filter)).Single()["relatedComponentIDs"].Single());
        }

        [Fact]
        public async Task ProcessUpdateKeepsIdentifierAndNarrativeAndChecksNamesWithinItsPeriod()
        {
            var c = await Ada();
            var period = await Period(c);
            var component = await Component(c, period, "Governance", _adaID);
            var process = await Process(c, period, component, "PRC-1", _adaID);
            var other = await Period(c);
            // A process named PRC-1 also exists in another period; names are checked within one
            // period only, so this does not block the update below.
            await Process(c, other, await Component(c, other, "Governance", _adaID), "PRC-1", _adaID);

            var item = await c.GetJson($"/api/Process/{process}");
            item["componentID"] = component;
            item["identifier"] = "PRC-9";
            item["narrative"] = "How it runs";
            await c.SendJson(HttpMethod.Put, "/api/Process", item);
            var stored = await c.GetJson($"/api/Process/{process}");
            // Both the new identifier and the narrative are stored as sent.
            Assert.Equal(("PRC-9", "How it runs"), ((string)stored["identifier"], (string)stored["narrative"]));
        }

        [Fact]
        public async Task ComponentNamesItsChildrensTypesAndTellsOfARemovedOwner()
        {
            var c = await Ada();
            var period = await Period(c);
            // Ada is the primary owner and Ben a second owner, so the update below has an owner to
            // remove.
            var component = (string)(await c.SendJson(HttpMethod.Post, "/api/Component", new { EvaluationPeriodID = period, Name = "Governance", Owners = new[] { new { UserID = _adaID, IsPrimary = true }, new { UserID = await BenID(), IsPrimary = false } } }))["id"];
            await Process(c, period, component, "PRC-1", _adaID);

            var item = await c.GetJson($"/api/Component/{component}");
            // The component's related items give their item type, here the single child process.
            Assert.Equal("Process", (string)item["relatedItems"].Single()["itemType"]);
            // Drops Ben, leaving Ada as the only owner.
            item["owners"] = JToken.FromObject(Owners(_adaID));
            await c.SendJson(HttpMethod.Put, "/api/Component", item);
            using var scope = _factory.Services.CreateScope();
            // Opens a separate database connection with the application's connection string, taken
            // from a fresh DI scope, so the notification table can be read directly.
            await using var db = new SqlConnection(scope.ServiceProvider.GetRequiredService<IConnectionStringService>().GetApplicationConnectionString());
            // Dapper binds @component from the anonymous object; exactly one owner-change
            // notification exists for this component.
            Assert.Equal(1, await db.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Notification WHERE ItemID = @component AND Name = 'Item: Owner Change'", new { component }));
        }
    }
}
