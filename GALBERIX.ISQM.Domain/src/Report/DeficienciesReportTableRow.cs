using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Deficiency table row. Status, Nature and DesignOrOperational are preformatted strings rather
    /// than enums.
    /// </summary>
    public class DeficienciesReportTableRow
    {
        // Title of the deficiency
        public string Deficiency { get; set; }

        // Description of the deficiency
        public string DeficiencyDescription { get; set; }

        // Identifier of the finding
        public Guid FindingID { get; set; }

        // Status of the finding
        public string Status { get; set; }

        // Nature of the finding
        public string Nature { get; set; }

        // Is finding related to design or operational?
        public string DesignOrOperational { get; set; }

        // Primary factors for the root cause of deficiency
        public string PrimaryCausalFactor { get; set; }

        // Related items to the deficiency
        public IEnumerable<AssociatedItem> AssociatedItems { get; set; }
    }
}
