/*
 * One user entry with a primary flag, shaped the same as NewOwner.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewUser
    {
        [Required]
        public Guid UserID { get; set; }

        public bool IsPrimary { get; set; }
    }
}
