/*
 * Filters for the risk-response matrix. It takes the same period and scope lists as the other
 * report requests, plus lists for level, occurrence and effect.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    public class RiskResponseMatrixRequest
    {
        public Guid EvaluationPeriodID { get; set; }
        public IEnumerable<Guid> ComponentIDs { get; set; }
        public IEnumerable<Guid> ProcessIDs { get; set; }
        public IEnumerable<Guid> ObjectiveIDs { get; set; }
        /// <summary>
        /// These three lists match the IDs held on RiskData.
        /// </summary>
        public IEnumerable<Guid> RiskLevelIDs { get; set; }
        public IEnumerable<Guid> PossibilityOfOccurrenceIDs { get; set; }
        public IEnumerable<Guid> SignificanceOfEffectIDs { get; set; }
    }
}
