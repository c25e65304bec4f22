/*
 * One page of evaluation periods, a second full sequence of periods alongside it, the page number
 * and the total.
 */
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Read
{
    public class ReadAllEvaluationPeriods
    {
        public IEnumerable<EvaluationPeriod> EvaluationPeriods { get; set; }
        /// <summary>
        /// A separate sequence from the paged EvaluationPeriods above.
        /// </summary>
        public IEnumerable<EvaluationPeriod> AllEvaluationPeriods { get; set; }
        public int Page { get; set; }
        public int TotalPeriods { get; set; }
    }
}
