/*
 * Checks the Excel exports by posting a report request or a list of item types, reading the
 * response into a workbook of named sheets and comparing cells found by their column header.
 * Column finds the header in a sheet's first row and returns that position from every later row,
 * so expected values are listed in row order. The expected names ("Obj One", "Risk Two" and so on)
 * are the items of the seeded period behind s. The tests cover the report workbooks, the period
 * content export with its relationship sheet, citations, the gap exports and who may export what.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;

namespace GALBERIX.ISQM.Tests
{
    /// <summary>
    /// The Excel variants of the reports, the period content export and the gap exports.
    /// </summary>
    public class ExportTests : IClassFixture<SeededFactory>
    {
        private readonly SeededFactory _factory;

        public ExportTests(SeededFactory factory) => _factory = factory;

        /// <summary>
        /// PostAsync takes raw content rather than an object, so the body is serialized here into a
        /// UTF-8 JSON payload.
        /// </summary>
        private static StringContent Json(object body) => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        /// <summary>The cells of one column below the header row.</summary>
        private static string[] Column(List<string[]> sheet, string header)
        {
            // If the header is missing, IndexOf returns -1 and row[-1] throws, so a renamed column
            // fails the test with an IndexOutOfRangeException instead of an assertion message.
            var index = System.Array.IndexOf(sheet[0], header);
            return sheet.Skip(1).Select(row => row[index]).ToArray();
        }

        [Fact]
        public async Task ReportWorkbooksHoldTheReportRows()
        {
            var s = await _factory.Seeded();
            // Each tuple names the export, the sheet, the column and the expected rows in order;
            // FindingDeficiencyReport appears three times, once per sheet, so that export is
            // requested three times.
            foreach (var (export, sheet, header, rows) in new[] {
                ("ObjectivesReport", "Objective report", "Objective", new[] { "Obj One", "Obj Two" }),
                ("FindingDeficiencyReport", "Findings", "Finding", new[] { "Finding One" }),
                ("FindingDeficiencyReport", "Deficiencies", "Deficiency", new[] { "Deficiency One" }),
                ("FindingDeficiencyReport", "Remediation details", "Remediation Detail", new[] { "Deficiency One" }),
                ("RequirementReport", "Requirement report", "Requirement", new[] { "Req One", "Req Two" }),
                ("TestStatusViewReport", "Test status view", "Test", new[] { "Test One" }),
                ("RiskHeatMapReport", "Risk heat map", "Name", new[] { "Risk One", "Risk Two" }),
                ("ResponseReport", "Response report", "Name", new[] { "Resp One" }) })
            {
                var workbook = await ItemSeed.Workbook(await s.Ada.PostAsync("/api/Export/" + export, Json(s.Request())));
                Assert.Equal(rows, Column(workbook[sheet], header));
                // The first sheet's second row must hold a cell containing this filter summary;
                // string.Contains matches it literally, so the asterisks are part of the expected
                // text, not wildcards.
                Assert.Contains(workbook.First().Value[1], cell => cell.Contains("*Components => All;*"));
            }
        }

        [Fact]
        public async Task FindingWorkbookNamesEachRowsAssociatedItems()
        {
            var s = await _factory.Seeded();
            var workbook = await ItemSeed.Workbook(await s.Ada.PostAsync("/api/Export/FindingDeficiencyReport", Json(s.Request())));
            // A finding's associated item is written as two names joined by " | ", while a
            // deficiency's names only the risk.
            Assert.Equal(new[] { "Governance | Obj One" }, Column(workbook["Findings"], "Associated Item"));
            Assert.Equal(new[] { "Risk One" }, Column(workbook["Deficiencies"], "Associated Item"));
        }

        [Fact]
        public async Task PeriodContentHasATabPerChosenTypeAndTheirRelationships()
        {
            var s = await _factory.Seeded();
            // The body asks for Risk before Objective, yet the sheets come back as Objective, Risk
            // and then the relationship sheet, so their order does not follow the request.
            var workbook = await ItemSeed.Workbook(await s.Ada.PostAsync("/api/Export/EvaluationPeriodContent?evaluationPeriodID=" + s.PeriodID, Json(new[] { "Risk", "Objective" })));
            Assert.Equal(new[] { "Objective", "Risk", "Item relationship" }, workbook.Keys);
            Assert.Equal(new[] { "Obj One", "Obj Two" }, Column(workbook["Objective"], "Name"));
            // Obj Two has no related risk, so its cell is empty.
            Assert.Equal(new[] { "Risk One", "" }, Column(workbook["Objective"], "Related Risk Names"));
            // Reversing the column makes the sheet order a risk with no response first and then
            // the one related to Resp One.
            Assert.Equal(new[] { "Resp One", "" }, Column(workbook["Risk"], "Related Responses").Reverse());
            // A relationship row lists type, identifier and name for one side, then the same three
            // for the other.
            Assert.Contains(workbook["Item relationship"], row => row.SequenceEqual(new[] { "Risk", "RK-1", "Risk One", "Objective", "OB-1", "Obj One" }));
            // Index 3 is the second side's type; Requirement was not asked for, so no relationship
            // reaches it.
            Assert.DoesNotContain(workbook["Item relationship"], row => row[3] == "Requirement");
        }

        [Fact]
        public async Task PeriodContentWritesEachCitationWithItsStandard()
        {
            var s = await _factory.Seeded();
            var owners = new[] { new { s.UserID, IsPrimary = true } };
            // A separate period holds only the two items created below, so each sheet has exactly
            // one row and Single() succeeds.
            var period = (string)(await s.Post("/api/EvaluationPeriod", new { Description = "Citations", StartDate = "2090-01-01", EndDate = "2090-12-31" }))["id"];
            var standard = (string)(await s.Post("/api/Default/standard", new { Name = "ISQM 2" }))["id"];
            var component = (string)(await s.Post("/api/Component", new { EvaluationPeriodID = period, Number = 1, Name = "Resources", Owners = owners }))["id"];
            foreach (var kind in new[] { "Objective", "Requirement" })
                await s.Post("/api/" + kind, new { ComponentID = component, EvaluationPeriodID = period, Name = kind, Identifier = kind, Owners = owners, Standards = new[] { new { ID = standard } },
                    Citations = new[] { new { StandardID = standard, Name = "Para 30" }, new { StandardID = standard, Name = "Para 31" } } });
            var workbook = await ItemSeed.Workbook(await s.Ada.PostAsync("/api/Export/EvaluationPeriodContent?evaluationPeriodID=" + period, Json(new[] { "Objective", "Requirement" })));
            foreach (var kind in new[] { "Objective", "Requirement" })
                Assert.Equal(new[] { "ISQM 2:Para 30", "ISQM 2:Para 31" }, Column(workbook[kind], "Standard Citations").Single().Split("; ").OrderBy(c => c));
        }

        [Fact]
        public async Task GapExportsKeepOnlyItemsWithoutTheOtherSide()
        {
            var s = await _factory.Seeded();
            // Each gap export should keep just one item, the one with nothing on the other side;
            // Resp Two is expected both without risks and without tests.
            foreach (var (export, sheet, kept) in new[] {
                ("ObjectivesWithoutRisks", "Objective", "Obj Two"), ("RequirementsWithoutResponses", "Requirement", "Req Two"),
                ("RisksWithoutResponses", "Risk", "Risk Two"), ("ResponsesWithoutRisks", "Response", "Resp Two"), ("ResponsesWithoutTests", "Response", "Resp Two") })
            {
                var workbook = await ItemSeed.Workbook(await s.Ada.GetAsync($"/api/Export/{export}?evaluationPeriodID={s.PeriodID}"));
                Assert.Equal(new[] { kept }, Column(workbook[sheet], "Name"));
                // Id columns are left out, so no header ends in " Id".
                Assert.DoesNotContain(workbook[sheet][0], header => header.EndsWith(" Id"));
                // Assert.Contains on a row checks that one cell equals the kept name exactly, so
                // every relationship row below the header must involve that item.
                Assert.All(workbook["Item relationship"].Skip(1), row => Assert.Contains(kept, row));
            }
        }

        [Fact]
        public async Task OnlyASystemAdministratorExportsThePeriodWhileAReaderExportsReports()
        {
            var s = await _factory.Seeded();
            var ben = await _factory.SignIn("Ben");
            // The refusal is a redirect whose Location is /Forbidden, not an error status, so the
            // header is what gets checked.
            var refused = await ben.PostAsync("/api/Export/EvaluationPeriodContent?evaluationPeriodID=" + s.PeriodID, Json(new[] { "Risk" }));
            Assert.Equal("/Forbidden", refused.Headers.Location?.OriginalString);
            // The same user still gets the heat map report with both risks.
            Assert.Equal(new[] { "Risk One", "Risk Two" }, Column((await ItemSeed.Workbook(await ben.PostAsync("/api/Export/RiskHeatMapReport", Json(s.Request()))))["Risk heat map"], "Name"));
        }
    }
}
