using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Finding table row. Status and nature are preformatted strings.
    /// </summary>
    public class FindingsReportTableRow
    {
        // Title of the finding
        public string Finding { get; set; }

        // Description of the finding
        public string FindingDescription { get; set; }

        // Identifier of the finding
        public Guid FindingID { get; set; }

        // Status of the finding
        public string Status { get; set; }

        // Nature of the finding
        public string NatureOfFinding { get; set; }

        // Related items to the finding
        public IEnumerable<AssociatedItem> AssociatedItems { get; set; }
    }
}
