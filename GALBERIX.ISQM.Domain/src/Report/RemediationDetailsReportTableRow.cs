using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Remediation table row. The Yes/No and status values are preformatted strings.
    /// </summary>
    public class RemediationDetailsReportTableRow
    {
        // Title of the remediation detail
        public string RemediationDetail { get; set; }

        // Description of the remediation detail
        public string RemediationDetailDescription { get; set; }

        // Identifier of the finding
        public Guid FindingID { get; set; }

        // Type
        public string Type { get; set; }

        // Nature of the finding
        public string Nature { get; set; }

        // Status of the finding
        public string FindingStatus { get; set; }

        // Remediation was executed in accordance to the plan. Yes / No
        public string ExecutedInAccordanceToPlan { get; set; }

        // Remediation Owner
        public string RemediationOwner { get; set; }

        // Associated items to the finding, will only display if multiple.
        public IEnumerable<AssociatedItem> AssociatedItems { get; set; }
    }
}
