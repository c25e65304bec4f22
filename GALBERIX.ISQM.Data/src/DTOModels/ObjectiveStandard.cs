/*
 * A join row that links one Objective to one Standard by their ids, with navigations to both ends.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class ObjectiveStandard
    {
        public Guid ObjectiveId { get; set; }
        public Guid StandardId { get; set; }

        public virtual Objective Objective { get; set; }
        public virtual Standard Standard { get; set; }
    }
}
