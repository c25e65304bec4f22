namespace GALBERIX.ISQM.Domain.Export
{
    /// <summary>
    /// A cumulative overview of the risks by possibility of occurrence and significance of effect.
    /// </summary>
    public class ExportRiskHeatMapReport
    {
        /// <summary>
        /// The total count of risks placed on the heat map.
        /// </summary>
        public int Total { get; set; }

        public string AppliedFilters { get; set; }
    }

    /// <summary>
    /// One row per risk, carrying the two axes that place it on the map and its resulting level.
    /// </summary>
    public class ExportRiskHeatMapReportTableRow
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PossibilityOfOccurrence { get; set; }
        public string SignificanceOfEffect { get; set; }
        public string RiskLevel { get; set; }
        public string AssessmentRationale { get; set; }

    }
}
