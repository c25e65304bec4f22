/*
 * Join row linking one risk to one response by their ids, with navigations to both ends.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public partial class RiskResponse
    {
        public Guid RiskId { get; set; }
        public Guid ResponseId { get; set; }

        public virtual Response Response { get; set; }
        public virtual Risk Risk { get; set; }
    }
}
