/*
 * Summary counts and filter text for a remediation details report, with a table row that sets
 * remediation text beside the finding's type, nature, status and remediation owner.
 */
using System;

namespace GALBERIX.ISQM.Domain.Export
{
    public class ExportRemediationDetailsReport
    {
        public int RemediationDetails { get; set; }
        public int EvaluationInProgress { get; set; }
        public int QualityRisks { get; set; }
        public int QualityObjectives { get; set; }
        public int QualityResponses { get; set; }
        public string AppliedFilters { get; set; }
    }

    public class ExportRemediationDetailsReportTableRow
    {
        public string RemediationDetail { get; set; }
        public string Type { get; set; }
        public string Nature { get; set; }
        public string AssociatedItem { get; set; }
        public string FindingStatus { get; set; }
        /// <summary>
        /// Like every other column here this is text, so any yes/no value must be formatted before
        /// it is set.
        /// </summary>
        public string ExecutedInAccordanceToPlan { get; set; }
        public string RemediationOwner { get; set; }
    }
}
