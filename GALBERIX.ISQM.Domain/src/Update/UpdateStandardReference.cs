/*
 * Points to an existing standard by ID from an objective or requirement update.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateStandardReference
    {
        [Required]
        public Guid ID { get; set; }
    }
}
