/*
 * Wraps a sequence of StatusViewData entries as one status view result.
 */
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.StatusView
{
    public class StatusViewResponse
    {
        public IEnumerable<StatusViewData> Data { get; set; }
    }

}
