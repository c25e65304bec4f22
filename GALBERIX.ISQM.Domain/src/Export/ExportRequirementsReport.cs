/*
 * Counts and filter text for a requirements report. Its rows link a requirement to a response, a
 * specified response, a test, that test's status and a finding.
 */
namespace GALBERIX.ISQM.Domain.Export
{
    public class ExportRequirementsReport
    {
        public int Responses { get; set; }
        public int CompletedTests { get; set; }
        public int OutstandingTests { get; set; }
        public int Findings { get; set; } 
        public string AppliedFilters { get; set; }
    }

    public class ExportRequirementsReportTableRow
    {
        public string Requirement { get; set; }
        public string Response { get; set; }
        /// <summary>
        /// SpecifiedResponse is the column this row adds over the objectives report row.
        /// </summary>
        public string SpecifiedResponse { get; set; }
        public string Test { get; set; }
        public string TestStatus { get; set; }
        public string Finding { get; set; }
    }
}
