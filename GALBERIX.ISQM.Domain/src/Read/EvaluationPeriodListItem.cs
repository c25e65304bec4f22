using System;

namespace GALBERIX.ISQM.Domain.Read
{
    /// <summary>
    /// List entry for one evaluation period.
    /// </summary>
    public class EvaluationPeriodListItem
    {
        public Guid ID { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsFrozen { get; set; }
    }
}
