using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Requirements report. The counts are supplied independently of ReportData.
    /// </summary>
    public class RequirementsReport
    {
        // The applied filters for the report data
        public string AppliedFilters { get; set; }

        // Number of responses
        public int Responses { get; set; }

        // Number of completed tests
        public int CompletedTests { get; set; }

        // Number of outstanding tests
        public int OutstandingTests { get; set; }

        // Number of findings
        public int Findings { get; set; }

        // Report Data
        public IEnumerable<RequirementsReportTableRow> ReportData { get; set; }
    }
}
