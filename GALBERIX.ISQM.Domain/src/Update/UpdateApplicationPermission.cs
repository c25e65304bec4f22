/*
 * Carries the ID and new role for a permission update, plus inherited metadata.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateApplicationPermission : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public Roles Role { get; set; }
    }
}
