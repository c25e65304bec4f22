/*
 * Records a user, with a display name, as a reviewer of a finding in an evaluation period, along
 * with whether they approved it. It also carries audit stamps and a soft-delete flag.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class FindingReviewer
    {
        public Guid Id { get; set; }
        public Guid FindingId { get; set; }
        public Guid EvaluationPeriodId { get; set; }
        public Guid UserId { get; set; }
        public string DisplayName { get; set; }
        public bool Approved { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }
    }
}
