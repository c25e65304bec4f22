/*
 * Holds the summary counts and applied-filter text for a deficiencies report, along with the shape
 * of one table row in which every column is already text.
 */
namespace GALBERIX.ISQM.Domain.Export
{
    public class ExportDeficienciesReport
    {
        public int Deficiencies { get; set; }
        public int EvaluationInProgress { get; set; }
        public int QualityRisks { get; set; }
        public int QualityObjectives { get; set; }
        public int QualityResponses { get; set; }
        public string AppliedFilters { get; set; }
    }

    public class ExportDeficienciesReportTableRow
    {
        public string Deficiency { get; set; }
        public string Status { get; set; }
        public string Nature { get; set; }
        public string AssociatedItem { get; set; }
        
        /// <summary>
        /// These two columns are what this row adds over the findings report row.
        /// </summary>
        public string DesignOrOperational { get; set; }
        public string PrimaryCausalFactor { get; set; }
    }
}
