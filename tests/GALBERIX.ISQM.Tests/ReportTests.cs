/*
 * Seeds one evaluation period of linked items, then checks what each report endpoint returns for
 * it. SeededFactory builds the seed lazily and keeps it for the whole test class, so all tests
 * read the same data. ItemSeed posts each item through the API and records its ID by name, so
 * later items can link to earlier ones. It creates findings by calling FindingService inside a
 * service scope, after setting an HttpContext that carries the user's ID. Report requests start
 * from a body with every filter list empty, and each test merges in only the filters it needs.
 * Some tests seed extra periods in later years so their changes stay out of the shared one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Logic;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALBERIX.ISQM.Tests
{
    /// <summary>
    /// A factory whose database holds one period of items, made once through the program's APIs (findings through
    /// FindingService): Risk One concerns Obj One, Resp One answers Risk One and Req One,
    /// Test One (past due) tests Resp One; the "Two" items stand alone. Finding One (a finding) concerns Governance and Obj One,
    /// Deficiency One (remediated) concerns Risk One.
    /// </summary>
    public class SeededFactory : IsqmFactory
    {
        /// <summary>
        /// The first call to Seeded starts the seed. Later calls share the same task, and its
        /// result, so the items are made once per factory.
        /// </summary>
        private Task<ItemSeed> _seed;

        public Task<ItemSeed> Seeded() => _seed ??= ItemSeed.Create(this);
    }

    /// <summary>
    /// The handles and IDs of one seeded period: the client, the user, the period, component and
    /// process IDs, and every other item's ID keyed by its name.
    /// </summary>
    public class ItemSeed
    {
        public HttpClient Ada;
        public string UserID, PeriodID, ComponentID, ProcessID;
        /// <summary>
        /// Filled by Add and by the finding steps. A name must be added before Related or ID
        /// lookups use it.
        /// </summary>
        public readonly Dictionary<string, string> ID = new Dictionary<string, string>();
        /// <summary>
        /// Serialises as an empty JSON list, for relation and filter fields that should carry
        /// nothing.
        /// </summary>
        public static readonly string[] None = new string[0];

        public async Task<JToken> Post(string url, object body) => await Ada.SendJson(HttpMethod.Post, url, body);

        /// <summary>
        /// yearsAhead moves the whole period by whole years, so extra seeds in the same factory do
        /// not overlap the shared one. Passing a client reuses its session. With yearsAhead 0 the
        /// period starts 30 days ago, so Test One, due yesterday, lies inside it.
        /// </summary>
        public static async Task<ItemSeed> Create(IsqmFactory factory, int yearsAhead = 0, HttpClient ada = null)
        {
            var s = new ItemSeed { Ada = ada ?? await factory.SignIn("Ada") };
            // The signed-in user's ID. It is used as the only owner of every item and as the
            // finding owner and reviewer.
            s.UserID = (string)(await s.Ada.GetJson("/GetCurrentUser"))["userID"];
            var owners = new[] { new { UserID = s.UserID, IsPrimary = true } };
            s.PeriodID = (string)(await s.Post("/api/EvaluationPeriod", new { Description = "FY", StartDate = DateTime.Today.AddYears(yearsAhead).AddDays(-30), EndDate = DateTime.Today.AddYears(yearsAhead).AddDays(300) }))["id"];
            // One standard, ISQM 1, attached to all four objectives and requirements.
            var standard = new[] { new { ID = (string)(await s.Post("/api/Default/standard", new { Name = "ISQM 1" }))["id"] } };
            // Every seeded risk takes the first risk level the API lists.
            var riskLevel = (string)(await s.Ada.GetJson("/api/Default/risklevel")).First["id"];
            s.ComponentID = (string)(await s.Post("/api/Component", new { EvaluationPeriodID = s.PeriodID, Number = 1, Name = "Governance", Owners = owners }))["id"];
            s.ProcessID = (string)(await s.Post("/api/Process", new { s.ComponentID, EvaluationPeriodID = s.PeriodID, Name = "Acceptance", Identifier = "PR-1", Owners = owners }))["id"];
            // The kind is also the URL segment, so objectives and requirements go to their own
            // endpoints.
            foreach (var (name, kind, identifier) in new[] { ("Obj One", "Objective", "OB-1"), ("Obj Two", "Objective", "OB-2"), ("Req One", "Requirement", "RQ-1"), ("Req Two", "Requirement", "RQ-2") })
                await s.Add(name, "/api/" + kind, new { s.ComponentID, EvaluationPeriodID = s.PeriodID, Name = name, Identifier = identifier, Owners = owners, Standards = standard, Citations = None });
            // The identifier is built from the objective count: Risk One gets RK-1 and Risk Two
            // gets RK-0. Related resolves Obj One by name, so objectives must be added first.
            foreach (var (name, objectives) in new[] { ("Risk One", new[] { "Obj One" }), ("Risk Two", new string[0]) })
                await s.Add(name, "/api/Risk", new { s.ProcessID, EvaluationPeriodID = s.PeriodID, Name = name, Identifier = "RK-" + objectives.Length, RiskLevelID = riskLevel, AssessmentRationale = "r", IdentificationDate = DateTime.Today, IdentificationReason = "i", Owners = owners, RelatedObjectives = s.Related(objectives), RelatedResponses = None, RelatedFindings = None });
            // Resp One gets RS-1, links Risk One and Req One, and is specific because it has
            // risks. Resp Two gets RS-0, is a Policy, and has no links.
            foreach (var (name, type, risks, requirements) in new[] { ("Resp One", "Control", new[] { "Risk One" }, new[] { "Req One" }), ("Resp Two", "Policy", new string[0], new string[0]) })
                await s.Add(name, "/api/Response", new { EvaluationPeriodID = s.PeriodID, Name = name, Identifier = "RS-" + risks.Length, ResponseType = type, ResponseDetails = "d", IsSpecificResponse = risks.Any(), ImplementationDate = DateTime.Today, ImplementationReason = "i", Owners = owners, RelatedRisks = s.Related(risks), RelatedRequirements = s.Related(requirements), RelatedFindings = None });
            // Due yesterday and still in progress, so the reports count Test One as outstanding
            // and past due.
            await s.Add("Test One", "/api/Test/true", new { ResponseID = s.ID["Resp One"], EvaluationPeriodID = s.PeriodID, Identifier = "TS-1", Name = "Test One", Status = "InProgress", DueDate = DateTime.Today.AddDays(-1), Testers = owners, Reviewers = owners, RelatedFindings = None });

            // Findings through FindingService, as the signed-in Ada's request calls it.
            using var scope = factory.Services.CreateScope();
            // Sets the current HttpContext to a user whose object-identifier claim holds the seed
            // user's ID, as on a signed-in request, before FindingService is resolved and called.
            scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("http://schemas.microsoft.com/identity/claims/objectidentifier", s.UserID) }, "Test")) };
            var findings = scope.ServiceProvider.GetRequiredService<IFindingService>();
            var me = Guid.Parse(s.UserID);
            // Turns item ID strings into relation entries.
            NewRelatedItem[] Items(params string[] ids) => ids.Select(id => new NewRelatedItem { ItemID = Guid.Parse(id) }).ToArray();
            // The fields both findings share: this period, the seed user as the only primary
            // owner, and no reviewers until set.
            NewFinding Finding(string identifier, string name, FindingEvaluationEnum evaluation, FindingNatureEnum nature) => new NewFinding { EvaluationPeriodID = Guid.Parse(s.PeriodID), Identifier = identifier, Name = name, Evaluation = evaluation, Nature = nature, Owners = new[] { new NewOwner { UserID = me, IsPrimary = true } }, Reviewers = new NewFindingReviewer[0] };
            var finding = Finding("FD-1", "Finding One", FindingEvaluationEnum.Finding, FindingNatureEnum.QualityObjective);
            (finding.Reviewers, finding.RelatedObjectives, finding.RelatedComponents) = (new[] { new NewFindingReviewer { UserId = me } }, Items(s.ID["Obj One"]), Items(s.ComponentID));
            s.ID["Finding One"] = (await findings.CreateFinding(finding)).ID.ToString();
            var deficiency = Finding("FD-2", "Deficiency One", FindingEvaluationEnum.Deficiency, FindingNatureEnum.QualityRisk);
            (deficiency.RemediateFinding, deficiency.RemediationDescription, deficiency.RelatedRisks) = (true, "Retrain", Items(s.ID["Risk One"]));
            s.ID["Deficiency One"] = (await findings.CreateFinding(deficiency)).ID.ToString();
            return s;
        }

        /// <summary>
        /// Posts the body and records the returned id under the given name.
        /// </summary>
        private async Task Add(string name, string url, object body) => ID[name] = (string)(await Post(url, body))["id"];

        /// <summary>
        /// Maps item names to relation entries through ID. A name not yet added throws
        /// KeyNotFoundException.
        /// </summary>
        private object[] Related(IEnumerable<string> names) => names.Select(name => new { ItemID = ID[name] }).ToArray();

        /// <summary>A report request for the period with every filter list empty (as the pages send it).</summary>
        public object Request(object overrides = null)
        {
            // Only EvaluationPeriodID has a value. Every list filter is empty, so nothing is
            // filtered out by default.
            var request = JObject.FromObject(new { EvaluationPeriodID = PeriodID, ComponentIDs = None, ProcessIDs = None, ObjectiveIDs = None, StandardIDs = None, RequirementIDs = None, RiskLevelIDs = None, PossibilityOfOccurrenceIDs = None, SignificanceOfEffectIDs = None, FindingNatures = None });
            // Merge appends arrays by default. Because each base list is empty, overriding
            // ObjectiveIDs with [id] gives just [id]. Fields not in the base, such as TestStatus,
            // are added.
            if (overrides != null) request.Merge(JObject.FromObject(overrides));
            // The JObject is returned as object. Its ToString gives indented JSON, which the
            // export test sends as the raw body.
            return request;
        }

        /// <summary>Every sheet of an exported workbook, by name, as rows of cell texts.</summary>
        public static async Task<Dictionary<string, List<string[]>>> Workbook(HttpResponseMessage response)
        {
            // Fails on a non-xlsx answer, such as an error page, before trying to parse it.
            Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", response.Content.Headers.ContentType?.MediaType);
            // The body is copied into memory and opened read-only.
            using var document = SpreadsheetDocument.Open(new MemoryStream(await response.Content.ReadAsByteArrayAsync()), false);
            var part = document.WorkbookPart;
            // Maps each sheet name to its rows. Only cells present in the file are read, so a
            // skipped cell shifts later values left. InnerText is the stored value, not a
            // formatted one.
            return part.Workbook.Sheets.Elements<Sheet>().ToDictionary(sheet => sheet.Name.Value, sheet => ((WorksheetPart)part.GetPartById(sheet.Id)).Worksheet.Descendants<Row>()
                .Select(row => row.Elements<Cell>().Select(cell => cell.InnerText).ToArray()).ToList());
        }
    }

    /// <summary>
    /// The report data endpoints and the reports landing.
    /// </summary>
    public class ReportTests : IClassFixture<SeededFactory>
    {
        /// <summary>
        /// Held as SeededFactory so that tests can reach the shared seed.
        /// </summary>
        private readonly SeededFactory _factory;

        public ReportTests(SeededFactory factory) => _factory = factory;

        /// <summary>
        /// Posts the default request, merged with the overrides, to /api/Report/{name} for the
        /// shared seed's period.
        /// </summary>
        private async Task<JToken> Report(string name, object overrides = null)
        {
            var s = await _factory.Seeded();
            return await s.Ada.SendJson(HttpMethod.Post, "/api/Report/" + name, s.Request(overrides));
        }

        /// <summary>
        /// Unlike Values elsewhere, this keeps row order, so asserts on it also check the order the
        /// report returns.
        /// </summary>
        private static string[] Column(JToken rows, string column) => rows.Select(row => (string)row[column]).ToArray();

        [Fact]
        public async Task ObjectivesReportGivesEachObjectiveWithItsRiskResponseAndTest()
        {
            var report = await Report("ObjectivesReport");
            // Both objectives appear, Obj Two included even though nothing links to it.
            Assert.Equal(new[] { "Obj One", "Obj Two" }, Column(report["reportData"], "objective"));
            var one = report["reportData"][0];
            // The test status is expected in spaced form, "In Progress", although it was posted as
            // InProgress.
            Assert.Equal(("Resp One", "Test One", "In Progress"), ((string)one["response"], (string)one["test"], (string)one["testStatus"]));
            // One risk with one response concerns an objective, and the single test is still
            // outstanding.
            Assert.Equal((1, 1, 1), ((int)report["risks"], (int)report["responses"], (int)report["outstandingTests"]));

            var s = await _factory.Seeded();
            // With only Obj Two in the objective filter, Obj One's row is dropped.
            Assert.Equal(new[] { "Obj Two" }, Column((await Report("ObjectivesReport", new { ObjectiveIDs = new[] { s.ID["Obj Two"] } }))["reportData"], "objective"));
        }

        [Fact]
        public async Task FindingDeficiencyReportSeparatesFindingsDeficienciesAndRemediations()
        {
            var report = await Report("FindingDeficiencyReport");
            // Single also checks that the deficiency is kept out of the findings list.
            var finding = report["findingsReport"]["reportData"].Single();
            Assert.Equal("Finding One", (string)finding["finding"]);
            // The associated items are Finding One's component and objective, in the order the
            // report gives them.
            Assert.Equal(new[] { "Governance", "Obj One" }, Column(finding["associatedItems"], "name"));
            Assert.Equal("Deficiency One", (string)report["deficienciesReport"]["reportData"].Single()["deficiency"]);
            Assert.Equal("Retrain", (string)report["remediationDetailsReport"]["reportData"].Single()["remediationDetailDescription"]);
            // Counts the deficiency under quality risks, because of its QualityRisk nature.
            Assert.Equal(1, (int)report["deficienciesReport"]["qualityRisks"]);

            var onlyRisks = await Report("FindingDeficiencyReport", new { FindingNatures = new[] { "QualityRisk" } });
            // Finding One is a QualityObjective, so the QualityRisk filter leaves the findings
            // list empty.
            Assert.Empty(onlyRisks["findingsReport"]["reportData"]);
        }

        [Fact]
        public async Task RequirementReportGivesEachRequirementWithItsResponseAndTest()
        {
            var report = await Report("RequirementReport");
            Assert.Equal(new[] { "Req One", "Req Two" }, Column(report["reportData"], "requirement"));
            Assert.Equal(("Resp One", "Test One"), ((string)report["reportData"][0]["response"], (string)report["reportData"][0]["test"]));
            // Req Two has no linked response, so its response field comes back null, not as an
            // empty string.
            Assert.Null((string)report["reportData"][1]["response"]);
        }

        [Fact]
        public async Task TestStatusViewReportListsTestsAndCountsThosePastDue()
        {
            var report = await Report("TestStatusViewReport");
            var row = report["reportData"].Single();
            // The owner is shown as "last name, first name".
            Assert.Equal(("Test One", "Resp One", "Lindqvist, Ada"), ((string)row["test"], (string)row["response"], (string)row["owner"]));
            // One test, and it is past due because it was due yesterday and is not completed.
            Assert.Equal((1, 1), ((int)report["tests"], (int)report["pastDue"]));
            // TestStatus is not in the base request; Merge adds it, and no seeded test is
            // Completed.
            Assert.Empty((await Report("TestStatusViewReport", new { TestStatus = "Completed" }))["reportData"]);
        }

        [Fact]
        public async Task RiskResponseMatrixPairsEachRiskWithItsResponsesAndObjectives()
        {
            var risks = (await Report("RiskResponseMatrixData"))["riskData"];
            var one = risks.Single(risk => (string)risk["name"] == "Risk One");
            Assert.Equal("Resp One", (string)one["responses"].Single()["name"]);
            Assert.Equal("Obj One", (string)one["objectives"].Single()["name"]);
            // Risk Two has no responses, but it is still listed with an empty list.
            Assert.Empty(risks.Single(risk => (string)risk["name"] == "Risk Two")["responses"]);
        }

        [Fact]
        public async Task RiskReportsAndTheStatusViewStillAnswerWhenARisksLevelIsHidden()
        {
            // A period of its own (two years on), whose Risk Hidden has a level that is then hidden.
            var s = await ItemSeed.Create(_factory, 2, (await _factory.Seeded()).Ada);
            // A new risk level named Hidden, made only for this test. The Type value is sent as
            // the API expects it.
            var level = (string)(await s.Post("/api/Default/risklevel", new { Name = "Hidden", Type = 3 }))["id"];
            await s.Post("/api/Risk", new { s.ProcessID, EvaluationPeriodID = s.PeriodID, Name = "Risk Hidden", Identifier = "RK-9", RiskLevelID = level, AssessmentRationale = "r", IdentificationDate = DateTime.Today, IdentificationReason = "i", Owners = new[] { new { s.UserID, IsPrimary = true } }, RelatedObjectives = ItemSeed.None, RelatedResponses = ItemSeed.None, RelatedFindings = ItemSeed.None });
            // Marks the level deleted through the batch update while a risk still uses it.
            await s.Ada.SendJson(HttpMethod.Put, "/api/Default/BatchUpdateRiskLevels", new[] { new { ID = level, Name = "Hidden", Type = 3, IsDeleted = true } });

            Assert.Contains("Risk Hidden", Column((await s.Post("/api/Report/RiskResponseMatrixData", s.Request()))["riskData"], "name"));
            Assert.Contains("Risk Hidden", Column((await s.Post("/api/Report/RiskHeatMapData", s.Request()))["reportData"], "name"));
            // The status view for that period must still return rows.
            Assert.NotEmpty((await s.Ada.GetJson("/api/StatusView/" + s.PeriodID))["data"]);
        }

        [Fact]
        public async Task RiskHeatMapPlacesEveryRiskAtItsLevel()
        {
            var report = await Report("RiskHeatMapData");
            // The total counts only this period's two risks. Risk Two, which has no objective, is
            // counted too.
            Assert.Equal(2, (int)report["total"]);
            Assert.Equal(new[] { "Risk One", "Risk Two" }, Column(report["reportData"], "name").OrderBy(n => n));
            // Both risks were seeded with the first listed level, which this test expects to be
            // named Low.
            Assert.All(report["reportData"], row => Assert.Equal("Low", (string)row["riskLevel"]));
        }

        [Fact]
        public async Task ResponseReportListsResponsesReachedThroughRisksAndCountsTheirTypes()
        {
            var report = await Report("ResponseReport");
            // Resp Two has no risk, so only Resp One is reached.
            Assert.Equal(new[] { "Resp One" }, Column(report["reportData"], "name"));
            // Bar values come back as strings, so the count is compared as "1".
            Assert.Equal("1", (string)report["cumulativeResponseBarGraphData"].Single(bar => (string)bar["label"] == "Control")["value"]);
        }

        [Fact]
        public async Task ResponseReportCountsOnlySetTypesKeepsToTheObjectiveFilterAndExportsItsCounts()
        {
            var s = await _factory.Seeded();
            var report = await Report("ResponseReport");
            // No seeded response sets a prevention or automation type, so every one of these bars
            // must be "0".
            Assert.All(report["preventativeVsDetectiveResponseBarGraphData"].Concat(report["manualVsAutomatedResponseBarGraphData"]), bar => Assert.Equal("0", (string)bar["value"]));
            // Obj Two has no risks, so no response is reached through it.
            Assert.Empty((await Report("ResponseReport", new { ObjectiveIDs = new[] { s.ID["Obj Two"] } }))["reportData"]);

            // The export takes the same request body as the data endpoint and answers with a
            // workbook.
            var workbook = await ItemSeed.Workbook(await s.Ada.PostAsync("/api/Export/ResponseReport", new StringContent(s.Request().ToString(), System.Text.Encoding.UTF8, "application/json")));
            // The first cell of the second row is skipped; the ten counts that follow must match
            // in order.
            Assert.Equal(new[] { "1", "1", "0", "0", "1", "0", "0", "0", "0", "0" }, workbook["Report"][1].Skip(1));
            // The Is Specific Response column is found by its header, so the check does not depend
            // on its position. Resp One was posted as specific, so it reads Yes.
            Assert.Equal(new[] { "Name", "Resp One", "Yes" }, new[] { workbook["Response report"][0][0], workbook["Response report"][1][0], workbook["Response report"][1][Array.IndexOf(workbook["Response report"][0], "Is Specific Response")] });
        }

        [Fact]
        public async Task ObjectivesReportCountsASharedRiskForEachComponentAndGivesARisklessRiskItsObjectiveRow()
        {
            // A period of its own (a year on), where Risk 3 and Risk 4, each with a response, concern Obj One and Resources' Obj Three.
            // Ada's session stays the seed's own: a second sign-in would send it to /ConcurrentLogin.
            var s = await ItemSeed.Create(_factory, 1, (await _factory.Seeded()).Ada);
            // The new seed user is the only primary owner of each item made below.
            var owners = new[] { new { s.UserID, IsPrimary = true } };
            var resources = (string)(await s.Post("/api/Component", new { EvaluationPeriodID = s.PeriodID, Number = 2, Name = "Resources", Owners = owners }))["id"];
            var three = (string)(await s.Post("/api/Objective", new { ComponentID = resources, EvaluationPeriodID = s.PeriodID, Name = "Obj Three", Identifier = "OB-3", Owners = owners, Standards = ItemSeed.None, Citations = ItemSeed.None }))["id"];
            foreach (var number in new[] { 3, 4 })
            {
                // Each risk links Obj One, in Governance, and Obj Three, in Resources, so both
                // components reach it.
                var risk = (string)(await s.Post("/api/Risk", new { s.ProcessID, EvaluationPeriodID = s.PeriodID, Name = $"Risk {number}", Identifier = $"RK-{number}", RiskLevelID = (string)(await s.Ada.GetJson("/api/Default/risklevel")).First["id"], AssessmentRationale = "r", IdentificationDate = DateTime.Today, IdentificationReason = "i", Owners = owners, RelatedObjectives = new[] { new { ItemID = s.ID["Obj One"] }, new { ItemID = three } }, RelatedResponses = ItemSeed.None, RelatedFindings = ItemSeed.None }))["id"];
                await s.Post("/api/Response", new { EvaluationPeriodID = s.PeriodID, Name = $"Resp {number}", Identifier = $"RS-{number}", ResponseType = "Control", ResponseDetails = "d", IsSpecificResponse = true, ImplementationDate = DateTime.Today, ImplementationReason = "i", Owners = owners, RelatedRisks = new[] { new { ItemID = risk } }, RelatedRequirements = ItemSeed.None, RelatedFindings = ItemSeed.None });
            }
            // The risk Obj Three reads last loses its response.
            var last = (await s.Post("/api/Report/ObjectivesReport", s.Request()))["reportData"].Last(row => (string)row["objective"] == "Obj Three");
            // Removes one of the two responses, so one of the Obj Three rows loses its response.
            await s.Ada.SendJson(HttpMethod.Delete, $"/api/Response/{(string)last["responseID"]}/true", null);

            var report = await s.Post("/api/Report/ObjectivesReport", s.Request());
            // Governance counts Risk One, Risk 3 and Risk 4 through Obj One. Resources counts Risk
            // 3 and Risk 4 through Obj Three. So a shared risk counts once in each component, and
            // the removed response leaves the counts unchanged.
            Assert.Equal(new[] { "Governance 3", "Resources 2" }, report["componentBreakdownBarGraphData"].Select(bar => $"{bar["label"]} {bar["value"]}").OrderBy(bar => bar));
            // The risk whose response was removed still has an Obj Three row, with a null
            // response.
            Assert.Contains(report["reportData"], row => (string)row["objective"] == "Obj Three" && (string)row["response"] == null);
        }

        [Fact]
        public async Task RiskResponseMatrixFiltersByOccurrenceAndTheHeatMapTakesAProcessAndAnObjectiveTogether()
        {
            var s = await _factory.Seeded();
            // Looked up by name, since the seed sets no occurrence on any risk.
            var likely = (string)(await s.Ada.GetJson("/api/Default/PossibilityOfOccurrence")).Single(occurrence => (string)occurrence["name"] == "Likely")["id"];
            // No seeded risk has an occurrence, so filtering by Likely empties the matrix.
            Assert.Empty((await Report("RiskResponseMatrixData", new { PossibilityOfOccurrenceIDs = new[] { likely } }))["riskData"]);
            // Both filters apply together, and Risk One matches both its process and Obj One.
            Assert.Contains("Risk One", Column((await Report("RiskHeatMapData", new { ProcessIDs = new[] { s.ProcessID }, ObjectiveIDs = new[] { s.ID["Obj One"] } }))["reportData"], "name"));
        }

        [Fact]
        public async Task ReportsLandingRendersAndAnswers()
        {
            var s = await _factory.Seeded();
            // The endpoint answers with a JSON string, which must equal this value.
            Assert.Equal("Excelsior", (string)await s.Ada.GetJson("/api/Report/GetAllReports"));
            // The landing page is server-rendered HTML, checked by its heading.
            Assert.Contains("<h1>Reports</h1>", await (await s.Ada.GetAsync("/Reports")).Content.ReadAsStringAsync());
        }
    }
}
