/*
 * Links a reviewer user to a test; Approved is nullable, so no decision stays distinct from a
 * rejection.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public partial class TestReviewer
    {
        public Guid TestId { get; set; }
        public Guid UserId { get; set; }
        public bool? Approved { get; set; }
        public DateTime? ApprovedDate { get; set; }

        public virtual Test Test { get; set; }
    }
}
