/*
 * Request for items in an evaluation period, with an optional user ID, a search-conditions string
 * and item-type filters.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Request
{
    public class GetUserItems
    {
        public GetUserItems()
        {
            // Filters starts as an empty list, so it is not null unless a caller assigns null.
            Filters = new List<UserItemTypeFilterEnum>();
        }

        public Guid EvaluationPeriodID { get; set; }

        public Guid? UserID { get; set; }

        public string SearchConditions { get; set; }

        public IEnumerable<UserItemTypeFilterEnum> Filters { get; set; }
    }
}
