/*
 * Summary counts and filter text for an objectives report. Its table rows place an objective
 * beside a response, a test, that test's status and a finding.
 */
namespace GALBERIX.ISQM.Domain.Export
{
    public class ExportObjectivesReport
    {
        public int Responses { get; set; }
        public int CompletedTests { get; set; }
        public int OutstandingTests { get; set; }
        public int Findings { get; set; }
        public int Risks { get; set; }

        public string AppliedFilters { get; set; }
    }

    public class ExportObjectivesReportTableRow
    {
        /// <summary>
        /// Every column is text, so any status or date is formatted before the row is filled.
        /// </summary>
        public string Objective { get; set; }
        public string Response { get; set; }
        public string Test { get; set; }
        public string TestStatus { get; set; }
        public string Finding { get; set; }
    }
}
