/*
 * One page of application permissions together with the page number and the total count.
 */
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Read
{
    public class ReadAllApplicationPermissions
    {
        public IEnumerable<ApplicationPermission> ApplicationPermissions { get; set; }
        public int Page { get; set; }
        public int TotalPermissions { get; set; }
    }
}
