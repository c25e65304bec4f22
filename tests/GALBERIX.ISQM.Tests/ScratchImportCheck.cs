using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Logic;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Xunit.Abstractions;

namespace GALBERIX.ISQM.Tests
{
    // SCRATCH: delete before finishing.
    public class ScratchImportCheck : IClassFixture<IsqmFactory>
    {
        private readonly IsqmFactory _factory;
        private readonly ITestOutputHelper _out;

        public ScratchImportCheck(IsqmFactory factory, ITestOutputHelper output) { _factory = factory; _out = output; }

        private static byte[] Workbook(params (string Tab, string[][] Rows)[] tabs)
        {
            var stream = new MemoryStream();
            using (var doc = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
            {
                var wb = doc.AddWorkbookPart();
                wb.Workbook = new Workbook();
                var sheets = wb.Workbook.AppendChild(new Sheets());
                uint id = 1;
                foreach (var (tab, rows) in tabs)
                {
                    var ws = wb.AddNewPart<WorksheetPart>();
                    var data = new SheetData();
                    foreach (var row in rows)
                        data.AppendChild(new Row(row.Select(v => new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(v)) })));
                    ws.Worksheet = new Worksheet(data);
                    sheets.AppendChild(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = id++, Name = tab });
                }
            }
            return stream.ToArray();
        }

        [Fact]
        public async Task ImportCreatesValidRowsAndLogsBadRow()
        {
            var ada = await _factory.SignIn("Ada");
            var me = (string)(await ada.GetJson("/GetCurrentUser"))["userID"];
            var email = (string)(await ada.GetJson("/GetCurrentUser"))["email"];
            _out.WriteLine("email " + email);
            var period = (string)(await ada.SendJson(HttpMethod.Post, "/api/EvaluationPeriod", new { Description = "Imp", StartDate = DateTime.Today.AddYears(-1), EndDate = DateTime.Today.AddYears(1) }))["id"];
            await ada.SendJson(HttpMethod.Post, "/api/Default/standard", new { Name = "ISQM 1" });
            var riskLevel = (string)(await ada.GetJson("/api/Default/risklevel")).First["name"];

            var bytes = Workbook(
                ("New Components", new[] {
                    new[] { "Name", "Description", "Owner Email(s)" },
                    new[] { "Imp Comp", "d", "*" + email },
                    new[] { "Bad Comp", "d", "*nobody@nowhere.local" } }),
                ("New Processes", new[] {
                    new[] { "Component Name", "Name", "Description", "Owner Email(s)" },
                    new[] { "Imp Comp", "Imp Proc", "d", "*" + email } }),
                ("New Objectives", new[] {
                    new[] { "Component Name", "Name", "Description", "Owner Email(s)", "Standard:Citation" },
                    new[] { "Imp Comp", "Imp Obj", "d", "*" + email, "ISQM 1:Para 30" } }),
                ("New Risks", new[] {
                    new[] { "Component Activity Name", "Objective Name", "Name", "Risk Level", "Rationale for risk assessment", "Identification date", "Why was risk identified?", "Owner Email(s)" },
                    new[] { "Imp Proc", "Imp Obj", "Imp Risk", riskLevel, "r", DateTime.Today.ToString("yyyy-MM-dd"), "i", "*" + email } }));

            using var scope = _factory.Services.CreateScope();
            scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("http://schemas.microsoft.com/identity/claims/objectidentifier", me) }, "Test")) };
            var service = scope.ServiceProvider.GetRequiredService<IImportFileService>();
            var file = new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", "import.xlsx") { Headers = new HeaderDictionary(), ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" };
            var imported = await service.UploadFile(Guid.Parse(period), file, "scratch");
            _out.WriteLine($"file {imported.ID} {imported.Name}");

            foreach (var kind in new[] { "Component", "Process", "Objective", "Risk" })
            {
                var names = (await ada.GetJson($"/api/{kind}/getall?evaluationPeriodID={period}")).Select(x => (string)x["name"]).ToArray();
                _out.WriteLine(kind + ": " + string.Join(", ", names));
            }
            var errors = (await scope.ServiceProvider.GetRequiredService<IImportFileRepository>().GetAllImportFileErrors()).ToList();
            errors.ForEach(e => _out.WriteLine($"error {e.FileName} #{e.Ordinal}: {e.ErrorDescription}"));
            var errorFile = await service.GetAllImportFileErrors();
            _out.WriteLine($"errors workbook {errorFile.Name} {errorFile.Content.Length}");
            var files = await service.GetAllFiles(Guid.Parse(period), 0, 10, null, ImportFileOrderBy.Name, false);
            _out.WriteLine($"files {files.TotalImportFiles}: {string.Join(", ", files.ImportFiles.Select(f => f.Name + "/" + f.CreatedByDisplayName))}");
            var risk = (await ada.GetJson($"/api/Risk/getall?evaluationPeriodID={period}")).FirstOrDefault();
            if (risk != null) _out.WriteLine(risk.ToString());

            Assert.Equal(new[] { "Imp Comp" }, (await ada.GetJson($"/api/Component/getall?evaluationPeriodID={period}")).Select(x => (string)x["name"]));
            Assert.Equal(new[] { "Imp Proc" }, (await ada.GetJson($"/api/Process/getall?evaluationPeriodID={period}")).Select(x => (string)x["name"]));
            Assert.Equal(new[] { "Imp Obj" }, (await ada.GetJson($"/api/Objective/getall?evaluationPeriodID={period}")).Select(x => (string)x["name"]));
            Assert.Equal(new[] { "Imp Risk" }, (await ada.GetJson($"/api/Risk/getall?evaluationPeriodID={period}")).Select(x => (string)x["name"]));
            Assert.Single(errors, e => e.FileName == imported.Name && e.ErrorDescription.Contains("nobody@nowhere.local"));
            Assert.Equal(new[] { imported.Name }, files.ImportFiles.Select(f => f.Name));
        }
    }
}
