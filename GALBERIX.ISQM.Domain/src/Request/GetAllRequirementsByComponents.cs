/*
 * Request that limits a requirements lookup to one evaluation period, narrowed by collections of
 * component IDs and standard IDs.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Request
{
    public class GetAllRequirementsByComponents
    {
        public Guid EvaluationPeriodID { get; set; }

        public IEnumerable<Guid> ComponentIDs { get; set; }

        public IEnumerable<Guid> StandardIDs { get; set; }
    }
}
