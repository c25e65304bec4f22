using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Findings section. The counts are supplied independently of ReportData.
    /// </summary>
    public class FindingsReport
    {
        // The applied filters for the report data
        public string AppliedFilters { get; set; }

        // Number of findings
        public int Findings { get; set; }

        // Number of evaluations in progress
        public int EvaluationInProgress { get; set; }

        // Number of quality risks
        public int QualityRisks { get; set; }

        // Number of quality objectives
        public int QualityObjectives { get; set; }

        // Number of quality responses
        public int QualityResponses { get; set; }

        // Report Data
        public IEnumerable<FindingsReportTableRow> ReportData { get; set; }
    }
}
