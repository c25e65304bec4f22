/*
 * One owner entry: a user ID and whether that user is primary.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewOwner
    {
        [Required]
        public Guid UserID { get; set; }

        public bool IsPrimary { get; set; }
    }
}
