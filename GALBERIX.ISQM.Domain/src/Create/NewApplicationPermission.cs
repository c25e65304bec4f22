/*
 * Pairs one user ID with a value from Roles, as input for granting an application permission.
 */
using System;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewApplicationPermission
    {
        public Guid UserId { get; set; }
        public Roles Role { get; set; }
    }
}
