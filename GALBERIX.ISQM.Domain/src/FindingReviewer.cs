/*
 * Records one user as a reviewer of a finding, with a display name and a required approval flag,
 * plus audit fields from BaseMetadata.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class FindingReviewer : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public Guid FindingId { get; set; }

        [Required]
        public Guid UserID { get; set; }

        [Required]
        public string DisplayName { get; set; }

        [Required]
        public bool Approved { get; set; }
    }
}
