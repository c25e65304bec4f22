using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Filter for the objectives report.
    /// </summary>
    public class ObjectivesReportRequest
    {
        // Unique identifier of the evaluation period
        public Guid EvaluationPeriodID { get; set; }

        // Flag indicating whether to show with findings
        public bool WithFindings { get; set; }

        // Flag indicating whether to show with deficiencies
        public bool WithDeficiencies { get; set; }

        // Collection of IDs of components associated with an objective
        public IEnumerable<Guid> ComponentIDs { get; set; }

        // Collection of IDs of objectives
        public IEnumerable<Guid> ObjectiveIDs { get; set; }

        //Collection of IDs of standards associated with an objective
        public IEnumerable<Guid> StandardIDs { get; set; }
    }
}
