using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Remediation details section. The counts are supplied, not derived from ReportData.
    /// </summary>
    public class RemediationDetailsReport
    {
        // The applied filters for the report data
        public string AppliedFilters { get; set; }

        // Number of deficiencies / remediation details
        public int RemediationDetails { get; set; }

        // Number of evaluations in progress
        public int EvaluationInProgress { get; set; }

        // Number of quality risks
        public int QualityRisks { get; set; }

        // Number of quality objectives
        public int QualityObjectives { get; set; }

        // Number of quality responses
        public int QualityResponses { get; set; }

        // Report Data
        public IEnumerable<RemediationDetailsReportTableRow> ReportData { get; set; }
    }
}
