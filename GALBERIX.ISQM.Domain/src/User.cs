using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain
{
    /// <summary>
    /// Represents a user who has a role on any given item, and is inteded to be used in lists of users
    /// </summary>
    public class User 
    {
        /// <summary>
        /// Only UserID is required. Role is nullable for users listed with no role.
        /// </summary>
        [Required]
        public Guid UserID { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public Roles? Role { get; set; }
    }
}
