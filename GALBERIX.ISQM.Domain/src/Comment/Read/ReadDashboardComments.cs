/*
 * One page of dashboard comments, with the page number and an overall total count.
 */
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Comment.Read
{
    public class ReadDashboardComments
    {
        public int Page { get; set; }

        public int TotalCount { get; set; }

        public List<ReadDashboardComment> Comments { get; set; }
    }
}
