/*
 * Request that limits a processes lookup to one evaluation period and a collection of component
 * IDs.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Request
{
    public class GetAllProcessesByComponents
    {
        public Guid EvaluationPeriodID { get; set; }

        public IEnumerable<Guid> ComponentIDs { get; set; }
    }
}
