/*
 * A join row that links one Objective to one Risk by their ids, with navigations to both ends.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class ObjectiveRisk
    {
        public Guid ObjectiveId { get; set; }
        public Guid RiskId { get; set; }

        public virtual Objective Objective { get; set; }
        public virtual Risk Risk { get; set; }
    }
}
