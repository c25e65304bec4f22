using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Filter for the finding and deficiency report. Null or empty collections are left to the
    /// consumer to interpret.
    /// </summary>
    public class FindingDeficiencyReportRequest
    {
        // Unique identifier of the evaluation period
        public Guid EvaluationPeriodID { get; set; }

        // Collection of IDs of components associated with a finding
        public IEnumerable<Guid> ComponentIDs { get; set; }

        // Collection of IDs of objectives associated with a finding
        public IEnumerable<Guid> ObjectiveIDs { get; set; }

        //Collection of natures associated with a finding
        public IEnumerable<FindingNatureEnum> FindingNatures { get; set; }
    }
}
