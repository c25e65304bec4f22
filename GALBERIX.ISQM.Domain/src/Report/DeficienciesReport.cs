using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Deficiency section of the finding and deficiency report. The counts are supplied, not
    /// computed from ReportData.
    /// </summary>
    public class DeficienciesReport
    {
        // The applied filters for the report data
        public string AppliedFilters { get; set; }

        // Number of deficiencies
        public int Deficiencies { get; set; }

        // Number of evaluations in progress
        public int EvaluationInProgress { get; set; }

        // Number of quality risks
        public int QualityRisks { get; set; }

        // Number of quality objectives
        public int QualityObjectives { get; set; }

        // Number of quality responses
        public int QualityResponses { get; set; }

        // Report Data
        public IEnumerable<DeficienciesReportTableRow> ReportData { get; set; }
    }
}
