/*
 * A join row that links one Objective to one Citation by their ids, with navigations to both ends.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class ObjectiveCitation
    {
        public Guid ObjectiveId { get; set; }
        public Guid CitationId { get; set; }

        public virtual Citation Citation { get; set; }
        public virtual Objective Objective { get; set; }
    }
}
