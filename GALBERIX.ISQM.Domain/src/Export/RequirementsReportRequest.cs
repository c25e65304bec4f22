/*
 * Parameters for a requirements report: one evaluation period, optional lists of requirement,
 * component and standard IDs to narrow it, and three boolean switches.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Export
{
    public class RequirementsReportRequest
    {
        public Guid EvaluationPeriodID { get; set; }
        public IEnumerable<Guid> RequirementIDs { get; set; }
        public IEnumerable<Guid> ComponentIDs { get; set; }
        public IEnumerable<Guid> StandardIDs { get; set; }
        /// <summary>
        /// Unset booleans default to false.
        /// </summary>
        public bool WithFindings { get; set; }
        public bool WithDeficiencies { get; set; }
        public bool SpecifiedResponse { get; set; }
    }
}
