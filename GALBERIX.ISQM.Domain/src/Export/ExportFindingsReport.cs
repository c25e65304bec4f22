/*
 * Summary counts and applied-filter text for a findings report, with the text columns of one row
 * in its table.
 */
namespace GALBERIX.ISQM.Domain.Export
{
    public class ExportFindingsReport
    {
        /// <summary>
        /// Findings sits beside counts of evaluations in progress and of quality risks, objectives
        /// and responses.
        /// </summary>
        public int Findings { get; set; }
        public int EvaluationInProgress { get; set; }
        public int QualityRisks { get; set; }
        public int QualityObjectives { get; set; }
        public int QualityResponses { get; set; }
        public string AppliedFilters { get; set; }
    }

    public class ExportFindingsReportTableRow
    {
        public string Finding { get; set; }
        public string Status { get; set; }
        public string NatureOfFinding { get; set; }
        public string AssociatedItem { get; set; }
    }
}
