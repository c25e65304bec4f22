using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    /// <summary>
    /// User assignment with a primary flag. An omitted IsPrimary reads as false.
    /// </summary>
    public class UpdateUser
    {
        // The user identifier.
        [Required]
        public Guid UserID { get; set; }

        // Flag indicating users role.
        public bool IsPrimary { get; set; }
    }
}
