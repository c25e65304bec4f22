/*
 * One page of change logs with the page number and the total count.
 */
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Read
{
    public class ReadAllChangeLogs
    {
        public IEnumerable<ChangeLog> ChangeLogs { get; set; }
        public int Page { get; set; }
        public int TotalLogs { get; set; }
    }
}
