using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    /// <summary>
    /// A user's role in the application; RoleId holds the value of the matching Roles member.
    /// </summary>
    public class ApplicationPermission
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public int RoleId { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? LastLoginDate { get; set; }

        public virtual Role Role { get; set; }
    }
}
