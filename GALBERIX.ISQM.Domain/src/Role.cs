/*
 * Pairs a role enum value with the name shown for it.
 */
namespace GALBERIX.ISQM.Domain
{
    public class Role
    {
        public Roles RoleType { get; set; }

        public string RoleName { get; set; }
    }
}
