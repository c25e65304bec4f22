/*
 * Names one owner by user ID and flags whether that user is the primary owner.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateOwner
    {
        [Required]
        public Guid UserID { get; set; }

        [Required]
        public bool IsPrimary { get; set; }
    }
}
