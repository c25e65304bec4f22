/*
 * Audit fields that many domain classes here inherit: who created and last modified a record,
 * when, and a deletion flag.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class BaseMetadata
    {
        public Guid? CreatedById { get; set; }

        public string CreatedByDisplayName { get; set; }

        public DateTime? CreatedDate { get; set; }

        public Guid? LastModifiedById { get; set; }

        public string LastModifiedByDisplayName { get; set; }

        public DateTime? LastModifiedDate { get; set; }

        /// <summary>
        /// Required on a non-nullable bool is always satisfied, since false is a value.
        /// </summary>
        [Required]
        public bool IsDeleted { get; set; }
    }
}
