/*
 * Links one response to one user by id; IsPrimary marks whether that user is the primary owner.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public partial class ResponseOwner
    {
        public System.Guid ResponseId { get; set; }
        public System.Guid UserId { get; set; }
        public bool IsPrimary { get; set; }

        public virtual Response Response { get; set; }
    }
}
