/*
 * A role with an integer id and a name, plus the application permissions tied to it; that set
 * starts empty.
 */
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public partial class Role
    {
        public Role()
        {
            ApplicationPermissions = new HashSet<ApplicationPermission>();
        }

        public int Id { get; set; }
        public string RoleName { get; set; }

        public virtual ICollection<ApplicationPermission> ApplicationPermissions { get; set; }
    }
}
